/*
 * Keeps one ad-handling component alive across scenes and exposes it statically through
 * Instance(), which is set in Awake. Start initialises Unity Ads and holds off interstitials for
 * 600 seconds. After that, ShowInterstitialAd is gated by the purchased no-ads flag, that timer
 * and a server setting. ShowRewardedVideoAd records which reward is pending and registers
 * RewardedVideoWatched, which grants that reward through the matching menu or object when the view
 * finishes. Both ad kinds mute the AudioListener while playing and end in AdDone, which clears
 * inAd, moves the next interstitial 300 seconds out and restores volume from the "sound"
 * preference.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System.Collections;

public class AdController : MonoBehaviour
{

    /// <summary>
    /// Overwritten by each Awake, so Instance() returns the most recently awakened component.
    /// </summary>
    static AdController instance = null;
    string gameId = "YOUR_GAME_ID";
    public static bool inAd;
    public static bool inInterstitialAd;
    /// <summary>
    /// Holds 1 after NoAdsPurchased and is reloaded from PlayerPrefs in Awake; ShowInterstitialAd
    /// refuses while it is 1.
    /// </summary>
    public static int noAds;
    [SerializeField] WatchAgainMenu watchAgainMenu;
    [SerializeField] LootBox lootbox;
    [SerializeField] RewardBox rewardBox;
    [SerializeField] MenuStart startMenu;
    [SerializeField] GameObject newEventWindow;
    [SerializeField] CharacterSelectButtons charSelect;
    /// <summary>
    /// A Time.time deadline; ShowInterstitialAd returns false until it passes.
    /// </summary>
    float interstitialTime;
    public static bool vidOffered = false;
    /// <summary>
    /// Set only when a rewarded video actually starts, and read by RewardedVideoWatched to choose
    /// what to grant.
    /// </summary>
    RewardID rewardID = 0;
    public enum RewardID
    {
        FREE_GEMS, COINS_20, POWER_UP, RE_SPIN, PRIZE_BOX_COINS, MORE_BATTLE_COINS, CHAR_UNLOCK
    }
    bool bannerLoaded = false;
    Job showBannerJob = null;

    void Awake()
    {
        //Singelton
        instance = this;
        //Dont destroy between scenes
        DontDestroyOnLoad(gameObject);
        noAds = PlayerPrefs.GetInt("noAds", 0);
    }

    public static AdController Instance()
    {
        //Return reference to the instance
        return instance;
    }

    // Use this for initialization
    void Start()
    {
        interstitialTime = Time.time + 600; //wait 10 minutes first
        if (Advertisement.isSupported)
        {
            Advertisement.Initialize(gameId, true);
        }
    }

    public void RewardedVideoWatched(ShowResult result)
    {
        if (result == ShowResult.Finished)
        {
            AnalyticsManager.CustomEvent("WatchedRewardedAd", null);
            if (rewardID == RewardID.COINS_20)
            {
                // The coin reward goes only to whichever of these two menus is current; in any
                // other menu nothing is granted.
                if (MenusManager.Instance().GetCurMenuType() == MenuType.MP_MATCH_OVER)
                {
                    MenuMatchOverMP.Instance().FinishedRewardedVideo();
                }
                else if (MenusManager.Instance().GetCurMenuType() == MenuType.CHARACTER)
                {
                    MenuCharacter.Instance().FinishedRewardedVideo();
                }
            }
            else if (rewardID == RewardID.FREE_GEMS)
            {
                watchAgainMenu.FinishedRewardedVideo();
            }
            else if (rewardID == RewardID.POWER_UP)
            {
                PerkPrompt.Instance().RewardWithBonusGun();
            }
            else if (rewardID == RewardID.RE_SPIN)
            {
                lootbox.RestartLootbox();
            }
            else if (rewardID == RewardID.PRIZE_BOX_COINS)
            {
                rewardBox.OpenBox();
            }
            else if (rewardID == RewardID.MORE_BATTLE_COINS)
            {
                GameController.AddEarnableCoins(25);
                GameController.SetEarnableCoinsBonus(true);
                startMenu.UpdateEarnableCoinsUI();
                newEventWindow.SetActive(false);
            }
            else if (rewardID == RewardID.CHAR_UNLOCK)
            {
                charSelect.WatchedRewardedAd();
            }

            // Reset only on a finished view, so skipped or failed views leave vidOffered
            // unchanged.
            vidOffered = false;
        }
        // Runs for every result, so audio and the interstitial timer are restored even after a
        // skipped or failed video.
        AdDone(result);
    }

    void AdDone(ShowResult result)
    {
        inAd = false;
        RestartInterstitialTime();
        //set music volume back to normal
        if (PlayerPrefs.HasKey("sound"))
        {
            // For example, a stored 0 keeps the game muted after the ad, and a missing key
            // restores full volume.
            if (PlayerPrefs.GetInt("sound") == 1)
            {
                AudioListener.volume = 1f;
            }
            else
            {
                AudioListener.volume = 0f;
            }
        }
        else
        {
            AudioListener.volume = 1f;
        }
    }

    void RestartInterstitialTime()
    {
        interstitialTime = Time.time + 300; //5 minutes until next one
    }

    public bool ShowInterstitialAd()
    {
        // For example, if Start ran at Time.time 0, any call before 600 returns false here.
        if (noAds == 1 || Time.time < interstitialTime || !ServerSideSettings.CurrentSettings().UsePopupAds())
        {
            return false;
        }

        // The flag and its 5-second coroutine start before the readiness check, so even a false
        // return for an unready video restarts the 300-second timer once the coroutine finishes.
        inInterstitialAd = true;
        StartCoroutine(WaitThenNoInsterstitial(5f));
        if (Advertisement.IsReady("video")) {
            var options = new ShowOptions();
            options.resultCallback = AdDone;
            Advertisement.Show("video", options);
            AudioListener.volume = 0f;
        } else {
            return false;
        }
        return true;
    }

    IEnumerator WaitThenNoInsterstitial(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        //can still do other ads since video overlap can cause interstitial and rewarded in same mo
        //only dont do interstitial
        inInterstitialAd = false;
        RestartInterstitialTime();
    }

    public bool IsRewardedVideoAvailable()
    {
        if (Advertisement.IsReady("rewardedVideo")) {
            return true;
        }
        return false;
    }

    public void ShowRewardedVideoAd(RewardID reward)
    {
        // Only logs and carries on, leaving the readiness check to decide.
        if (!Advertisement.isInitialized)
        {
            Debug.Log("Unity Ads Not Initialized");
        }
        if (Advertisement.IsReady("rewardedVideo")) {
            inAd = true;
            var options = new ShowOptions();
            options.resultCallback = RewardedVideoWatched;
            Advertisement.Show("rewardedVideo", options);
            AudioListener.volume = 0f;
            rewardID = reward;
        } else {
            Debug.Log("Rewarded Ad not ready");
        }
    }
    
    public void ShowBannerAd()
    {
    }

    public void HideBannerAd()
    {
    }

    public void NoAdsPurchased()
    {
        noAds = 1;
        // Saved immediately so Awake reloads the flag on the next launch.
        PlayerPrefs.SetInt("noAds", 1);
        PlayerPrefs.Save();
        //chacha!
        SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1f);
    }
}

/*
 * Drives the prize box on the start menu. Each frame, Update fills the countdown bar and chooses
 * between the animated prize button and the timer button, using the shared timer, match count,
 * tutorial progress and rewarded-ad availability. Pressing for the prize either plays a rewarded
 * video or opens the box at once. OpenBox then starts GiveCoins, which pays a random coin amount,
 * raises the persisted prize count and sets a longer cooldown for each of the first four prizes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RewardBox : MonoBehaviour
{
    [SerializeField]
    private Animator anim, timeAnim, availableAnim, coinAmount;

    [SerializeField]
    private GameObject availableText;

    [SerializeField]
    private Button timeButton, prizeButton;

    [SerializeField]
    private Text timerText, coinPrizeText;

    [SerializeField]
    private Image fillTimer;

    private int coinPrize = 0;
    private bool startMenu = false;
    /// <summary>
    /// Counts prizes collected. It is read from PlayerPrefs at Start and written back in GiveCoins,
    /// and it picks both the bar divisor in Update and the cooldown in GiveCoins.
    /// </summary>
    private int prizeNum;
    /// <summary>
    /// True from OpenBox until GiveCoins finishes; while true, Update keeps the prize button
    /// hidden.
    /// </summary>
    private bool opening;

    private void Start()
    {
        startMenu = true;
        prizeNum = PlayerPrefs.GetInt("prizeNum", 0); //saves the number of times the prize box has been activated, by default this is 0
    }

    private void Update()
    {
        //reward box bar instantly fills for first prize, fills slowly for all rewards up to 4 times, then is full for all of the rest
        if(prizeNum == 0)
        {
            // The first prize has no wait, so the bar is simply shown full.
            fillTimer.fillAmount = 1;
        } 
        else if(prizeNum == 1)
        {
            // Each tier divides the time left by its length, minutes times 60, matching the
            // minutes GiveCoins passes to SetNewPrizeTime. Clamp01 keeps the fill between 0 and 1.
            fillTimer.fillAmount = Mathf.Clamp01(1 - (TorrinexTimer.Instance().GetTimeLeft() / (60 * 7)));
        }
        else if (prizeNum == 2)
        {
            fillTimer.fillAmount = Mathf.Clamp01(1 - (TorrinexTimer.Instance().GetTimeLeft() / (60 * 20)));
        }
        else if (prizeNum == 3)
        {
            fillTimer.fillAmount = Mathf.Clamp01(1 - (TorrinexTimer.Instance().GetTimeLeft() / (60 * 60)));
        }
        else if (prizeNum >= 4)
        {
            fillTimer.fillAmount = Mathf.Clamp01(1 - (TorrinexTimer.Instance().GetTimeLeft() / (60 * 120)));
        }

        //if the start menu is active, show and check these additional conditions for active timers and button states
        if(startMenu)
        {
            if(availableText != null)
            {
                availableText.SetActive(true); //displays the text under the box
            }

            if(GameController.matchesRun == 0 || GameController.menuTutorialStatus < 2 || !AdController.Instance().IsRewardedVideoAvailable()) //makes sure a rewarded video is available as well as your previous match count is 1 or more and you've made at least 2 options in the tutorial
            {
                //also stop all animations
                anim.SetBool("Ready", false);
                availableAnim.SetBool("Ready", false);
                prizeButton.gameObject.SetActive(false);
                timeButton.gameObject.SetActive(false);
            }
            else if (TorrinexTimer.Instance().PrizeAvailable()) //if the timer is available to earn a prize then animate and set the prize button
            {
                anim.SetBool("Ready", true);
                availableAnim.SetBool("Ready", true);

                // The timer still reports a prize while GiveCoins runs, because the new cooldown
                // is set only at its end. The opening check keeps the button from reappearing
                // during that time.
                prizeButton.gameObject.SetActive(!opening);
                timeButton.gameObject.SetActive(false);
            }
            else //show the timer button
            {
                anim.SetBool("Ready", false);
                availableAnim.SetBool("Ready", false);
                prizeButton.gameObject.SetActive(false);
                timeButton.gameObject.SetActive(true);
            }
        }
        else
        {
            // Off the start menu only the box animation and the text are reset. Both buttons are
            // left as they were.
            anim.SetBool("Ready", false);
            if (availableText != null)
            {
                availableText.SetActive(false);
            }
        }
    }   
    
    //when button is pressed it's disabled and the video is shown
    public void WatchVidForReward()
    {
        // When noAds is 0, a rewarded video is requested with the prize-box reward ID. Any other
        // value opens the box directly.
        if(AdController.noAds == 0)
        {
            AdController.Instance().ShowRewardedVideoAd(AdController.RewardID.PRIZE_BOX_COINS);
        }
        else
        {
            OpenBox();
        }
    }

    //triggers the animations for the box and the coins as well as the sound
    public void OpenBox()
    {
        anim.SetTrigger("Open");
        availableAnim.SetTrigger("Open");
        coinAmount.SetTrigger("Open");
        SoundManager.PlaySound2D(GameSound.Menu_DailyPrize);

        // The int overload of Random.Range excludes its upper bound, so the prize is 20 to 32
        // coins.
        coinPrize = UnityEngine.Random.Range(20, 33); //the number of coins to give
        coinPrizeText.text = "+" + coinPrize.ToString();

        opening = true;
        StartCoroutine(GiveCoins());
    }

    //wait for the reward animation to finish and give back the coins, save the player prefs, adjust the timer based on number of rewards till next time,  display the timer button instead, etc.
    private IEnumerator GiveCoins()
    {
        // Coins are paid and the count is saved 1.75 seconds in. The cooldown is set one second
        // after that.
        yield return new WaitForSeconds(1.75f);
        GameController.GetCoins(coinPrize);
        prizeNum += 1;
        PlayerPrefs.SetInt("prizeNum", prizeNum);
        GameController.Save();


        yield return new WaitForSeconds(1);
        // The new count picks the cooldown: 7 after the first prize, then 20, then 60, and 120
        // from the fourth on. Example: prizeNum 2 becomes 3, so 60 is set and Update divides by 60
        // * 60.
        if (prizeNum == 1)
        {
            TorrinexTimer.Instance().SetNewPrizeTime(7);
        }
        else if (prizeNum == 2)
        {
            TorrinexTimer.Instance().SetNewPrizeTime(20);
        }
        else if (prizeNum == 3)
        {
            TorrinexTimer.Instance().SetNewPrizeTime(60);
        }
        else if (prizeNum >= 4)
        {
            TorrinexTimer.Instance().SetNewPrizeTime(120);
        }

        CurrencyUI.Instance().UpdateUI();

        timeAnim.SetTrigger("Check");
        StartCoroutine(ShowTime());

        prizeButton.gameObject.SetActive(false);
        timeButton.gameObject.SetActive(true);

        anim.SetBool("Ready", false);
        availableAnim.SetBool("Ready", false);

        // Clearing the flag lets Update manage the prize button again from the next frame.
        opening = false;
    }

    //on being pressed the button is disabled and shows the time for a slight amount of time
    public void CheckTime()
    {
        // The timer button stays inactive for the 2.75 seconds ShowTime runs, so it cannot be
        // pressed again and start an overlapping coroutine.
        timeButton.gameObject.SetActive(false);
        StartCoroutine(ShowTime());
    }

    //shows a series of timers from the torrinex timer component
    private IEnumerator ShowTime()
    {
        // The text is refreshed three times, a second apart, so the countdown visibly ticks while
        // it is shown.
        timerText.text = TorrinexTimer.Instance().GetTimerString();
        yield return new WaitForSeconds(1);
        timerText.text = TorrinexTimer.Instance().GetTimerString();
        yield return new WaitForSeconds(1);
        timerText.text = TorrinexTimer.Instance().GetTimerString();
        yield return new WaitForSeconds(0.75f); //dislays for a different amount of time to match the length of the animation

        timeButton.gameObject.SetActive(true);
    }

    //used for deactivating the start menu
    public void Deactivate()
    {
        // Update reads startMenu every frame. Turning it off hides the text and stops the box
        // animation.
        startMenu = false;
    }

    public void Activate()
    {
        startMenu = true;
    }
}

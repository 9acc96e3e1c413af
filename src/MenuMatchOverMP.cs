/*
 * Fills in and runs the multiplayer match-over results screen. Populate runs first with the
 * player's rank and player count. It scores the match from placement, kills and gear rarity, turns
 * the score into coins, and updates and saves stats, missions, the running leaderboard score and
 * trophy progress. It also schedules outfit snapshots. OpenMenu then resets the prize pool, pays
 * the match coins into it through DoResultsMenu, and may offer a rewarded video that adds twice
 * those coins again. Prize coins build up in the static numPrizeCoins and reach the wallet only in
 * CloseMenu, while donePopulate stops a second Populate until PlayAgain or ClearDonePopulate
 * clears it.
 */
using static Clothing;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Advertisements;

public class MenuMatchOverMP : Menu {
  /// <summary>
  /// Of these three, only pointsPerKill enters a calculation: minus GameController.coinMultLevel,
  /// it is the score-per-coin divisor in Populate.
  /// </summary>
  private const int pointsPerKill = 10;
  private const int pointsPerLevel = 5;
  private const int pointsPerCoin = 1;
  /// <summary>
  /// Set in Awake and returned by Instance; a later Awake overwrites it.
  /// </summary>
  private static MenuMatchOverMP menu;
  /// <summary>
  /// True once Populate has filled the screen for the current match; cleared by PlayAgain and
  /// ClearDonePopulate.
  /// </summary>
  private bool donePopulate;
  /// <summary>
  /// Rank from the last Populate, or 0 for a training match; ResultsSound plays the first-place
  /// sound and confetti only when it is 1.
  /// </summary>
  private int placement;
  private bool newTrophy;
  private int localMatchesRun = 0;
  /// <summary>
  /// Set and cleared within DoResultsMenu, so it only carries the ad-offer decision between that
  /// method's two steps.
  /// </summary>
  private bool doRewardedVid;
  [SerializeField]
  private Button[] playAgainButtons;
  [SerializeField]
  private Animator pictureButton;
  [SerializeField]
  private Animator dmAnimator;
  [SerializeField]
  private GameObject continueButtons;
  [SerializeField]
  private GameObject rewardedAdButton;
  [SerializeField]
  private GameObject[] trophies;
  [SerializeField]
  private GameObject[] trophyTitles;
  [SerializeField]
  private GameObject[] topBands;
  [SerializeField]
  private GameObject[] midBands;
  [SerializeField]
  private GameObject[] bottomBands;
  [SerializeField]
  private Text trophyKills;
  [SerializeField]
  private LootBoxMenuController lootBox;
  [SerializeField]
  private Text getCoinsText;
  [SerializeField]
  private ParticleSystem confettii;
  [SerializeField]
  private Text killsLabelText;
  [SerializeField]
  private Text rankValueText;
  [SerializeField]
  private Text rankTitle;
  [SerializeField]
  private Text killCountValueText;
  [SerializeField]
  private Text gearValueText;
  [SerializeField]
  private Text scoreValueText;
  [SerializeField]
  private Text coinsValueText;
  [SerializeField]
  private Text tripleCoinsText;
  [SerializeField]
  private Transform trophyBodyParent;
  /// <summary>
  /// Coins owed for this results screen: match coins, rewarded-ad bonus and trophy prize. Zeroed in
  /// OpenMenu, paid out and zeroed in CloseMenu.
  /// </summary>
  public static int numPrizeCoins;
  public static bool noThanksPressed;
  /// <summary>
  /// Coins earned by the last Populate, already taken from GameController's earnable pool; the ad
  /// bonus and the triple display are both derived from it.
  /// </summary>
  public static int coinsCollected = 0;

  /// <summary>
  /// Called from DoResultsMenu right after OpenMenu zeroed the pool, so the match coins enter
  /// numPrizeCoins once per opening.
  /// </summary>
  public void GiveCollectedCoins() {
    MenuMatchOverMP.numPrizeCoins += MenuMatchOverMP.coinsCollected;
  }

  public void GiveRewardedCoins(int amount) {
    MenuMatchOverMP.numPrizeCoins += amount;
  }

  protected override void Awake() {
    base.Awake();
    MenuMatchOverMP.menu = this;
  }

  public static MenuMatchOverMP Instance() {
    return MenuMatchOverMP.menu;
  }

  /// <summary>
  /// Must run before OpenMenu, because DoResultsMenu pays out the coinsCollected set here. In the
  /// tutorial, or when the match reports the game has ended, it returns without setting
  /// donePopulate.
  /// </summary>
  public void Populate(int rank, int outOf) {
    if (donePopulate) {
      return;
    }
    if (MatchManager.isInTutorial || MatchManager.Instance().GameHasEnded()) {
      return;
    }

    // inTraining means the local player object exists but has not spawned; such a match shows
    // "--", scores 0 and earns no coins. Without a player object, the loadout cached on
    // NetworkedPlayer is used, falling back to empty arrays.
    bool inTraining = false;
    ClothingComboDescriptor[] clothing = new ClothingComboDescriptor[0];
    Weapon.WeaponDescriptor[] guns = new Weapon.WeaponDescriptor[0];
    if (NetworkedPlayer.myPlayer != null) {
      clothing = NetworkedPlayer.myPlayer.ClothingDescriptors();
      guns = NetworkedPlayer.myPlayer.GunDescriptors();
      if (!NetworkedPlayer.myPlayer.hasSpawned) {
        inTraining = true;
      }
    } else {
      if (NetworkedPlayer.myClothingDescriptors != null) {
        clothing = NetworkedPlayer.myClothingDescriptors;
      }
      if (NetworkedPlayer.myGunDescriptors != null) {
        guns = NetworkedPlayer.myGunDescriptors;
      }
    }

    int kills = 0;
    ScoreboardEntry score;
    // Kills stay 0 when the scoreboard has no entry for the local player.
    if (MatchManager.Instance().MyScore(out score)) {
      kills = score.kills;
    }

    // gearPoints is the gear points earned and maxGearPoints the maximum possible, 30 per slot, including null
    // slots. Example: one common shirt and one rare gun give 10+30 out of 60, shown as 67%.
    int gearPoints = 0;
    int maxGearPoints = 0;
    foreach (ClothingComboDescriptor comboDescriptor in clothing) {
      if (comboDescriptor != null) {
        switch (comboDescriptor.rarity) {
          case Rarity.COMMON:
            gearPoints += 10;
            break;
          case Rarity.UNCOMMON:
            gearPoints += 20;
            break;
          case Rarity.RARE:
            gearPoints += 30;
            break;
        }
      }
      // The maximum counts every slot, empty ones too, so an empty slot lowers the percentage.
      maxGearPoints += 30;
    }
    foreach (Weapon.WeaponDescriptor weaponDescriptor in guns) {
      if (weaponDescriptor != null) {
        switch (weaponDescriptor.rarity) {
          case Rarity.COMMON:
            gearPoints += 10;
            break;
          case Rarity.UNCOMMON:
            gearPoints += 20;
            break;
          case Rarity.RARE:
            gearPoints += 30;
            break;
        }
        // Medium weapons are worth 10 less, so a rare medium gun gives 20 and a common one 0.
        if (weaponDescriptor.type == Weapon.Type.MEDIUM) {
          gearPoints -= 10;
        }
      }
      maxGearPoints += 30;
    }

    rankValueText.text = string.Format("{0}/{1}", rank.ToString(), outOf.ToString());
    rankTitle.text = string.Format("Rank: {0}", Util.OrdinalSuffix(rank));

    // Offline, the kills label is prefixed with the difficulty name in a colour tag; online it is
    // the plain label.
    if (NetworkManagerTorrinex.IsInOfflineMode()) {
      switch (GameController.difficulty) {
        case Difficulty.EASY:
          this.killsLabelText.text = string.Format("<color=#9FB7CDFF>{0}</color> {1}", Localizer.String("gr_164", true, new string[0]), Localizer.String("gr_79", false, new string[0]));
          break;
        case Difficulty.MEDIUM:
          this.killsLabelText.text = string.Format("<color=#9FB7CDFF>{0}</color> {1}", Localizer.String("gr_165", true, new string[0]), Localizer.String("gr_79", false, new string[0]));
          break;
        case Difficulty.HARD:
          this.killsLabelText.text = string.Format("<color=#9FB7CDFF>{0}</color> {1}", Localizer.String("gr_166", true, new string[0]), Localizer.String("gr_79", false, new string[0]));
          break;
        case Difficulty.PRO:
          this.killsLabelText.text = string.Format("<color=#9FB7CDFF>{0}</color> {1}", Localizer.String("gr_167", true, new string[0]), Localizer.String("gr_79", false, new string[0]));
          break;
      }
    }
    else {
      this.killsLabelText.text = Localizer.String("gr_79", false, new string[0]);
    }

    if (inTraining) {
      killCountValueText.text = "--";
      gearValueText.text = "--";
    }
    else {
      killCountValueText.text = string.Format("{0}", kills.ToString());
      // With no slots maxGearPoints is 0: no gear, shown as 0%.
      gearValueText.text = string.Format("{0}%", maxGearPoints > 0 ? Mathf.CeilToInt((float)gearPoints / maxGearPoints * 100f) : 0);
    }

    donePopulate = true;
    
    // Kill weight scales with offline difficulty: 50 easy, 100 medium or online, 150 hard, 200
    // pro. A training match sets it to 0.
    float killWeight = 100f;
    if ( NetworkManagerTorrinex.IsInOfflineMode() ) {
      switch ( GameController.difficulty ) {
        case Difficulty.EASY:
          killWeight = 50f;
          break;
        case Difficulty.HARD:
          killWeight = 150f;
          break;
        case Difficulty.PRO:
          killWeight = 200f;
          break;
        default:
          killWeight = 100f;
          break;
      }
    }
    if ( inTraining ) {
      killWeight = 0f;
    }

    // Unity's InverseLerp clamps to 0..1 and returns 0 when both ends are equal, so with one
    // player the rank and kill terms are 0. Example online, rank 1 of 8, 7 kills, gear 40 of 60:
    // 100*1 + 100*1 + 50*0.667 = 233.3, rounded to 233.
    int matchScore = Mathf
        .RoundToInt(100f * Mathf.InverseLerp(outOf, 1f, rank) + killWeight * Mathf.InverseLerp(0f, outOf - 1f, kills) + 50f * Mathf.InverseLerp(0f, maxGearPoints, gearPoints));

    // Offline halves the score first, then it is clamped to 5..250. Example hard, rank 1 of 4, 3
    // kills, gear 30 of 60: 100 + 150 + 25 = 275, which integer division halves to 137.
    if ( NetworkManagerTorrinex.IsInOfflineMode() ) {
      matchScore /= 2;
    }

    if ( matchScore < 5 ) {
      matchScore = 5;
    }
    else if ( matchScore > 250 ) {
      matchScore = 250;
    }
    if ( inTraining ) {
      matchScore = 0;
    }

    if ( inTraining ) {
      coinsCollected = 0;
      scoreValueText.text = string.Format("{0}: {1}", Localizer.String("gr_179", true, new string[0]), "--");
      coinsValueText.text = coinsCollected.ToString();
    }
    else {
      // Score divided by (10 minus coinMultLevel), capped by the remaining earnable pool, which is
      // then reduced by the amount given. Example: score 233 at level 0 gives 23 coins, or fewer
      // if the pool holds less.
      coinsCollected = Mathf.Min(matchScore / (pointsPerKill - GameController.coinMultLevel), GameController.earnableCoins);
      GameController.AddEarnableCoins(-coinsCollected);
      scoreValueText.text = $"{Localizer.String("gr_179", true, new string[0])}: {matchScore.ToString()}";
      coinsValueText.text = coinsCollected.ToString();

      // Offline wins count only with more than one player; online placements count only with at
      // least three players.
      if (NetworkManagerTorrinex.IsInOfflineMode()) {
        if (rank == 1 && outOf > 1) {
          switch (GameController.difficulty) {
            case Difficulty.EASY:
              ++GameController.playerStats.offlineEasyWins;
              break;
            case Difficulty.MEDIUM:
              ++GameController.playerStats.offlineMediumWins;
              break;
            case Difficulty.HARD:
              ++GameController.playerStats.offlineHardWins;
              break;
            case Difficulty.PRO:
              ++GameController.playerStats.offlineProWins;
              break;
          }
        }
        GameController.playerStats.offlineKills += kills;
        ++GameController.playerStats.offlineMatches;
      }
      else {
        if (outOf >= 3) {
          switch (rank) {
            case 1:
              ++GameController.playerStats.onlineFirstPlaces;
              break;
            case 2:
              ++GameController.playerStats.onlineSecondPlaces;
              break;
            case 3:
              ++GameController.playerStats.onlineThirdPlaces;
              break;
          }
        }
        GameController.playerStats.onlineKills += kills;
        ++GameController.playerStats.onlineMatches;
      }

      // Stats are saved to PlayerPrefs as JSON after every non-training match.
      string json = JsonUtility.ToJson(GameController.playerStats);
      if (!string.IsNullOrEmpty(json)) {
        PlayerPrefs.SetString("playerStats", json);
        PlayerPrefs.Save();
      }
    }

    // Win missions use the same rank 1, more-than-one-player rule, but unlike stats they also
    // progress in training matches.
    if (rank == 1 && outOf > 1) {
      if (!NetworkManagerTorrinex.IsInOfflineMode()) {
        MissionsManager.Instance().ProgressMissions(MissionGoal.WIN_ONLINE);
      }
      else {
        switch (GameController.difficulty) {
          case Difficulty.EASY:
            MissionsManager.Instance().ProgressMissions(MissionGoal.WIN_EASY);
            break;
          case Difficulty.MEDIUM:
            MissionsManager.Instance().ProgressMissions(MissionGoal.WIN_MEDIUM);
            break;
          case Difficulty.HARD:
            MissionsManager.Instance().ProgressMissions(MissionGoal.WIN_HARD);
            break;
          case Difficulty.PRO:
            MissionsManager.Instance().ProgressMissions(MissionGoal.WIN_PRO);
            break;
        }
      }
    }
    MissionsManager.Instance().ProgressMissions(MissionGoal.GEAR_SCORE, gearPoints);
    MissionsManager.Instance().ProgressMissions(MissionGoal.XP, matchScore);

    // highScore is the running sum of all match scores rather than the best single one, and that
    // sum is what the leaderboard receives.
    int totalScore = PlayerPrefs.GetInt("highScore", 0) + matchScore;
    PlayerPrefs.SetInt("highScore", totalScore);
    TalroDor.social.LeaderboardManager.ReportScore(totalScore);

    // Snapshot info is saved when this rank is at least as good as the stored highest rank, or
    // when none is stored (0 or less).
    if (rank <= HighScoreSnapshot.highestRank || HighScoreSnapshot.highestRank <= 0)
      HighScoreSnapshot.Instance().SaveInfo(Head.SelectedHeadId(), clothing, guns, inTraining ? 0 : rank);

      // Not part of the if above: the delayed snapshot runs after every match, on the snapshot's
      // object since this menu is still closed (inactive) here.
      HighScoreSnapshot.Instance().StartCoroutine(WaitThenMakeSnapshot(3f, Head.SelectedHeadId(), clothing, guns, inTraining ? 0 : rank));

    placement = inTraining ? 0 : rank;

    // The label starts at the current XP target. If SubmitXP reports an unlock, it switches to the
    // unlocked trophy's target and only that trophy's artwork, title and bands stay active.
    trophyKills.text = TrophiesManager.Instance().GetCurrentTargetXP().ToString();
    if (TrophiesManager.Instance().SubmitXP(matchScore)) {
      trophyKills.text = TrophiesManager.Instance().GetTargetXP(TrophiesManager.trophyUnlocked).ToString();
      newTrophy = true;
      for (int index = 0; index < trophies.Length; ++index) {
        trophies[index].SetActive(index == TrophiesManager.trophyUnlocked);
        trophyTitles[index].SetActive(index == TrophiesManager.trophyUnlocked);
        topBands[index].SetActive(index == TrophiesManager.trophyUnlocked);
        midBands[index].SetActive(index == TrophiesManager.trophyUnlocked);
        bottomBands[index].SetActive(index == TrophiesManager.trophyUnlocked);
      }
    }
  }

  /// <summary>
  /// Waits, then renders the same loadout into both the high-score and the share snapshot.
  /// </summary>
  private IEnumerator WaitThenMakeSnapshot(float waitTime, string headId, ClothingComboDescriptor[] clothingDescriptors, Weapon.WeaponDescriptor[] gunDescriptors, int rank) {
    yield return new WaitForSeconds(waitTime);
    HighScoreSnapshot.Instance().MakeSnapshot(headId, clothingDescriptors, gunDescriptors, rank);
    ShareSnapshot.Instance().MakeSnapshot(headId, clothingDescriptors, gunDescriptors, rank);
  }

  public override void OpenMenu() {
    base.OpenMenu();

    // Zeroing here drops any prize left from an earlier opening before DoResultsMenu adds this
    // match's coins.
    MenuMatchOverMP.numPrizeCoins = 0;

    foreach (Button playAgainButton in playAgainButtons) {
      if (playAgainButton != null)
        playAgainButton.enabled = true;
    }
    // The picture button stays hidden until ShowPictureButton, and the animator starts from the
    // no-trophy state.
    pictureButton.gameObject.SetActive(false);
    dmAnimator.SetTrigger("NoTrophy");
    DoResultsMenu();

    ResultsSound();
  }

  // The prize coins (match, ad and trophy) reach the wallet when the results close.
  public override void CloseMenu() {
    base.CloseMenu();
    // CloseMenu also runs whenever MenusManager opens any other menu; zeroing after payment keeps
    // repeated closes from paying twice.
    if (numPrizeCoins > 0) {
      GameController.GetCoins(numPrizeCoins);
      numPrizeCoins = 0;
    }
  }

  public void ResultsSound() {
    if (placement == 1) {
      SoundManager.PlaySound2D(GameSound.Menu_Results_First, 1f);
      confettii.Play();
    }
    else {
      SoundManager.PlaySound2D(GameSound.Menu_Results_Regular, 1f);
    }
  }

  public void DoResultsMenu() {
    // Counts the match globally and locally, then moves the match coins into the prize pool before
    // reporting them.
    GameController.IncrementMatchRun();
    localMatchesRun++;

    GiveCollectedCoins();
    Dictionary<string, object> results = new Dictionary<string, object> { { "matchNum", GameController.matchesRun }, { "coins", coinsCollected } };
    AnalyticsManager.CustomEvent("FinishedMatch", results);

    continueButtons.SetActive(true);
    rewardedAdButton.SetActive(false);

    // The coin offer appears only when a rewarded video is ready and the match earned coins.
    if (AdController.Instance().IsRewardedVideoAvailable() && coinsCollected > 0)
      doRewardedVid = true;


    if (doRewardedVid) {
      AnalyticsManager.CustomEvent("OfferedRewardedAd_DM", null);
      dmAnimator.SetTrigger("OfferRewardedAd");
      AdController.vidOffered = true;
      doRewardedVid = false;
      // Shows three times the coins because the ad adds twice coinsCollected to a pool that
      // already holds it once.
      tripleCoinsText.text = (coinsCollected*3).ToString();
    }
  }

  public void FinishedRewardedVideo() {
    dmAnimator.SetTrigger("DismissRewardedAd");
    AnalyticsManager.CustomEvent("WatchedRewardedAd_DM", null);
    // Example: 23 match coins plus 46 from the ad make the 69 shown in the offer.
    GiveRewardedCoins(coinsCollected*2);
    dmAnimator.SetTrigger("GetCoins");
    SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1f);
  }

  public void UpdateCoinsValueText() {
    // Shows the tripled total after the ad reward, matching the pool.
    coinsValueText.text = (coinsCollected*3).ToString();
  }

  public void ShowPictureButton() {
    pictureButton.gameObject.SetActive(true);
    pictureButton.Play("pictureButton_appear");
  }

  /// <summary>
  /// Clears donePopulate so the next match can populate, cleans up this match, then joins the named
  /// room, or with an empty name a random room using FillRoom matchmaking.
  /// </summary>
  public void PlayAgain(string name, bool friendGame = false) {
    donePopulate = false;
    dmAnimator.SetTrigger("static");
    MatchManager.Instance().CleanUp();

    SoundManager.PlaySound2D(GameSound.Menu_TitleSound, 1f);
    if (!string.IsNullOrEmpty(name))
      NetworkManagerTorrinex.Instance().JoinGame(name, false, friendGame, null);
    else
      NetworkManagerTorrinex.Instance().JoinRandomGame(false, MatchmakingMode.FillRoom, null);
  }

  public void WatchAdPressed() {
    AdController.Instance().ShowRewardedVideoAd(AdController.RewardID.COINS_20);
  }

  public void TrophyPrizeAccepted() {
    dmAnimator.SetTrigger("Dismiss");
    SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1f);
    // The trophy prize is a flat 50 coins, paid with the rest of the pool in CloseMenu.
    MenuMatchOverMP.numPrizeCoins += 50;
  }

  public void ClearDonePopulate() {
    donePopulate = false;
  }

  public void NoThanksPressed() {
    dmAnimator.SetTrigger("DismissRewardedAd");
    MenuMatchOverMP.noThanksPressed = true;
  }
}

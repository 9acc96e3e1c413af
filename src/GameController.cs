/*
 * Holds the player's currency, upgrade levels, settings and stats as static fields; the static
 * constructor calls Load before any field is first read. Currency helpers clamp at zero, save at
 * once and refresh the CurrencyUI when one exists, while the upgrade helpers cap at
 * MaxUpgradeLevel and leave saving to the caller. arMode, defaultHeadId and the weapon multipliers
 * are never written to PlayerPrefs, so they reset on each launch.
 */
using System;
using UnityEngine;

/// <summary>
/// The player's saved state and the game-wide settings. Everything is loaded from PlayerPrefs on
/// first use; Save writes it back.
/// </summary>
public static class GameController {
  [Serializable]
  public class PlayerStats {
    public int offlineEasyWins;
    public int offlineMediumWins;
    public int offlineHardWins;
    public int offlineProWins;
    public int offlineKills;
    public int offlineMatches;
    public int onlineFirstPlaces;
    public int onlineSecondPlaces;
    public int onlineThirdPlaces;
    public int onlineKills;
    public int onlineMatches;
  }

  // Upgrade levels run from 0 to 5.
  public const int MaxUpgradeLevel = 5;
  // The pool of coins that matches may still pay out; an ad adds to it.
  public const int StartEarnableCoins = 100;

  public static int numCoins;
  public static int numGems;
  public static int earnableCoins;
  public static int speedLevel;
  public static int armorLevel;
  public static int ammoLevel;
  public static int coinMultLevel;
  public static int matchesRun;
  public static int menuTutorialStatus;
  public static int selectedEmoteType;
  public static float performanceRating;
  public static bool aimAssist;
  public static bool gameInvites;
  public static bool arMode;
  public static Difficulty difficulty;
  public static GameType SelectedGameType;
  public static PlayerStats playerStats;
  public static string defaultHeadId = "head0";
  public static float GlobalWeaponRangeMultiplier = 1f;
  public static float GlobalWeaponSpeedMultiplier = 1f;

  private static readonly string[] firstNames = { "Ace", "Bolt", "Dash", "Echo", "Fox", "Ghost", "Hawk", "Jinx", "Kid", "Lucky", "Max", "Nova", "Ozzy", "Rex", "Sky", "Tank", "Viper", "Zed" };
  private static readonly string[] lastNames = { "Storm", "Stone", "Blaze", "Frost", "Steel", "Wolf", "Bear", "Shadow", "Rider", "Hunter" };

  /// <summary>
  /// Running Load here means the first read of any field already sees the saved values.
  /// </summary>
  static GameController() {
    Load();
  }

  public static void Load() {
    numCoins = PlayerPrefs.GetInt("numCoins", 0);
    numGems = PlayerPrefs.GetInt("numGems", 0);
    // A fresh install starts with the full StartEarnableCoins pool.
    earnableCoins = PlayerPrefs.GetInt("earnableCoins", StartEarnableCoins);
    speedLevel = PlayerPrefs.GetInt("speedLevel", 0);
    armorLevel = PlayerPrefs.GetInt("armorLevel", 0);
    ammoLevel = PlayerPrefs.GetInt("ammoLevel", 0);
    coinMultLevel = PlayerPrefs.GetInt("coinMultLevel", 0);
    matchesRun = PlayerPrefs.GetInt("matchesRun", 0);
    menuTutorialStatus = PlayerPrefs.GetInt("menuTutorialStatus", 0);
    selectedEmoteType = PlayerPrefs.GetInt("selectedEmoteType", 0);
    performanceRating = PlayerPrefs.GetFloat("performanceRating", 0f);
    // Booleans are stored as 0 or 1 and default to on.
    aimAssist = PlayerPrefs.GetInt("aimAssist", 1) == 1;
    gameInvites = PlayerPrefs.GetInt("gameInvites", 1) == 1;
    difficulty = (Difficulty)PlayerPrefs.GetInt("difficulty", (int)Difficulty.EASY);
    SelectedGameType = (GameType)PlayerPrefs.GetInt("gameType", (int)GameType.FFA);
    // A null parse result falls back to zeroed stats, so playerStats is never null after Load.
    playerStats = JsonUtility.FromJson<PlayerStats>(PlayerPrefs.GetString("playerStats")) ?? new PlayerStats();
  }

  public static void Save() {
    PlayerPrefs.SetInt("numCoins", numCoins);
    PlayerPrefs.SetInt("numGems", numGems);
    PlayerPrefs.SetInt("earnableCoins", earnableCoins);
    PlayerPrefs.SetInt("speedLevel", speedLevel);
    PlayerPrefs.SetInt("armorLevel", armorLevel);
    PlayerPrefs.SetInt("ammoLevel", ammoLevel);
    PlayerPrefs.SetInt("coinMultLevel", coinMultLevel);
    PlayerPrefs.SetInt("matchesRun", matchesRun);
    PlayerPrefs.SetInt("menuTutorialStatus", menuTutorialStatus);
    PlayerPrefs.SetInt("selectedEmoteType", selectedEmoteType);
    PlayerPrefs.SetFloat("performanceRating", performanceRating);
    PlayerPrefs.SetInt("aimAssist", aimAssist ? 1 : 0);
    PlayerPrefs.SetInt("gameInvites", gameInvites ? 1 : 0);
    PlayerPrefs.SetInt("difficulty", (int)difficulty);
    PlayerPrefs.SetInt("gameType", (int)SelectedGameType);
    PlayerPrefs.SetString("playerStats", JsonUtility.ToJson(playerStats));
    // PlayerPrefs.Save flushes to disk at once instead of waiting for the application to quit.
    PlayerPrefs.Save();
  }

  /// <summary>Adds (or, negative, spends) coins.</summary>
  public static void GetCoins(int n) {
    // Spending more than is held leaves zero: 30 coins and GetCoins(-50) give 0, not -20.
    numCoins = Mathf.Max(0, numCoins + n);
    Save();
    // The counter refreshes only while a CurrencyUI exists; otherwise its OnEnable picks up the
    // new count later.
    if (CurrencyUI.Instance() != null) CurrencyUI.Instance().UpdateUI();
  }

  /// <summary>Adds (or, negative, spends) gems.</summary>
  public static void GetGems(int n) {
    numGems = Mathf.Max(0, numGems + n);
    Save();
    if (CurrencyUI.Instance() != null) CurrencyUI.Instance().UpdateUI();
  }

  public static void AddEarnableCoins(int n) {
    earnableCoins = Mathf.Max(0, earnableCoins + n);
    Save();
  }

  /// <summary>Marks that the earnable pool holds an ad's bonus, so the bonus button is not offered twice.</summary>
  public static void SetEarnableCoinsBonus(bool b) {
    // Written straight to PlayerPrefs under its own key; neither Load nor Save handles it.
    PlayerPrefs.SetInt("earnableCoinsBonus", b ? 1 : 0);
    PlayerPrefs.Save();
  }

  public static void IncrementMatchRun() {
    matchesRun++;
    Save();
  }

  public static void UpgradeSpeed() {
    // Upgrades stop at the cap (level 5 plus one stays 5) and are not saved here; the caller must
    // call Save.
    speedLevel = Mathf.Min(MaxUpgradeLevel, speedLevel + 1);
  }

  public static void UpgradeArmor() {
    armorLevel = Mathf.Min(MaxUpgradeLevel, armorLevel + 1);
  }

  public static void UpgradeAmmo() {
    ammoLevel = Mathf.Min(MaxUpgradeLevel, ammoLevel + 1);
  }

  public static void UpgradeCoinMult() {
    coinMultLevel = Mathf.Min(MaxUpgradeLevel, coinMultLevel + 1);
  }

  /// <summary>A random player-like name for a bot; withNumber adds digits as players often do.</summary>
  public static string RandomName(bool withNumber) {
    string name = firstNames[UnityEngine.Random.Range(0, firstNames.Length)] + lastNames[UnityEngine.Random.Range(0, lastNames.Length)];
    // The integer Random.Range excludes its upper bound, so the suffix runs from 1 to 99.
    return withNumber ? name + UnityEngine.Random.Range(1, 100) : name;
  }
}

/*
 * Opens the player statistics window and fills each label from the shared player stats, then plays
 * a sound. The labels cover online placings, offline wins by difficulty, and kill and match totals
 * for online and offline play. The most recently awakened instance is exposed through a static
 * accessor.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatsWindow : MonoBehaviour {
    [SerializeField]
    private GameObject window;
    [SerializeField]
    private Text firsts;
    [SerializeField]
    private Text seconds;
    [SerializeField]
    private Text thirds;
    [SerializeField]
    private Text easyWins;
    [SerializeField]
    private Text medWins;
    [SerializeField]
    private Text hardWins;
    [SerializeField]
    private Text proWins;
    [SerializeField]
    private Text totalKills_On;
    [SerializeField]
    private Text totalMatches_On;
    [SerializeField]
    private Text totalKills_Off;
    [SerializeField]
    private Text totalMatches_Off;
    [SerializeField]
    private GameObject bestScoresUI;

    /// <summary>
    /// Set in Awake. Instance returns null until a window has awakened.
    /// </summary>
    public static StatsWindow statsWindow;

    void Awake() {
        statsWindow = this;
    }
    public static StatsWindow Instance() {
        return statsWindow;
    }

    /// <summary>
    /// Values are read fresh on each open, so the window shows the stats as they stand at that
    /// moment.
    /// </summary>
    public void Open()
    {           
        window.SetActive(true);
        bestScoresUI.SetActive(true);

        firsts.text = GameController.playerStats.onlineFirstPlaces.ToString();
        seconds.text = GameController.playerStats.onlineSecondPlaces.ToString();
        thirds.text = GameController.playerStats.onlineThirdPlaces.ToString();        
        easyWins.text = GameController.playerStats.offlineEasyWins.ToString();
        medWins.text= GameController.playerStats.offlineMediumWins.ToString();
        hardWins.text = GameController.playerStats.offlineHardWins.ToString();
        proWins.text = GameController.playerStats.offlineProWins.ToString();
        totalKills_On.text= GameController.playerStats.onlineKills.ToString();
        totalMatches_On.text = GameController.playerStats.onlineMatches.ToString();
        totalKills_Off.text = GameController.playerStats.offlineKills.ToString();
        totalMatches_Off.text = GameController.playerStats.offlineMatches.ToString();
        SoundManager.PlaySound2D(GameSound.Menu_gunLoad);
    }
}

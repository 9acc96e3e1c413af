using UnityEngine;
using UnityEngine.UI;

/// <summary>The start menu: the focused character's name and unlock buttons, and the coins still to earn in matches.</summary>
public class MenuStart : Menu {
  [SerializeField] private Text characterName;
  [SerializeField] private Text earnableCoinsText;
  [SerializeField] private Text eventText;
  [SerializeField] private Renderer eventImage;
  [SerializeField] private CharacterSelectButtons characterSelectButtons;
  public static MenuStart Instance { get; private set; }

  protected override void Awake() {
    base.Awake();
    MenuStart.Instance = this;
  }

  // Back at the start an offline match (bots, AR) is over: BATTLE plays online again.
  public override void OpenMenu() {
    base.OpenMenu();
    if (PhotonNetwork.offlineMode) NetworkManagerTorrinex.Instance().ExitOfflineMode();
    UpdateEarnableCoinsUI();
    EventManager.Instance.FetchCurrentEventInfo(ShowEvent);
    AdController.Instance().ShowInterstitialAd();
  }

  public void OnFocusCharacter(CharacterWheel.CharacterEntry entry, bool onlyUI) {
    characterName.text = entry.id;
    if (!onlyUI && entry.IsUnlocked()) {
      PlayerPrefs.SetString("selectedHead", entry.id);
      SoldierStand.Instance().Repopulate();
    }
    characterSelectButtons.UpdateButtonUI(entry);
  }

  // The event card: the current event's image, game type, map and time left.
  void ShowEvent(EventManager.EventInfo info) {
    eventImage.material.mainTexture = info.GetImage();
    eventText.text = string.Format("{0} ON {1}: {2:h\\:mm} LEFT", info.gameType, info.map, info.timeRemaining);
  }

  /// <summary>The SOLO / DUO / SQUAD buttons: the game type of the next match, kept.</summary>
  public void SelectGameType(int type) {
    GameController.SelectedGameType = (GameType)type;
    GameController.Save();
  }

  public void UpdateEarnableCoinsUI() {
    earnableCoinsText.text = GameController.earnableCoins.ToString();
  }
}

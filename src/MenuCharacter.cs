using UnityEngine;

/// <summary>
/// The character menu: 20 coins for a watched ad, the currency counters, and the menu tutorial
/// step (GameController.menuTutorialStatus) that choosing a character completes.
/// </summary>
public class MenuCharacter : Menu {
  [SerializeField] private int coinsPerVideo = 20;
  [SerializeField] private GameObject tutorialHint;
  private static MenuCharacter instance;

  protected override void Awake() {
    base.Awake();
    MenuCharacter.instance = this;
  }

  public static MenuCharacter Instance() {
    return MenuCharacter.instance;
  }

  public override void OpenMenu() {
    base.OpenMenu();
    tutorialHint.SetActive(GameController.menuTutorialStatus < 2);
  }

  public void CheckCoins() {
    CurrencyUI.Instance().UpdateUI();
  }

  public void CheckDoTutorial() {
    if (GameController.menuTutorialStatus < 2) {
      GameController.menuTutorialStatus++;
      GameController.Save();
    }
    tutorialHint.SetActive(GameController.menuTutorialStatus < 2);
  }

  public void FinishedRewardedVideo() {
    GameController.GetCoins(coinsPerVideo);
    SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing);
  }
}

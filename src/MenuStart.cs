using UnityEngine;
using UnityEngine.UI;

/// <summary>The start menu: the focused character's name and the coins still to earn in matches.</summary>
public class MenuStart : Menu {
  [SerializeField] private Text characterName;
  [SerializeField] private Text earnableCoinsText;
  public static MenuStart Instance { get; private set; }

  protected override void Awake() {
    base.Awake();
    MenuStart.Instance = this;
  }

  public override void OpenMenu() {
    base.OpenMenu();
    UpdateEarnableCoinsUI();
  }

  public void OnFocusCharacter(CharacterWheel.CharacterEntry entry, bool onlyUI) {
    characterName.text = entry.id;
  }

  public void UpdateEarnableCoinsUI() {
    earnableCoinsText.text = GameController.earnableCoins.ToString();
  }
}

using UnityEngine;

/// <summary>
/// The first-run panels that explain the game; closing them opens the start menu and they are
/// not shown again.
/// </summary>
public class TutorialPanels : MonoBehaviour {
  public GameObject panels;
  private static TutorialPanels instance;

  private void Awake() {
    TutorialPanels.instance = this;
  }

  public static TutorialPanels Instance() {
    return TutorialPanels.instance;
  }

  public void OpenTutorialPanels() {
    panels.SetActive(true);
  }

  public void CloseTutorialPanels() {
    panels.SetActive(false);
    PlayerPrefs.SetInt("SawTutorialPanels", 1);
    PlayerPrefs.Save();
    MenusManager.Instance().OpenMenu(MenuType.START);
  }
}

using UnityEngine;

/// <summary>
/// The 3D arena behind the menus: shown while a menu is up, hidden when all menus close.
/// </summary>
public class MenuArena : MonoBehaviour {
  private static MenuArena instance;

  private void Awake() {
    MenuArena.instance = this;
  }

  public static MenuArena Instance() {
    return MenuArena.instance;
  }

  public void Show() {
    gameObject.SetActive(true);
  }

  public void Hide() {
    gameObject.SetActive(false);
  }
}

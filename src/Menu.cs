using UnityEngine;

/// <summary>
/// A screen of the menus: MenusManager opens the one of the asked type and closes the others.
/// </summary>
public class Menu : MonoBehaviour {
  public MenuType menuType;

  protected virtual void Awake() {
  }

  public virtual void OpenMenu() {
    gameObject.SetActive(true);
  }

  public virtual void CloseMenu() {
    gameObject.SetActive(false);
  }
}

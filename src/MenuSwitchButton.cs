using UnityEngine;

/// <summary>A button that opens one menu.</summary>
public class MenuSwitchButton : MonoBehaviour {
  [SerializeField] private MenuType menuType;

  public void OnClick() {
    MenusManager.Instance().OpenMenu(menuType);
  }
}

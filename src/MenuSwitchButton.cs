using UnityEngine;

/// <summary>A button that opens one menu; in a match (AR's quit) it leaves the match first.</summary>
public class MenuSwitchButton : MonoBehaviour {
  [SerializeField] private MenuType menuType;

  public void OnClick() {
    if (MatchManager.Instance() != null)
      MatchManager.Instance().LeaveEarly();
    MenusManager.Instance().OpenMenu(menuType);
  }
}

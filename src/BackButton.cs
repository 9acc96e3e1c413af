using UnityEngine;

/// <summary>
/// A back button: pressing it returns to the menu that was open before the current one, or to the
/// start menu when none was (the results open after the match closed all menus).
/// </summary>
public class BackButton : MonoBehaviour
{
    public virtual void Press()
    {
        MenusManager.Instance().OpenMenu(MenusManager.lastMenu == MenuType.COUNT ? MenuType.START : MenusManager.lastMenu);
    }
}

using UnityEngine;

/// <summary>
/// A back button: pressing it returns to the menu that was open before the current one.
/// </summary>
public class BackButton : MonoBehaviour
{
    public virtual void Press()
    {
        MenusManager.Instance().OpenMenu(MenusManager.lastMenu);
    }
}

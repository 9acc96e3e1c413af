/*
 * Owns the menus and switches between them, keeping one open at a time. The object survives scene
 * loads and is reached through Instance. At start it shows a terms-of-service dialog until the
 * player accepts. It then opens the tutorial panels on first run or otherwise the START menu.
 * OpenMenu opens the matching menu, closes every other one and records the previous menu in
 * lastMenu.
 */
using System.Collections;
using UnityEngine;
using VoxelBusters.NativePlugins;

public class MenusManager : MonoBehaviour {
	/// <summary>
	/// COUNT means no menu is open; CloseAllMenus resets it to that.
	/// </summary>
	private MenuType curMenu = MenuType.COUNT;
	public static MenuType lastMenu = MenuType.COUNT;
  /// <summary>
  /// Each entry is used without a null check in OpenMenu and CloseAllMenus, so every slot must be
  /// assigned.
  /// </summary>
  public Menu[] menus = new Menu[7];
  public GameObject menuLight;
  [SerializeField]
  private GameObject matchmakingPanelObj;
  private static MenusManager instance;

  private MenuType transitionMenuType = MenuType.CHARACTER;


  private void Awake() {
    DontDestroyOnLoad(this.gameObject);
    MenusManager.instance = this;
  }

  private void Start() {
    AnalyticsManager.CustomEvent("OpenedApplication", null);
    if (!PlayerPrefs.HasKey("agreedToTOS")) {
      StartCoroutine(ShowTOS(0.5f));
    }
    else {
      AgreedToTos();
    }
  }

  private bool showingTOS;

  /// <summary>
  /// showingTOS is set before the wait, so a focus event during the delay does not queue a second
  /// dialog.
  /// </summary>
  IEnumerator ShowTOS(float secs) {
    if (showingTOS)
      yield break;

    showingTOS = true;
    yield return new WaitForSeconds(secs);

    string[] buttons = new string [] {"Terms of Service", "Privacy Policy", "Accept"};
    NPBinding.UI.ShowAlertDialogWithMultipleButtons("Important", "By choosing Accept, I agree with the Terms of Service and Privacy Policy.", buttons, OnButtonPressed);
  }

  /// <summary>
  /// Any button other than the two link buttons counts as acceptance. The flag is cleared after
  /// every button, so after a link the dialog comes back when the app regains focus.
  /// </summary>
  private void OnButtonPressed(string buttonPressed) {
    if (buttonPressed == "Terms of Service") {
      Application.OpenURL("https://www.studio.example/about/termsofservice");
    }
    else if (buttonPressed == "Privacy Policy") {
      Application.OpenURL("https://www.studio.example/about/privacy");
    }
    else {
      PlayerPrefs.SetInt("agreedToTOS", 1);
      PlayerPrefs.Save();
      AnalyticsManager.CustomEvent("AgreedToTOS", null);
      AgreedToTos();
    }

    showingTOS = false;
  }

  void OnApplicationFocus(bool hasFocus) {
    if (hasFocus && !PlayerPrefs.HasKey ("agreedToTOS"))
      StartCoroutine(ShowTOS(0.5f));
  }

  private void AgreedToTos()
  {
    if (!PlayerPrefs.HasKey("SawTutorialPanels"))
    {
      TutorialPanels.Instance().OpenTutorialPanels();
    }
    else
    {
      OpenMenu(MenuType.START);
    }
  }

  public static MenusManager Instance() {
    return MenusManager.instance;
  }

  public void OpenMenu(MenuType menuType)
  {
    // Reopening the current menu does nothing, so lastMenu changes only on a real switch; every
    // other menu gets CloseMenu even if it is already closed.
    if (menuType == this.curMenu)
      return;
    MenusManager.lastMenu = this.curMenu;
    this.curMenu = menuType;
    foreach (Menu menu in this.menus)
    {
      if (menu.menuType == menuType)
        menu.OpenMenu();
      else
        menu.CloseMenu();
    }
    this.menuLight.SetActive(true);
  }

  public void CloseAllMenus()
  {
    foreach (Menu menu in this.menus)
      menu.CloseMenu();
    this.curMenu = MenuType.COUNT;
    this.menuLight.SetActive(false);
    MenuArena.Instance().Hide();
  }

  public MenuType GetCurMenuType() {
    return this.curMenu;
  }

  public void PrepareCharacterMenuTransition()
  {
    // The Prepare methods pick which menu TransitionFromStartMenu opens; the default is CHARACTER.
    this.transitionMenuType = MenuType.CHARACTER;
  }

  public void PrepareFriendsMenuTransition()
  {
    this.transitionMenuType = MenuType.FRIENDS;
  }

  public void TransitionFromStartMenu()
  {
    this.OpenMenu(this.transitionMenuType);
  }

  public void OpenMatchmakingMenu()
  {
    this.matchmakingPanelObj.SetActive(true);
  }

}

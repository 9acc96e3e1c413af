/*
 * Register hands scene 0's builder to the scene manager and then runs the partial registration
 * hooks for prefabs, levels and extras. BuildBoot builds the whole boot scene in code. It destroys
 * the roots kept by a previous boot, creates the Managers and Popups roots, tracked in persistent,
 * attaches the managers and wires their fields and button callbacks. It then creates the menus
 * through Menu<T> so each one lands in the shared Boot record, and lets the partial Build hooks
 * add their own parts. Finally it gives every menu but START a back button and hands the collected
 * array to MenusManager. Obj, Label, Btn and Window are the small factories the rest is made from.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The scene's part: each scene and prefab built in code, wired as the inspector would.
public static partial class Scenes
{
	static readonly List<GameObject> persistent = new List<GameObject>();

	public static void Register()
	{
		SceneManager.Register(0, "Boot", BuildBoot);
		// These are partial methods returning void, so any that no file implements is removed
		// together with its call.
		RegisterPrefabs();
		RegisterLevels();
		RegisterExtras();
	}

	// Prefab templates (Resources) and the other scenes, each in its own file.
	static partial void RegisterPrefabs();
	static partial void RegisterLevels();
	static partial void RegisterExtras();
	// The match world's own parts (dinosaurs, zone, loot...), called by the match level's builder.
	static partial void BuildWorld(GameObject level);

	/// <summary>The roots that the boot scene keeps across loads (DontDestroyOnLoad).</summary>
	public static IEnumerable<GameObject> Persistent()
	{
		// Destroyed objects compare equal to null under Unity's overloaded ==, so they are pruned
		// here. The live list itself is returned.
		persistent.RemoveAll(g => g == null);
		return persistent;
	}

	static GameObject Obj(string name, Transform parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		// With worldPositionStays false, the new object keeps its default local position, rotation
		// and scale under the parent.
		if (parent != null)
			go.transform.SetParent(parent, false);
		// Deactivated right after creation, so components added afterwards get no Awake until
		// something activates the object.
		if (!active)
			go.SetActive(false);
		return go;
	}

	static Text Label(string name, Transform parent, string text)
	{
		Text t = Obj(name, parent).AddComponent<Text>();
		t.text = text;
		return t;
	}

	static Button Btn(string name, Transform parent, string label, UnityAction onClick)
	{
		Button b = Label(name, parent, label).gameObject.AddComponent<Button>();
		// A null onClick adds no listener; the reload button relies on this and gets a ReloadScene
		// component instead.
		if (onClick != null)
			b.onClick.AddListener(onClick);
		return b;
	}

	/// <summary>A window object (inactive) with a title and body text, as the popups have.</summary>
	static GameObject Window(string name, Transform parent, out Text title, out Text body)
	{
		// Starts inactive, with empty title and body texts that the caller receives through the
		// out parameters and fills later.
		GameObject w = Obj(name, parent, false);
		title = Label("Title", w.transform, "");
		body = Label("Body", w.transform, "");
		return w;
	}

	/// <summary>What the boot scene's parts share while it is built.</summary>
	public class Boot
	{
		public GameObject managers, popups;
		public Transform canvas;
		public AdController ads;
		public readonly List<Menu> menus = new List<Menu>();
	}

	/// <summary>A menu of the menus manager: an inactive object under the menu canvas with a title.</summary>
	static T Menu<T>(Boot boot, MenuType type) where T : Menu
	{
		// MenuType.START gives an inactive object named STARTMenu. Each menu is recorded in
		// boot.menus, which later decides the back buttons and becomes menus.menus.
		T m = Obj(type + "Menu", boot.canvas, false).AddComponent<T>();
		m.menuType = type;
		Label("Title", m.transform, type.ToString());
		boot.menus.Add(m);
		return m;
	}

	// The boot scene's parts, each in its own file.
	static partial void BuildOnline(Boot boot);
	static partial void BuildCharacters(Boot boot);
	static partial void BuildResults(Boot boot);
	static partial void BuildShop(Boot boot);
	static partial void BuildExtras(Boot boot);

	static void BuildBoot()
	{
		// A reload builds scene 0 anew: what the old one kept across loads goes with it.
		foreach (GameObject old in Persistent())
			Object.DestroyImmediate(old);
		// The destroyed roots stay in persistent until the next Persistent() call prunes them; the
		// new roots are appended.
		GameObject managers = Obj("Managers");
		persistent.Add(managers);
		GameObject popups = Obj("Popups");
		persistent.Add(popups);
		// Reused for both windows, so each Set chain must read title and body right after the
		// Window call that filled them.
		Text title, body;

		ServerSideSettings settings = managers.AddComponent<ServerSideSettings>();
		GameObject update = Window("UpdateWindow", popups.transform, out title, out body);
		settings.Set("updateWindow", update).Set("updateTitle", title).Set("updateBody", body);
		Btn("UpdateButton", update.transform, "UPDATE", () => settings.DismissUpdatePrompt(true));
		Btn("LaterButton", update.transform, "LATER", () => settings.DismissUpdatePrompt(false));
		GameObject alert = Window("AlertWindow", popups.transform, out title, out body);
		settings.Set("alertWindow", alert).Set("alertTitle", title).Set("alertBody", body);
		Btn("DismissAlertButton", alert.transform, "OK", settings.DismissAlert);
		GameObject badge = Obj("NewsBadge", popups.transform, false);
		settings.Set("newsNotification", badge).Set("notificationCount", Label("Count", badge.transform, "")).Set("newsBody", Label("NewsBody", popups.transform, ""));

		GameObject sounds = Obj("Sounds", managers.transform);
		var entries = new List<SoundManager.GameSoundEntry>();
		foreach (GameSound g in System.Enum.GetValues(typeof(GameSound)))
			entries.Add(new SoundManager.GameSoundEntry { gameSound = g, soundClip = new AudioClip { name = g.ToString() } });
		// Two AudioSources on the same Sounds object: the first goes to audioSource2D, the second
		// to menuMusic. The falloff runs from 10 to 40 with a linear curve from 1 down to 0.
		sounds.AddComponent<SoundManager>().Set("soundDict", entries).Set("audioSource2D", sounds.AddComponent<AudioSource>())
			.Set("menuMusic", sounds.AddComponent<AudioSource>()).Set("attenuationFalloffStart", 10f).Set("attenuationFalloffEnd", 40f)
			.Set("attenuationFalloffCurve", AnimationCurve.Linear(0, 1, 1, 0));

		managers.AddComponent<NetworkManagerTorrinex>();

		ConnectionOverlay overlay = Obj("ConnectionOverlay", popups.transform).AddComponent<ConnectionOverlay>();
		GameObject overlayCanvas = Obj("Canvas", overlay.transform, false);
		GameObject joinFail = Obj("JoinFailPrompt", overlayCanvas.transform, false);
		Label("Text", Obj("ConnectivityPrompt", overlayCanvas.transform, false).transform, "No connection to the game servers.");
		// ConnectivityPrompt was made inline above, so it is fetched back by name; Find returns
		// the first child with that name.
		overlay.Set("canvas", overlayCanvas).Set("connectivityPrompt", overlayCanvas.transform.Find("ConnectivityPrompt").gameObject)
			.Set("joinFailPrompt", joinFail).Set("joinFailText", Label("JoinFailText", joinFail.transform, ""))
			.Set("connectingPrompt", Obj("ConnectingPrompt", overlayCanvas.transform, false)).Set("loadingPrompt", Obj("LoadingPrompt", overlayCanvas.transform, false))
			.Set("failsafeButton", Obj("FailsafeButton", overlayCanvas.transform, false));

		Boot boot = new Boot { managers = managers, popups = popups };
		boot.canvas = Obj("MenuCanvas").transform;
		GameObject light = Obj("MenuLight", boot.canvas);
		Obj("MenuArena").AddComponent<MenuArena>();
		// The Coins label's parent is the Currency object, so CurrencyUI sits on Currency and Gems
		// becomes a sibling of Coins.
		Text coins = Label("Coins", Obj("Currency", boot.canvas).transform, "");
		coins.transform.parent.gameObject.AddComponent<CurrencyUI>().Set("coinsText", coins).Set("gemsText", Label("Gems", coins.transform.parent, ""));
		managers.AddComponent<TorrinexTimer>();
		managers.AddComponent<MissionsManager>();
		managers.AddComponent<TrophiesManager>();
		boot.ads = managers.AddComponent<AdController>();

		MenusManager menus = managers.AddComponent<MenusManager>();
		MenuStart startMenu = Menu<MenuStart>(boot, MenuType.START);
		startMenu.Set("characterName", Label("CharacterName", startMenu.transform, "")).Set("earnableCoinsText", Label("EarnableCoins", startMenu.transform, ""));
		boot.ads.Set("startMenu", startMenu);
		MenuCharacter characterMenu = Menu<MenuCharacter>(boot, MenuType.CHARACTER);
		characterMenu.Set("tutorialHint", Label("TutorialHint", characterMenu.transform, "Pick your fighter!").gameObject);
		Menu<MenuFriends>(boot, MenuType.FRIENDS);
		Transform start = startMenu.transform;
		start.gameObject.AddComponent<ShowMenuArena>();
		StartMenuTransitionButton transition = Obj("Transition", start).AddComponent<StartMenuTransitionButton>();
		// Play prepares the character menu transition, switches the sound, then transitions;
		// Friends prepares its own transition and skips the sound switch.
		Btn("PlayButton", start, "PLAY", () => { menus.PrepareCharacterMenuTransition(); transition.SwitchSound(); transition.DoTransition(); });
		Btn("FriendsButton", start, "FRIENDS", () => { menus.PrepareFriendsMenuTransition(); transition.DoTransition(); });
		Btn("QuitButton", start, "QUIT", Obj("Quit", start).AddComponent<QuitBack>().Press);
		Btn("ReloadButton", start, "RELOAD", null).gameObject.AddComponent<ReloadScene>();
		BuildOnline(boot);
		BuildCharacters(boot);
		BuildResults(boot);
		BuildShop(boot);
		BuildExtras(boot);
		// Must run after the Build hooks so the menus they add also get a BACK button; START alone
		// is left without one.
		foreach (Menu m in boot.menus)
			if (m.menuType != MenuType.START)
				Btn("BackButton", m.transform, "BACK", m.gameObject.AddComponent<BackButton>().Press);
		// Assigned only after every menu exists, since the array is a snapshot of boot.menus.
		menus.menus = boot.menus.ToArray();
		menus.menuLight = light;

		TutorialPanels tutorial = Obj("TutorialPanels", boot.canvas).AddComponent<TutorialPanels>();
		// The panels start inactive, and the close button lives inside them, so it is only
		// reachable while the panels are shown.
		tutorial.panels = Obj("Panels", tutorial.transform, false);
		Label("Text", tutorial.panels.transform, "Drop in, loot, be the last one standing.");
		Btn("CloseTutorialButton", tutorial.panels.transform, "OK", tutorial.CloseTutorialPanels);

		// Intro, like MenuCanvas and MenuArena, is not added to persistent, so the cleanup at the
		// start of BuildBoot does not cover it.
		GameObject intro = Obj("Intro");
		intro.AddComponent<Animation>();
		intro.AddComponent<wg_LoadSceneOnAnimComplete>();
	}
}

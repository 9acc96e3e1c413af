using System.Collections;
using TalroDor.social;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The player's characters: the wheel with its unlock buttons, the head and character panels, the stand, swatches,
// stats, leaderboard, the share snapshot, and the purchaser (whose store canvas the shop part wires).
public static partial class Scenes
{
	/// <summary>The boot scene's one purchaser (made here; BuildShop wires its store canvas).</summary>
	public static Purchaser purchaser;

	// Head and body colours offered by the swatches.
	static readonly Color[] swatches = { Color.white, Color.red, Color.blue };

	static partial void BuildCharacters(Boot boot)
	{
		MenuStart startMenu = (MenuStart)boot.menus.Find(m => m.menuType == MenuType.START);
		Transform start = startMenu.transform, chars = boot.menus.Find(m => m.menuType == MenuType.CHARACTER).transform, popups = boot.popups.transform;

		GameObject confirm = Obj("ConfirmationWindow", popups), window = Obj("Window", confirm.transform, false);
		confirm.AddComponent<ConfirmationWindow>().Set("window", window).Set("text", Label("Text", window.transform, ""));
		Btn("ConfirmButton", window.transform, "OK", () => window.SetActive(false));
		GameObject info = Obj("Info", popups);
		info.AddComponent<InfoAnimController>().Set("anim", info.AddComponent<Animation>()).Set("text", Label("Text", info.transform, ""));

		// The heads and bodies of the stand, wheel, panels and snapshots come from the factory (awake before them: managers come first).
		AddPrefabFactory(boot.managers);
		GameObject stand = Obj("SoldierStand");
		stand.AddComponent<SoldierStand>().Set("bodyParent", Obj("Body", stand.transform).transform);

		// The wheel: a posed character per head around the axis, each 40 degrees of the scroll wide (made from the
		// factory's templates: the factory itself wakes after this builder).
		CharacterSelectButtons select = Obj("CharacterSelect", start).AddComponent<CharacterSelectButtons>();
		CharacterWheel wheel = Obj("Wheel", start).AddComponent<CharacterWheel>();
		Transform axis = Obj("Axis", wheel.transform).transform;
		ScrollRect scroll = Obj("WheelScroll", wheel.transform).AddComponent<ScrollRect>();
		var heads = (PrefabFactory.PrefabEntry[])factoryEntries[0];
		var characters = new CharacterWheel.CharacterEntry[heads.Length];
		for (int i = 0; i < heads.Length; i++)
		{
			Head h = Object.Instantiate(heads[i].prefab).GetComponent<Head>();
			h.name = heads[i].id;
			Body b = Object.Instantiate(prefabs[h.male ? "Bodies/Male" : "Bodies/Female"]).GetComponent<Body>();
			b.RigHead(h);
			Transform slot = Obj("Wheel_" + h.name, axis).transform;
			slot.localRotation = Quaternion.Euler(0, -40 * i - 20, 0);
			b.transform.SetParent(slot, false);
			b.transform.localPosition = Vector3.forward * 3;
			characters[i] = new CharacterWheel.CharacterEntry { id = h.name, head = h, body = b, transform = slot, minAngle = 40 * i, maxAngle = 40 * i + 40 };
		}
		wheel.Set("axis", axis).Set("scroll", scroll).Set("radius", 3f).Set("angleRange", 40f * heads.Length).Set("velocityCutoff", 10f)
			.Set("visAngle", 60f).Set("characters", characters).Set("characterSelectButtons", select);
		foreach (int d in new[] { -1, 1 })
			Btn(d < 0 ? "WheelLeftButton" : "WheelRightButton", start, d < 0 ? "<" : ">", () => wheel.StartCoroutine(Drag(wheel, scroll, (float)d / heads.Length)));

		var buttons = new GameObject[2];
		var images = new Image[2];
		var texts = new Text[2];
		GameObject[] gems = new GameObject[2], videos = new GameObject[2];
		for (int i = 0; i < buttons.Length; i++)
		{
			int k = i;
			Button b = Btn("UnlockButton" + i, select.transform, "", () => select.ButtonPressed(k));
			buttons[i] = b.gameObject;
			texts[i] = b.GetComponent<Text>();
			images[i] = buttons[i].AddComponent<Image>();
			gems[i] = Label("Gems", b.transform, "gems").gameObject;
			videos[i] = Label("Videos", b.transform, "videos").gameObject;
		}
		select.Set("buttons", buttons).Set("buttonImages", images).Set("buttonTexts", texts).Set("gemImages", gems).Set("vidImages", videos)
			.Set("green", Color.green).Set("blue", Color.blue)
			.Set("battleButton", Btn("BattleButton", select.transform, "BATTLE", () => NetworkManagerTorrinex.Instance().JoinRandomGame()).gameObject);
		startMenu.Set("characterSelectButtons", select);
		boot.ads.Set("charSelect", select);
		purchaser = boot.managers.AddComponent<Purchaser>().Set("characterWheel", wheel);

		Panel<HeadPanel, HeadPanelEntry>("Heads", chars, "headModelParent", "headPanel");
		Panel<CharacterPanel, CharacterPanelEntry>("Characters", chars, "bodyModelParent", "characterPanel");

		SwatchManager swatch = Obj("Swatches", chars).AddComponent<SwatchManager>();
		swatch.Set("headColors", new[] { Label("HeadColor", swatch.transform, "head colour").gameObject.AddComponent<Image>() })
			.Set("bodyColors", new[] { Label("BodyColor", swatch.transform, "body colour").gameObject.AddComponent<Image>() })
			.Set("headHighlight", Obj("HeadHighlight", swatch.transform).AddComponent<Image>()).Set("bodyHighlight", Obj("BodyHighlight", swatch.transform).AddComponent<Image>());
		for (int i = 0; i < swatches.Length; i++)
		{
			int k = i;
			Btn("HeadSwatch" + i, swatch.transform, "", () => { Head.SetSelectedHeadSwatch(k); SwatchManager.Instance().SetHeadColor(0, swatches[k]); }).gameObject.AddComponent<Image>().color = swatches[i];
			Btn("BodySwatch" + i, swatch.transform, "", () => SwatchManager.Instance().SetBodyColor(0, swatches[k])).gameObject.AddComponent<Image>().color = swatches[i];
		}

		GameObject stats = Obj("Stats", popups);
		StatsWindow statsWindow = stats.AddComponent<StatsWindow>();
		GameObject statsPanel = Obj("StatsWindow", stats.transform, false), best = Obj("BestScores", statsPanel.transform);
		foreach (string f in "firsts seconds thirds easyWins medWins hardWins proWins totalKills_On totalMatches_On totalKills_Off totalMatches_Off".Split(' '))
			statsWindow.Set(f, Label(f, best.transform, ""));
		statsWindow.Set("window", statsPanel).Set("bestScoresUI", best);
		Btn("CloseStatsButton", statsPanel.transform, "OK", () => statsPanel.SetActive(false));
		Btn("StatsButton", start, "STATS", statsWindow.Open);

		Obj("LeaderboardInit").AddComponent<LeaderboardInit>().leaderboardIds = new LEADERBOARDIDS { LEADERBOARDID = "highscores" };
		Btn("LeaderboardButton", start, "", null).gameObject.AddComponent<SetText>().gameObject.AddComponent<OpenLeaderboard>();
		Btn("PostScoreButton", start, "POST SCORE", null).gameObject.AddComponent<PostScore>();
		Button signIn = Btn("SignInBG", start, "", null);
		signIn.onClick.AddListener(signIn.gameObject.AddComponent<SignInBG>().Dismiss);

		// The share snapshot: the best result posed before its camera; sharing it unlocks the prize.
		ShareSnapshot share = Snapshot<ShareSnapshot, SnapshotShareCamera>("ShareSnapshot", "shareSnapshot");
		var plaques = new GameObject[3];
		for (int i = 0; i < plaques.Length; i++)
			plaques[i] = Obj("Plaque" + (i + 1), share.transform, false);
		share.Set("rankPlaqueImages", plaques).Set("defaultPlaqueImage", Obj("Plaque", share.transform, false)).Set("rankText", Label("Rank", share.transform, ""));
		Transform prize = Label("SharePrize", start, "Share prize: mask").transform;
		sharePrize = prize.gameObject.AddComponent<ClothingPanelEntry>().Set("clothingId", "mask").Set("lockObject", Label("Lock", prize, "Locked").gameObject);
		Button shareButton = Btn("ShareButton", start, "SHARE", () => share.Share(sharePrize));
		shareButton.onClick.AddListener(shareButton.gameObject.AddComponent<ShareButton>().Share);
	}

	static ClothingPanelEntry sharePrize;

	/// <summary>A snapshot rig (its own root, kept across loads): the component, a camera that tells it when it rendered, the body's place and a render texture.</summary>
	static T Snapshot<T, C>(string name, string cameraField) where T : MonoBehaviour where C : MonoBehaviour
	{
		GameObject g = Obj(name);
		T s = g.AddComponent<T>();
		Camera cam = Obj("Camera", g.transform).AddComponent<Camera>();
		cam.gameObject.AddComponent<C>().Set(cameraField, s);
		return s.Set("camera", cam).Set("bodyParent", Obj("Body", g.transform).transform).Set("snapshotRenderTexture", new RenderTexture(512, 512, 24));
	}

	/// <summary>A finger's drag on the wheel's scroll: begin, move the scroll by step over a few frames, end.</summary>
	static IEnumerator Drag(CharacterWheel wheel, ScrollRect scroll, float step)
	{
		wheel.OnBeginDrag();
		float from = scroll.horizontalNormalizedPosition;
		for (int i = 1; i <= 15; i++)
		{
			scroll.horizontalNormalizedPosition = from + step * Mathf.Min(1f, i / 5f);
			yield return null;
		}
		wheel.OnEndDrag();
	}

	/// <summary>A head or character panel (inactive) with its entry prototype; OPEN and CLOSE buttons named after it.</summary>
	static void Panel<P, E>(string name, Transform parent, string modelField, string panelField) where P : MonoBehaviour where E : MonoBehaviour
	{
		GameObject g = Obj(name + "Panel", parent, false);
		P panel = g.AddComponent<P>();
		RectTransform view = g.AddComponent<RectTransform>();
		Transform list = Obj("Entries", g.transform).transform;
		GameObject proto = Obj(name + "Entry", list);
		Label("Lock", proto.transform, "Locked");
		Label("Selected", proto.transform, "Selected");
		proto.AddComponent<Text>();
		proto.AddComponent<EntryTap>().prefix = name + "_";
		proto.AddComponent<E>().Set(modelField, Obj("Model", proto.transform).transform).Set("lockObject", proto.transform.Find("Lock").gameObject)
			.Set("lockText", proto.transform.Find("Lock").GetComponent<Text>()).Set(panelField, panel).Set("selectedImage", proto.transform.Find("Selected").gameObject)
			.Set("scrollRect", view).Set("contents", proto.transform.Find("Model").gameObject).Set("mainImage", proto.AddComponent<Image>());
		GameObject cover = Obj("Loading", g.transform, false);
		panel.Set("entryParent", list).Set("entryProto", proto.GetComponent<E>()).Set("scrollRect", g.AddComponent<ScrollRect>())
			.Set("loadingBar", cover.AddComponent<Image>()).Set("loadingCover", cover)
			.Set("dismissButton", Btn("Close" + name + "Button", g.transform, "CLOSE", () => g.SetActive(false)));
		Btn(name + "Button", parent, name.ToUpper(), () => g.SetActive(true));
	}

	/// <summary>
	/// A panel entry's tap area. The entries are clones of one prototype: once populated, it names its clone after the
	/// head it shows (Heads_ID, Characters_ID) and passes a tap to the entry.
	/// </summary>
	class EntryTap : MonoBehaviour, IPointerClickHandler
	{
		public string prefix;

		void Start()
		{
			Head h = GetComponentInChildren<Head>();
			if (h != null)
				name = prefix + (GetComponent<Text>().text = h.Id());
		}

		public void OnPointerClick(PointerEventData e)
		{
			SendMessage("OnButtonPressed");
		}
	}
}

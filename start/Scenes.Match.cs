/*
 * Builds each match level entirely in code. RegisterLevels ties a scene index to BuildLevel for
 * every Level except AR, and adds an "Empty" scene with nothing in it. BuildLevel lays out the
 * arena, an optional tutorial, the networked managers, the play-area wall, the cameras and the
 * HUD, then hands off to BuildWorld. Every networked object gets its PhotonView id from the shared
 * viewIds counter, so the ids depend only on the order of the Networked calls within one build.
 * TouchPointer turns EasyTouch taps into clicks on the spawn map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The match levels (one scene per Level value, all built alike on a flat 200 x 200 arena) and "Empty", the scene between matches.
public static partial class Scenes
{
	/// <summary>
	/// Side length of the square arena. It sets the walkable bounds, the corner markers at plus or
	/// minus 100 and the ground collider.
	/// </summary>
	public const float ArenaSize = 200f;

	/// <summary>
	/// Scene index is 1 plus the level's integer value, so the level with value 0 is scene 1.
	/// "Empty" takes index 10 and its builder does nothing.
	/// </summary>
	static partial void RegisterLevels()
	{
		foreach (Level level in Enum.GetValues(typeof(Level)))
			if (level != Level.AR)
				SceneManager.Register(1 + (int)level, level.ToString(), BuildLevel);
		SceneManager.Register(10, "Empty", () => { });
	}

	/// <summary>
	/// Counter shared by every Networked call. BuildLevel zeroes it first, so each build numbers
	/// its objects from scratch.
	/// </summary>
	static int viewIds;

	/// <summary>
	/// Creates the object, gives it a PhotonView numbered 900 + viewIds, then adds T. In BuildLevel
	/// the Arena is created first and gets 900, then MatchManager gets 901, PlayAreaWall 902 and
	/// the HUD's UIManager 903. Reordering these calls changes which object gets which id.
	/// </summary>
	static T Networked<T>(string name, Transform parent = null) where T : Component
	{
		GameObject go = Obj(name, parent);
		// Post-increment: the current counter value is used, and the next call gets one more.
		go.AddComponent<PhotonView>().viewID = 900 + viewIds++;
		return go.AddComponent<T>();
	}

	/// <summary>
	/// Places the rect by local position. Width and height default to 100 x 100.
	/// </summary>
	static RectTransform Rect(string name, Transform parent, float x, float y, float w = 100, float h = 100)
	{
		RectTransform r = Obj(name, parent).AddComponent<RectTransform>();
		r.localPosition = new Vector3(x, y, 0);
		r.sizeDelta = new Vector2(w, h);
		return r;
	}

	/// <summary>
	/// Returns three disabled images in the order Better, Worse, Same, named with the prefix first
	/// (e.g. "DamageBetter"). Callers pass the array straight into a slot's stat field, so that
	/// order is what the slot receives.
	/// </summary>
	static Image[] Stats(Component slot, string name)
	{
		var images = new List<Image>();
		foreach (string s in new[] { "Better", "Worse", "Same" })
		{
			Image i = Obj(name + s, slot.transform).AddComponent<Image>();
			i.enabled = false;
			images.Add(i);
		}
		return images.ToArray();
	}

	/// <summary>
	/// One array instance, handed to every weapon and clothing slot, including both rarity fields
	/// of the weapon slots.
	/// </summary>
	static Color[] rarityColors = { Color.white, Color.green, Color.blue };

	static void BuildLevel()
	{
		viewIds = 0;
		float half = ArenaSize / 2;
		// The walkable area has zero height and exactly covers the arena's square.
		NavMesh.SetWalkableArea(new Bounds(Vector3.zero, new Vector3(ArenaSize, 0, ArenaSize)));
		// A PrefabFactory is added only when none exists yet, so rebuilding a level does not
		// create a second one.
		if (PrefabFactory.Instance == null)
			AddPrefabFactory(Obj("PrefabFactory"));

		// The arena: corners, loot areas, the bots' wander loop and the ground.
		Arena arena = Networked<Arena>("Arena");
		Transform t = arena.transform;
		arena.origin = Obj("Origin", t).transform;
		arena.right = Obj("Right", t).transform;
		arena.forward = Obj("Forward", t).transform;
		// The three corners span the arena: origin at (-100, 0, -100), right along +x, forward
		// along +z.
		arena.origin.position = new Vector3(-half, 0, -half);
		arena.right.position = new Vector3(half, 0, -half);
		arena.forward.position = new Vector3(-half, 0, half);
		var loot = new List<LootArea>();
		var nodes = new List<Transform>();
		for (int i = 0; i < 16; i++)
		{
			LootArea a = Obj("LootArea" + i, t).AddComponent<LootArea>();
			// A 4 x 4 grid. i % 4 is the column and i / 4 (integer division) is the row, both
			// 0..3. Subtracting 1.5 centres them to -1.5..1.5, and multiplying by half / 2 = 50
			// gives x and z in {-75, -25, 25, 75}. For example, i = 5 gives (-0.5, 0, -0.5) * 50 =
			// (-25, 0, -25).
			a.transform.position = new Vector3(i % 4 - 1.5f, 0, i / 4 - 1.5f) * half / 2;
			loot.Add(a);
		}
		for (int i = 0; i < 8; i++)
		{
			Transform n = Obj("WanderNode" + i, t).transform;
			n.gameObject.AddComponent<WanderNode>();
			// Eight nodes on a circle of radius half * 0.5 = 50, spaced 45 degrees apart. Node 0
			// sits at (0, 0, 50) and node 2, turned 90 degrees, at (50, 0, 0).
			n.position = Quaternion.Euler(0, 45 * i, 0) * Vector3.forward * half * 0.5f;
			nodes.Add(n);
		}
		AIWanderLoop wander = Obj("WanderLoop", t).AddComponent<AIWanderLoop>();
		wander.nodes = nodes.ToArray();
		arena.lootAreas = loot.ToArray();
		arena.Set("aiWanderLoop", wander).Set("defaultSurface", SurfaceType.Grass).Set("clearColor", Color.cyan);
		BoxCollider ground = Obj("Ground", t).AddComponent<BoxCollider>();
		// The box is one unit thick. Shifting its centre down half a unit puts its top face at y =
		// 0.
		ground.size = new Vector3(ArenaSize, 1, ArenaSize);
		ground.center = Vector3.down * 0.5f;

		// The tutorial room (map AR, loaded as MAP1): its guide, prompting each step in turn.
		Room room = PhotonNetwork.room;
		// The room may be null, and "map" may be absent, so both are checked before the value is
		// unboxed. The unboxing cast only succeeds if the stored value is an int.
		if (room != null && room.customProperties.ContainsKey("map") && (int)room.customProperties["map"] == (int)Level.AR)
		{
			TutorialManager tutorial = Obj("Tutorial").AddComponent<TutorialManager>();
			tutorial.zoneStartPosition = Obj("ZoneStart", tutorial.transform).transform;
			string[] steps = { "Drag on the left to move", "Drag on the right to shoot", "Pick up armour", "Pick up an SMG", "Well done! Stay inside the zone" };
			// One label per step, kept in the same order as the steps array.
			tutorial.Set("prompts", Array.ConvertAll(steps, text => Label("Prompt", tutorial.transform, text).gameObject));
			// Its targets: a hologram beside each loot area, on the players' layer so that the bullets' tracers hit it.
			for (int i = 0; i < loot.Count; i++)
			{
				HologramEnemy holo = Obj("Hologram" + i, tutorial.transform).AddComponent<HologramEnemy>();
				holo.gameObject.layer = 8;
				// One hologram per loot area, so 16 in all, each 5 units along +x from its area.
				holo.transform.position = loot[i].transform.position + Vector3.right * 5;
				CapsuleCollider body = holo.gameObject.AddComponent<CapsuleCollider>();
				// Raises the capsule's centre one unit above the object's origin.
				body.center = Vector3.up;
				holo.Set("spawnEffect", prefabs["Effects/HologramSpawn"]).Set("dieEffect", prefabs["Effects/HologramDie"])
					.Set("spawnSound", new AudioClip { name = "HologramSpawn" }).Set("dieSound", new AudioClip { name = "HologramDie" });
			}
		}
		Networked<MatchManager>("MatchManager");
		PlayAreaWall wall = Networked<PlayAreaWall>("PlayAreaWall");
		var stages = new List<GameObject>();
		var lines = new List<SafeAreaLine>();
		// Eight stage objects and eight safe-area lines, all created inactive under the wall. They
		// are passed on as parallel arrays.
		for (int i = 0; i < 8; i++)
		{
			stages.Add(Obj("Stage" + i, wall.transform, false));
			SafeAreaLine line = Obj("SafeLine" + i, wall.transform, false).AddComponent<SafeAreaLine>();
			line.gameObject.AddComponent<LineRenderer>().sharedMaterial = new Material((Shader)null);
			lines.Add(line);
		}
		wall.Set("stages", stages.ToArray()).Set("safeLines", lines.ToArray()).Set("outerColor", Color.red).Wire();

		Obj("ColliderDictionary").AddComponent<ColliderDictionaryManager>();
		Obj("PickupPool").AddComponent<PickupPool>();
		Obj("EffectsManager").AddComponent<EffectsManager>().Set("prefabs", effectPrefabs);
		Obj("FootstepController").AddComponent<FootstepController>();
		Obj("VisibilityController").AddComponent<VisibilityController>();
		Obj("PlayerIndicators").AddComponent<PlayerIndicators>().Wire();

		// Cameras: the main camera looks down on the player from behind; the HUD's own camera.
		FollowPlayer follow = Obj("MainCameraTarget").AddComponent<FollowPlayer>();
		// The camera is a child of the follow target, so it moves with the target and keeps its
		// offset and tilt.
		GameObject cam = Obj("MainCamera", follow.transform);
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>().fieldOfView = 37f;
		cam.AddComponent<AudioListener>();
		// Sits 22 units above and 13 behind the target, pitched 60 degrees down.
		cam.transform.localPosition = new Vector3(0, 22, -13);
		cam.transform.localRotation = Quaternion.Euler(60, 0, 0);
		GameObject uiCam = Obj("UICamera");
		uiCam.tag = "UICamera";
		uiCam.AddComponent<Camera>().orthographic = true;

		// The main camera's transform goes to the HUD for CameraShake. The HUD is built before the
		// world.
		BuildHud(cam.transform);
		BuildWorld(arena.gameObject);
	}

	static void BuildHud(Transform cam)
	{
		// Created through Networked, so its view id continues the count after the level's earlier
		// networked objects.
		UIManager ui = Networked<UIManager>("HUD");
		Transform hud = ui.transform;
		ui.gameObject.AddComponent<Canvas>();
		ui.gameObject.AddComponent<CameraShake>().Set("cameraTransform", cam).Set("maxLocalTranslation", 0.3f).Set("maxLocalRotation", 2f).Wire();
		ui.gameObject.AddComponent<TouchPointer>();

		// Before the start: the spawn map (a tap picks the spawn), the countdown and the loading texts.
		GameObject start = Obj("StartPanel", hud);
		SpawnSelector map = Obj("SpawnMap", start.transform).AddComponent<SpawnSelector>();
		RectTransform m = map.gameObject.AddComponent<RectTransform>();
		// The map rect is 400 x 400. The origin, right and top markers below sit at plus or minus
		// 200, on its edges, matching the arena's origin, right and forward corners.
		m.localPosition = new Vector3(640, 360, 0);
		m.sizeDelta = new Vector2(400, 400);
		var markers = new List<SpawnMarker>();
		// Four team markers, hidden at first. The player's own marker (MyMarker) stays active.
		for (int i = 0; i < 4; i++)
		{
			SpawnMarker s = Rect("TeamMarker" + i, map.transform, 0, 0, 20, 20).gameObject.AddComponent<SpawnMarker>().Wire();
			s.gameObject.AddComponent<Animator>();
			s.gameObject.SetActive(false);
			markers.Add(s);
		}
		RectTransform me = Rect("MyMarker", map.transform, 0, 0, 20, 20);
		me.gameObject.AddComponent<SpawnMarker>().Wire();
		me.gameObject.AddComponent<Animator>();
		map.Set("markers", markers.ToArray()).Set("origin", Rect("MapOrigin", map.transform, -200, -200)).Set("right", Rect("MapRight", map.transform, 200, -200))
			.Set("top", Rect("MapTop", map.transform, -200, 200)).Set("marker", me).Set("myName", Label("MyName", me, ""));
		GameObject countDown = Obj("CountDown", start.transform, false);
		ui.Set("startPanel", start).Set("countDown", countDown).Set("countDownTimer", Label("Seconds", countDown.transform, ""))
			.Set("startProgressBar", Obj("Progress", start.transform).AddComponent<Image>()).Set("clouds", Rect("Clouds", start.transform, 0, 0))
			.Set("whiteOut", Obj("WhiteOut", start.transform).AddComponent<CanvasGroup>()).Set("mapScale", m)
			.Set("onlineLoadingMessage", Label("OnlineLoading", start.transform, "Waiting for players...").gameObject)
			.Set("offlineLoadingMessage", Label("OfflineLoading", start.transform, "Preparing the battle...").gameObject);

		// In the match: the weapon, clothing and health slots, each with its button and "take" button for a compared pickup.
		GameObject play = Obj("GameplayUI", hud);
		GameObject header = Label("BattleHeader", hud, "BATTLE!").gameObject;
		header.SetActive(false);
		ui.Set("gameplayUI", play).Set("gameplayGroup", play.AddComponent<CanvasGroup>()).Set("battleHeader", header);
		string[] guns = { "Pistol", "Smg", "Shotgun", "Rifle" };
		// Parallel to guns: Pistol pairs with MELEE, Smg with LIGHT, Shotgun with MEDIUM and Rifle
		// with HEAVY.
		int[] gunTypes = { (int)Weapon.Type.MELEE, (int)Weapon.Type.LIGHT, (int)Weapon.Type.MEDIUM, (int)Weapon.Type.HEAVY };
		for (int i = 0; i < guns.Length; i++)
		{
			WeaponSlot slot = Obj(guns[i] + "Slot", play.transform).AddComponent<WeaponSlot>();
			// The type is copied to a local so each button's lambda keeps its own value. The
			// lambda runs after the loop has finished, when the shared loop variable i is 4, so
			// reading gunTypes[i] inside it would index past the end.
			int type = gunTypes[i];
			Btn(guns[i] + "Button", slot.transform, guns[i].ToUpper(), () => ui.GunButtonPressed(type));
			// The comparison pickup is read when the button is clicked, not when it is built.
			Btn("Take" + guns[i] + "Button", slot.transform, "TAKE", () => slot.SelectComparedWeapon(slot.currentComparisonPickup));
			slot.Set("ammoText", Label("Ammo", slot.transform, "")).Set("damageStatImages", Stats(slot, "Damage")).Set("rateOfFireStatImages", Stats(slot, "RateOfFire"))
				.Set("accuracyStatImages", new Image[0]).Set("capacityStatImages", new Image[0]).Set("rarityColors", rarityColors).Set("rarityColors_outline", rarityColors).Wire();
			GameObject highlight = Label("Highlight", slot.transform, "EQUIPPED").gameObject;
			highlight.SetActive(false);
			// Field names come from the lowercased gun name, such as "pistolSlot" and
			// "pistolHighlight".
			ui.Set(guns[i].ToLower() + "Slot", slot).Set(guns[i].ToLower() + "Highlight", highlight);
		}
		string[] clothes = { "head", "face", "body", "leg", "foot", "backpack" };
		foreach (string c in clothes)
		{
			// "head" becomes "HeadSlot", and the next line's button becomes "TakeHeadButton".
			ClothingSlot slot = Obj(char.ToUpper(c[0]) + c.Substring(1) + "Slot", play.transform).AddComponent<ClothingSlot>();
			Btn("Take" + slot.name.Replace("Slot", "") + "Button", slot.transform, "TAKE", () => slot.SelectComparedClothing(slot.currentComparisonPickup));
			// Six stat kinds with three images each, set into fields such as "armorStatImages".
			foreach (string s in new[] { "armor", "speed", "visibility", "capacity", "health", "grenade" })
				slot.Set(s + "StatImages", Stats(slot, s));
			slot.Set("rarityColors", rarityColors).Wire();
			ui.Set(c + "Slot", slot);
		}
		HealthSlot health = Obj("HealthSlot", play.transform).AddComponent<HealthSlot>().Wire();
		Btn("HealthButton", health.transform, "HEAL", health.UseHealth);
		Btn("TakeHealthButton", health.transform, "TAKE", health.TakeComparedHealth);
		ui.Set("healthSlot", health).Set("healthText", Label("HealthPacks", health.transform, "")).Set("grenadeText", Label("Grenades", play.transform, ""))
			.Set("playerCountRemaining", Label("PlayersLeft", play.transform, "")).Set("killReportProto", Label("KillReport", play.transform, ""));
		// The quit prompt starts hidden. QuitMatchButton shows it, and CANCEL hides it again.
		GameObject quit = Obj("QuitPrompt", play.transform, false);
		Label("Text", quit.transform, "").gameObject.AddComponent<QuitGamePrompt>();
		Btn("QuitYesButton", quit.transform, "QUIT", ui.EndGameButtonClicked);
		Btn("QuitNoButton", quit.transform, "CANCEL", () => quit.SetActive(false));
		Btn("QuitMatchButton", play.transform, "QUIT", () => quit.SetActive(true));
		Btn("DinoButton", play.transform, "DINO", ui.OnDinoButtonPressed);
		Btn("MiniMapButton", play.transform, "MAP", ui.ShowHideMiniMap);

		DeathMessageQueue deaths = Obj("KillFeed", play.transform).AddComponent<DeathMessageQueue>();
		deaths.Set("text", Label("Text", deaths.transform, ""));
		MessageQueue messages = Obj("Messages", hud).AddComponent<MessageQueue>();
		messages.Set("text", Label("Text", messages.transform, ""));
		ui.Set("deathMessageQueue", deaths).Set("messageQueue", messages);

		MiniMap mini = Obj("MiniMap", play.transform).AddComponent<MiniMap>();
		mini.Set("origin", Rect("MapOrigin", mini.transform, -100, -100)).Set("right", Rect("MapRight", mini.transform, 100, -100)).Set("top", Rect("MapTop", mini.transform, -100, 100))
			.Set("timeText", Label("ZoneTime", mini.transform, "")).Wire();
		var icons = new List<Image>();
		// Four teammate icons, created hidden.
		for (int i = 0; i < 4; i++)
			icons.Add(Obj("Teammate" + i, mini.transform, false).AddComponent<Image>());
		mini.Set("teammateIcons", icons.ToArray());
		ui.Set("miniMapAnimator", mini.gameObject.AddComponent<Animator>());

		TeammateList mates = Obj("TeammateList", play.transform).AddComponent<TeammateList>();
		var entries = new List<TeammateListEntry>();
		for (int i = 0; i < 4; i++)
			entries.Add(Obj("Mate" + i, mates.transform).AddComponent<TeammateListEntry>().Wire());
		mates.Set("entries", entries.ToArray());
		EdgeMarkerController edges = Obj("EdgeMarkers", hud).AddComponent<EdgeMarkerController>();
		// One edge marker per teammate icon, named after it (e.g. "EdgeTeammate0"). Here i is the
		// Image, not an index.
		edges.Set("markers", icons.ConvertAll(i => Obj("Edge" + i.name, edges.transform, false).AddComponent<Image>()).ToArray());
		Obj("OutOfZoneArrow", hud).AddComponent<Arrow>().Wire();

		// Spectating, the covers and the warnings.
		GameObject spectate = Obj("Spectate", hud, false);
		ui.Set("spectateGroup", spectate.AddComponent<CanvasGroup>()).Set("spectateText", Label("Text", spectate.transform, ""))
			.Set("spectateButtons", new[] { Btn("SpectatePrevButton", spectate.transform, "<", ui.SpectatePrev).gameObject, Btn("SpectateNextButton", spectate.transform, ">", ui.SpectateNext).gameObject })
			.Set("screenCover", Obj("ScreenCover", hud, false).AddComponent<CanvasGroup>())
			.Set("connectionFailureObj", Label("ConnectionLost", hud, "Connection lost").gameObject).Set("badPingObj", Label("BadPing", hud, "Bad connection").gameObject)
			.Set("teammateIconColors", new[] { Color.cyan, Color.yellow, Color.red, Color.green }).Wire();
		// Both labels are direct children of the HUD with these names. They are hidden only after
		// being handed to the UIManager, so the references stay valid.
		foreach (string off in new[] { "ConnectionLost", "BadPing" })
			hud.Find(off).gameObject.SetActive(false);

		// The thumbsticks: left half moves, right half aims.
		InputManager input = Obj("InputManager", hud).AddComponent<InputManager>();
		// Screen.width and Screen.height are read once, at build time, to place the canvas's right
		// and top markers.
		input.Set("canvasOrigin", Obj("Origin", input.transform).transform).Set("canvasRight", Rect("Right", input.transform, Screen.width, 0)).Set("canvasTop", Rect("Top", input.transform, 0, Screen.height)).Wire();
		// The scores list, shown in place of the thumbsticks.
		GameObject scores = Obj("ScoresList", play.transform, false);
		Label("Title", scores.transform, "SCORES");
		// The button is created with no action. Its listener is added once the ScoresButton
		// component exists and has its fields set.
		Button scoresButton = Btn("ScoresButton", play.transform, "SCORES", null);
		scoresButton.onClick.AddListener(scoresButton.gameObject.AddComponent<ScoresButton>().Set("scoresList", scores).Set("inputManager", input.gameObject).OnPressed);
	}

	/// <summary>The event system's part for the match HUD: a tap (touch and release without a drag) clicks the pointer handlers under it (the spawn map).</summary>
	class TouchPointer : MonoBehaviour
	{
		/// <summary>
		/// Where the current touch started. This position, not the release point, is what gets
		/// hit-tested.
		/// </summary>
		Vector2 down;
		bool dragged;

		/// <summary>
		/// Subscribing in OnEnable and unsubscribing in OnDisable means the handlers only run while
		/// this component is enabled.
		/// </summary>
		void OnEnable() { EasyTouch.On_TouchStart += Down; EasyTouch.On_Swipe += Drag; EasyTouch.On_TouchUp += Up; }
		void OnDisable() { EasyTouch.On_TouchStart -= Down; EasyTouch.On_Swipe -= Drag; EasyTouch.On_TouchUp -= Up; }
		/// <summary>
		/// Each new touch clears the drag flag.
		/// </summary>
		void Down(Gesture g) { down = g.position; dragged = false; }
		void Drag(Gesture g) { dragged = true; }

		void Up(Gesture g)
		{
			// Any swipe during the touch means it is not a tap, so nothing is clicked.
			if (dragged)
				return;
			foreach (SpawnSelector s in FindObjectsOfType<SpawnSelector>())
			{
				RectTransform r = s.GetComponent<RectTransform>();
				Vector3 p = r.position;
				// The touch-start point must lie within half the rect's size of its position on
				// both axes. A rect at (640, 360) sized 400 x 400 accepts x from 440 to 840 and y
				// from 160 to 560.
				if (s.isActiveAndEnabled && Mathf.Abs(down.x - p.x) <= r.sizeDelta.x / 2 && Mathf.Abs(down.y - p.y) <= r.sizeDelta.y / 2)
					s.OnPointerClick(new PointerEventData(null) { position = down, pressPosition = down });
			}
		}
	}
}

/*
 * Plays matches in offline or online rooms through scripted touches, clicks and waits, and checks
 * the game from outside: HUD text, pickups, weapons, healing, armour, the tutorial and the
 * failed-spawn path. Join brings every test to a loaded level with a fixed random seed, and its
 * before hook writes prefs such as the starting weapon before the room is joined. Drag, WalkTo and
 * SpawnNear turn world positions into screen commands, while Lying and NearestBot pick targets in
 * a repeatable order. Text reads a HUD label and returns null when it is missing or hidden, so one
 * helper checks both visibility and value.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MatchJobs
{
	static NetworkedPlayer Me { get { return NetworkedPlayer.myPlayer; } }

	/// <summary>Boots with the terms accepted, then joins a match (offline against bots unless online) and waits for the level.</summary>
	static Run Join(bool offline = true, Action before = null)
	{
		Run run = new Run().Start();
		run.Type("wait 1", "answer Accept", "click CloseTutorialButton", "wait 5");
		// The seed is set once the menus have loaded and before the join, so the match draws the
		// same values each run.
		UnityEngine.Random.InitState(7);
		// The hook runs before the room is joined, so anything it writes to PlayerPrefs is already
		// there when the match starts.
		if (before != null)
			before();
		if (offline)
			NetworkManagerTorrinex.Instance().EnterOfflineMode();
		NetworkManagerTorrinex.Instance().JoinRandomGame();
		run.Type("wait 2");
		// Clears errors raised during start-up and joining, so a test's Assert.Null on
		// LastException covers only the match itself.
		EngineLoop.LastException = null;
		return run;
	}

	static string Text(string path)
	{
		GameObject go = GameObject.Find(path);
		// Returns null both for a missing object and for one inactive in the hierarchy; a present
		// label returns its text, even when empty.
		return go != null && go.activeInHierarchy ? go.GetComponent<Text>().text : null;
	}

	/// <summary>A drag on the left (move) or right (aim) half toward a world direction, seen from the camera behind the player.</summary>
	static string Drag(Vector3 direction, bool right = false, float seconds = 0.1f)
	{
		float x = right ? 960 : 320;
		direction.y = 0;
		direction = direction.normalized * 80;
		// Example: Vector3.right with right = false and the default time gives "drag 320 360 400
		// 360 0.1".
		return string.Format(CultureInfo.InvariantCulture, "drag {0} 360 {1} {2} {3}", x, x + direction.x, 360 + direction.z, seconds);
	}

	/// <summary>Drags toward a (moving) point in short steps until within reach; returns what was printed.</summary>
	static string WalkTo(Run run, Func<Vector3> target, float within = 0.8f)
	{
		string printed = "";
		for (int i = 0; i < 30; i++)
		{
			Vector3 d = target() - Me.transform.position;
			// Height is dropped, so only ground distance decides when the walk is close enough.
			d.y = 0;
			if (d.magnitude < within)
				break;
			// The hold is distance over ten minus 0.12, clamped to 0 to 0.5 seconds, so each step
			// stops short instead of overshooting: 3 units gives 0.18, 1 unit gives 0, and 10
			// units hits the 0.5 cap.
			printed += run.Type(Drag(d), "wait " + Mathf.Clamp(d.magnitude / 10 - 0.12f, 0, 0.5f).ToString(CultureInfo.InvariantCulture), "release");
		}
		return printed;
	}

	/// <summary>Taps the spawn map 3 units beside a point and waits for the drop there.</summary>
	static void SpawnNear(Run run, Vector3 point)
	{
		// The 400-pixel map spans x 440 to 840 and y 160 to 560 for the arena's -100 to 100, so 2
		// pixels per unit, and the +3 shifts the drop 3 units along x. A point at the origin gives
		// "touch 646 360".
		float x = 440 + 400 * (point.x + 3 + 100) / 200, y = 160 + 400 * (point.z + 100) / 200;
		run.Type(string.Format(CultureInfo.InvariantCulture, "touch {0} {1}", x, y), "release");
		// Waits at most 15 seconds; a player still not dropped is left to the caller's asserts.
		for (int i = 0; i < 15 && !Me.hasSpawned; i++)
			run.Type("wait 1");
	}

	static T Lying<T>(Func<T, bool> match) where T : WorldPickup
	{
		// Skips hidden pickups and any whose crateId is not -1. Ordering by x makes the choice
		// repeatable, and First throws when nothing matches.
		return UnityEngine.Object.FindObjectsOfType<T>().Where(p => !p.IsHidden() && p.crateId == -1 && match(p)).OrderBy(p => p.transform.position.x).First();
	}

	static AIPlayer NearestBot()
	{
		// Only living bots count; First throws when none remain.
		return UnityEngine.Object.FindObjectsOfType<AIPlayer>().Where(a => a.IsAlive())
			.OrderBy(a => Vector3.Distance(a.transform.position, Me.transform.position)).First();
	}

	static void Bonus(string baseId, Weapon.Type type, int capacity, float period = 0.1f)
	{
		// Every bonus gun deals 0.06 a shot; period is the seconds between shots.
		PlayerPrefs.SetString("StartBonusDescriptor", JsonUtility.ToJson(new Weapon.WeaponDescriptor { baseId = baseId, type = type, _actualDamage = 0.06f, _actualPeriod = period, capacity = capacity }));
	}

	[Fact]
	public void Quick_play_creates_a_room_loads_the_level_and_fills_it_with_bots()
	{
		using (Run run = Join(false))
		{
			// Join(false) leaves offline mode off, so this is a real room whose custom properties
			// carry the map number and the settings.
			Assert.Equal((int)Level.BigIsland, (int)PhotonNetwork.room.customProperties["map"]);
			Assert.True(PhotonNetwork.room.customProperties.ContainsKey("settings"));
			Assert.Equal(Difficulty.EASY, GameController.difficulty);
			Assert.Equal("BigIsland", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			Assert.NotNull(Arena.Current());
			Assert.NotNull(Me);
			run.Type("wait 20");
			Assert.Equal(19, UnityEngine.Object.FindObjectsOfType<AIPlayer>().Length);
			Assert.True(Me.hasSpawned);
			Assert.Null(EngineLoop.LastException);
		}
	}

	[Fact]
	public void Countdown_runs_and_a_tap_on_the_map_picks_the_spawn_point()
	{
		using (Run run = Join())
		{
			Assert.Null(Text("HUD/StartPanel/CountDown/Seconds"));
			// Seconds is hidden before the tap; 2 seconds after it the countdown must show 5 to 9.
			run.Type("touch 540 260", "release", "wait 2");
			Assert.InRange(int.Parse(Text("HUD/StartPanel/CountDown/Seconds")), 5, 9);
			Assert.False(Me.hasSpawned);
			string shown = run.Type("wait 9", "show");
			Assert.True(Me.hasSpawned);
			Assert.Contains("HUD/BattleHeader", shown);
			Assert.DoesNotContain("StartPanel", shown);
			// The tap at (540, 260) maps back to x = (540 - 440) / 2 - 100 = -50 and z = (260 -
			// 160) / 2 - 100 = -50.
			Assert.Equal(new Vector3(-50, 0, -50), Me.transform.position);
		}
	}

	[Fact]
	public void A_drag_on_the_left_half_moves_the_player_that_way()
	{
		using (Run run = Join())
		{
			run.Type("wait 11");
			Vector3 start = Me.transform.position;
			run.Type(Drag(Vector3.right), "wait 1", "release");
			Vector3 moved = Me.transform.position - start;
			// A one second drag to the right must cover 8 to 13 units in x, with under half a unit
			// of drift in z and none in height.
			Assert.InRange(moved.x, 8f, 13f);
			Assert.InRange(Mathf.Abs(moved.z), 0f, 0.5f);
			Assert.Equal(0f, Me.transform.position.y);
		}
	}

	[Fact]
	public void A_drag_on_the_right_half_fires_the_gun_at_a_bot_until_it_is_empty_then_switches()
	{
		// The 0.03 second period lets the 3.5 second hold below empty the gun.
		using (Run run = Join(before: () => Bonus("smgCOMMON", Weapon.Type.LIGHT, 60, 0.03f)))
		{
			run.Type("wait 8");
			AIPlayer bot = UnityEngine.Object.FindObjectsOfType<AIPlayer>().First();
			// With SpawnNear's own x offset, the player lands 3 units forward of the bot's drop
			// point and 3 units to the side.
			SpawnNear(run, bot.nextSpawnPosition + Vector3.forward * 3);
			run.Type("wait 0.5");
			// The SMG starts showing 30 rounds, although the descriptor's capacity is 60.
			Assert.Equal("30", Text("HUD/GameplayUI/SmgSlot/Ammo"));
			Assert.NotNull(Text("HUD/GameplayUI/SmgSlot/Highlight"));
			for (int i = 0; i < 6 && bot.health == 1f; i++)
				run.Type(Drag(bot.transform.position - Me.transform.position, true), "wait 0.3", "release", "wait 0.1");
			Assert.True(bot.health < 1f);
			float hits = (1 - bot.health) / (0.06f * 1.5f); // the gun's damage, times 1.5 for a human's hit on a bot below HARD
			// The loss must be a whole number of 0.09 hits: a health of 0.73 gives 0.27 / 0.09 =
			// 3.
			Assert.Equal(Mathf.Round(hits), hits, 3);
			int left = int.Parse(Text("HUD/GameplayUI/SmgSlot/Ammo"));
			Assert.InRange(left, 1, 29);
			run.Type("touch 960 360", "release", "wait 0.3");
			// One tap on the right half fires exactly one shot.
			Assert.Equal((left - 1).ToString(), Text("HUD/GameplayUI/SmgSlot/Ammo"));
			// Holding aim for 3.5 seconds empties the gun, after which the pistol slot takes the
			// highlight.
			run.Type(Drag(Vector3.forward, true), "wait 3.5", "release", "wait 0.2");
			Assert.Equal("0", Text("HUD/GameplayUI/SmgSlot/Ammo"));
			Assert.NotNull(Text("HUD/GameplayUI/PistolSlot/Highlight"));
			Assert.Null(Text("HUD/GameplayUI/SmgSlot/Highlight"));
		}
	}

	[Fact]
	public void A_looted_smg_fires_a_laser_bolt_that_flies_to_a_bot_and_hurts_it()
	{
		using (Run run = Join(before: () => Bonus("smgCOMMON", Weapon.Type.LIGHT, 60)))
		{
			WeaponPickup gun = Lying<WeaponPickup>(p => p.gunDescriptor.type == Weapon.Type.LIGHT);
			SpawnNear(run, gun.transform.position);
			WalkTo(run, () => gun.transform.position);
			run.Type("click TakeSmgButton", "wait 1");
			// Slot 1 of GunDescriptors holds the SMG, and its worldCounterpartId ties it to the
			// pickup just taken.
			Assert.Equal(gun.photonView.viewID, Me.GunDescriptors()[1].worldCounterpartId);
			AIPlayer bot = NearestBot();
			Vector3 at = Me.transform.position + Me.GetBody().bodyPivot.forward * 8;
			bot.navAgent.Warp(at);
			bot.transform.position = at;
			// Disabling the agent after the warp keeps the bot standing where it was put, 8 units
			// ahead of the body pivot.
			bot.navAgent.enabled = false;
			float health = bot.health;
			run.Type("touch 960 360", "release", "wait 0.3");
			Projectile bolt = UnityEngine.Object.FindObjectsOfType<Projectile>().Single();
			// 0.3 seconds after the tap the bolt is still in flight, 2 to 6 units from the bot,
			// and has not hurt it yet; the next 0.3 seconds let it arrive.
			Assert.InRange(Vector3.Distance(bolt.transform.position, at), 2f, 6f);
			Assert.Equal(health, bot.health);
			run.Type("wait 0.3");
			Assert.True(bot.health < health);
		}
	}

	[Fact]
	public void A_weapon_slot_button_equips_that_weapon()
	{
		using (Run run = Join(before: () => Bonus("smgCOMMON", Weapon.Type.LIGHT, 60)))
		{
			run.Type("wait 11");
			Assert.NotNull(Text("HUD/GameplayUI/SmgSlot/Highlight"));
			run.Type("click PistolButton", "wait 0.5");
			Assert.NotNull(Text("HUD/GameplayUI/PistolSlot/Highlight"));
			Assert.Null(Text("HUD/GameplayUI/SmgSlot/Highlight"));
			Assert.Equal("1911", Me.GetComponentInChildren<Weapon>().descriptor.baseId);
			run.Type("click SmgButton", "wait 0.5");
			Assert.NotNull(Text("HUD/GameplayUI/SmgSlot/Highlight"));
			Assert.Equal("smgCOMMON", Me.GetComponentInChildren<Weapon>().descriptor.baseId);
		}
	}

	[Fact]
	public void Walking_onto_a_gun_shows_the_comparison_and_taking_it_drops_the_old_one()
	{
		using (Run run = Join(before: () => Bonus("smgCOMMON", Weapon.Type.LIGHT, 60)))
		{
			WeaponPickup gun = Lying<WeaponPickup>(p => p.gunDescriptor.type == Weapon.Type.LIGHT);
			SpawnNear(run, gun.transform.position);
			run.Type("wait 1");
			Weapon.WeaponDescriptor old = Me.GunDescriptors()[1];
			Assert.Equal("smgCOMMON", old.baseId);
			WeaponSlot slot = GameObject.Find("HUD/GameplayUI/SmgSlot").GetComponent<WeaponSlot>();
			// No comparison shows until the player reaches the pickup.
			Assert.Null(slot.currentComparisonPickup);
			WalkTo(run, () => gun.transform.position);
			Assert.Same(gun, slot.currentComparisonPickup);
			Image[] damage = { GameObject.Find("SmgSlot/DamageBetter").GetComponent<Image>(), GameObject.Find("SmgSlot/DamageWorse").GetComponent<Image>() };
			// Each arrow lights only when damage is strictly better or worse, so equal damage
			// lights neither.
			Assert.Equal(gun.gunDescriptor.damageStat > old.damageStat, damage[0].enabled);
			Assert.Equal(gun.gunDescriptor.damageStat < old.damageStat, damage[1].enabled);
			run.Type("click TakeSmgButton", "wait 1");
			Assert.True(gun.IsHidden());
			Assert.Equal(gun.photonView.viewID, Me.GunDescriptors()[1].worldCounterpartId);
			// The dropped gun is the old weapon's world counterpart, found again by its view id
			// and lying again beside the player.
			WeaponPickup dropped = (WeaponPickup)PhotonView.Find(old.worldCounterpartId).GetComponent<WeaponPickup>();
			Assert.False(dropped.IsHidden());
			Assert.InRange(Vector3.Distance(dropped.transform.position, Me.transform.position), 0f, 2f);
		}
	}

	static float Run1s(Run run)
	{
		// Runs backward for one second and returns the straight-line distance, a measure of
		// current speed.
		Vector3 start = Me.transform.position;
		run.Type(Drag(Vector3.back), "wait 1", "release");
		return Vector3.Distance(start, Me.transform.position);
	}

	[Fact]
	public void Walking_onto_shoes_compares_them_and_taking_them_rigs_them_and_speeds_up()
	{
		using (Run run = Join())
		{
			ClothingPickup shoes = Lying<ClothingPickup>(p => p.descriptor.type == Clothing.Type.SHOES);
			// Landing 10 units forward of the shoes, and 3 along x, leaves room to measure a run
			// before reaching them.
			SpawnNear(run, shoes.transform.position + Vector3.forward * 10);
			float before = Run1s(run);
			// The foot slot logs its comparison as BETTER when the player reaches the shoes.
			Assert.Contains("Setting stats for FootSlot BETTER", WalkTo(run, () => shoes.transform.position));
			run.Type("click TakeFootButton", "wait 1");
			Assert.Equal(shoes.descriptor.speedStat, Me.ClothingDescriptors()[4].speedStat);
			Assert.Contains(Me.GetComponentsInChildren<Clothing>(), c => c.type == Clothing.Type.SHOES);
			// Each speedStat point must add more than 9 percent: with speedStat 2, the second run
			// must beat the first by more than 18 percent.
			Assert.True(Run1s(run) > before * (1 + 0.09f * shoes.descriptor.speedStat));
		}
	}

	[Fact]
	public void Walking_onto_ammo_fills_the_matching_gun_with_an_indicator_and_is_denied_when_full()
	{
		using (Run run = Join(before: () => Bonus("smgCOMMON", Weapon.Type.LIGHT, 60)))
		{
			AmmoPickup ammo = Lying<AmmoPickup>(p => p.ammoType == Weapon.Type.LIGHT);
			// The visible ammo pickup nearest the first one, of any type, is used to check that a
			// full gun leaves it lying.
			AmmoPickup other = UnityEngine.Object.FindObjectsOfType<AmmoPickup>().Where(p => p != ammo && !p.IsHidden())
				.OrderBy(p => Vector3.Distance(p.transform.position, ammo.transform.position)).First();
			SpawnNear(run, ammo.transform.position);
			run.Type("wait 1");
			Assert.Equal("30", Text("HUD/GameplayUI/SmgSlot/Ammo"));
			string shown = WalkTo(run, () => ammo.transform.position) + run.Type("wait 0.5", "show");
			Assert.True(ammo.IsHidden());
			Assert.Equal("60", Text("HUD/GameplayUI/SmgSlot/Ammo"));
			// The pickup raises the count from 30 to 60 and shows a "+30" indicator on the SMG
			// slot.
			Assert.Contains("/smg/Amount \"+30\"", shown);
			WalkTo(run, () => other.transform.position);
			run.Type("wait 0.5");
			// At 60 the gun is full, so walking over the next pickup leaves it visible and the
			// count unchanged.
			Assert.False(other.IsHidden());
			Assert.Equal("60", Text("HUD/GameplayUI/SmgSlot/Ammo"));
		}
	}

	[Fact]
	public void A_health_pack_taken_shows_on_its_slot_and_heals_over_time()
	{
		using (Run run = Join())
		{
			HealthPickup pack = Lying<HealthPickup>(p => true);
			SpawnNear(run, pack.transform.position);
			WalkTo(run, () => pack.transform.position);
			run.Type("click TakeHealthButton", "wait 0.5");
			Assert.True(pack.IsHidden());
			// One of the two pack slots is now filled.
			Assert.Equal("1/2", Text("HUD/GameplayUI/HealthSlot/HealthPacks"));
			AIPlayer bot = NearestBot();
			// Sends a 0.5 hit through the HitCheck RPC with the nearest bot's view id, to halve
			// the player's health.
			Me.photonView.RPC("HitCheck", PhotonTargets.All, 0.5f, Me.transform.position, Vector3.forward, bot.photonView.viewID, bot.photonView.viewID, Weapon.Effect.NORMAL);
			run.Type("wait 0.5");
			float hurt = Me.health;
			Assert.InRange(hurt, 0.49f, 0.51f);
			run.Type("click HealthButton", "wait 0.2");
			Assert.Equal("0/2", Text("HUD/GameplayUI/HealthSlot/HealthPacks"));
			float early = Me.health;
			run.Type("wait 3");
			// Health must climb over time rather than jump: just after the click it is above the
			// hurt value but below its value three seconds later.
			Assert.True(early < Me.health && hurt < early);
			// healthTarget is where the healing is headed, set near full while health is still
			// climbing.
			Assert.InRange(Me.healthTarget, 0.95f, 1f);
		}
	}

	[Fact]
	public void The_tutorial_starts_on_its_map_advances_with_moving_and_shooting_has_holograms_to_shoot_and_quits_to_the_menus()
	{
		using (Run run = new Run().Start())
		{
			run.Type("wait 1", "answer Accept", "click CloseTutorialButton", "wait 5");
			Bonus("smgCOMMON", Weapon.Type.LIGHT, 60);
			run.Type("click TutorialButton", "wait 3");
			Assert.Equal("MAP1", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			Assert.True(MatchManager.isInTutorial);
			// The tutorial's play area wall has a radius of 80.
			Assert.Equal(80f, PlayAreaWall.Instance().lastRadius);
			Assert.True(Me.hasSpawned);
			Assert.Contains("Tutorial/Prompt \"Drag on the left to move\"", run.Type("show"));
			run.Type(Drag(Vector3.right), "wait 2", "release");
			Assert.Contains("Tutorial/Prompt \"Drag on the right to shoot\"", run.Type("show"));
			HologramEnemy target = UnityEngine.Object.FindObjectsOfType<HologramEnemy>().OrderBy(h => Vector3.Distance(h.transform.position, Me.transform.position)).First();
			WalkTo(run, () => target.transform.position, 8f);
			run.Type(Drag(target.transform.position - Me.transform.position, true), "wait 0.2", "release");
			// The second aim is taken from the weapon's attackOrigin rather than the player's
			// position and held 0.5 seconds to finish the hologram.
			Transform muzzle = Me.GetComponentInChildren<FireEffect>().attackOrigin;
			run.Type(Drag(target.transform.position - muzzle.position, true), "wait 0.5");
			Assert.False(target.gameObject.activeSelf);
			Assert.NotNull(GameObject.Find("HologramDie(Clone)"));
			run.Type("wait 2", "release");
			Assert.Contains("Tutorial/Prompt \"Pick up armour\"", run.Type("show"));
			string shown = run.Type("click QuitMatchButton", "click QuitYesButton", "wait 1", "show");
			Assert.Equal("Empty", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			Assert.Contains("STARTMenu/Title", shown);
			Assert.False(MatchManager.isInTutorial);
			Assert.Null(EngineLoop.LastException);
		}
	}

	[Fact]
	public void A_player_who_never_spawns_is_sent_back_with_the_failed_to_spawn_prompt()
	{
		using (Run run = Join())
		{
			// With the MatchManager disabled the countdown never starts, so the local player is
			// never dropped.
			MatchManager.Instance().enabled = false; // a master that never starts the match
			string printed = run.Type("wait 25");
			Assert.False(Me != null && Me.hasSpawned);
			Assert.Contains("analytics: didNotSpawn", printed);
			Assert.Equal("Empty", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			// The prompt must equal the localized gr_171 string filled with the FailedToSpawn
			// code.
			Assert.Contains("JoinFailText \"" + Localizer.String("gr_171", false, new[] { ((int)JoinFail.FailedToSpawn).ToString() }), run.Type("show"));
		}
	}

	[Fact]
	public void Body_armour_taken_reduces_the_damage_of_a_hit()
	{
		using (Run run = Join())
		{
			ClothingPickup vest = Lying<ClothingPickup>(p => p.descriptor.type == Clothing.Type.BODY_ARMOR);
			SpawnNear(run, vest.transform.position);
			WalkTo(run, () => vest.transform.position);
			run.Type("click TakeBodyButton", "wait 0.5");
			float armor = Me.ClothingDescriptors()[2].armorStat;
			Assert.True(armor > 0);
			AIPlayer bot = NearestBot();
			Me.photonView.RPC("HitCheck", PhotonTargets.All, 0.2f, Me.transform.position, Vector3.forward, bot.photonView.viewID, bot.photonView.viewID, Weapon.Effect.NORMAL);
			// Armour a cuts a hit by a / (a + 5): with armour 5 the 0.2 hit is halved to 0.1,
			// leaving health 0.9. The assert comes with no wait, so the RPC's hit must land within
			// the call.
			Assert.Equal(1 - 0.2f * (1 - armor / (armor + 5)), Me.health, 4);
		}
	}
}

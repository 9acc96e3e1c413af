/*
 * Drives the game through scripted input in a Run and checks several feature jobs: printed
 * analytics events, standalone tester scenes, mission and trophy progress that must survive a
 * restart, and the AR match flow including tracking loss. Drag and WalkTo build touch commands
 * from world directions relative to the local player. Boot types the shared start-up steps and
 * returns their printed output, so a test can append later output and search all of it. Each test
 * owns a fresh Run in a using block, and static engine state such as Session.Status is set back
 * before the block ends.
 */
using System.Globalization;
using System.Linq;
using GoogleARCore;
using UnityEngine;
using Xunit;

public class ExtraJobs
{
	static NetworkedPlayer Me { get { return NetworkedPlayer.myPlayer; } }

	/// <summary>
	/// Builds a 0.1 second drag from the centre of the left half (x 320, to move) or the right half
	/// (x 960, to aim), 80 pixels toward d flattened onto the ground, with screen y growing with
	/// world z. For d = Vector3.right it gives "drag 320 360 400 360 0.1"; a zero d normalizes to
	/// zero, so the drag has no length.
	/// </summary>
	static string Drag(Vector3 d, bool aim = false)
	{
		float x = aim ? 960 : 320;
		d = new Vector3(d.x, 0, d.z).normalized * 80;
		return string.Format(CultureInfo.InvariantCulture, "drag {0} 360 {1} {2} 0.1", x, x + d.x, 360 + d.z);
	}

	static void WalkTo(Run run, Component target, float within)
	{
		// Both positions are read again on every pass, so a moving target is followed; after 30
		// steps the loop gives up without failing and leaves it to the caller's asserts.
		for (int i = 0; i < 30 && Vector3.Distance(target.transform.position, Me.transform.position) > within; i++)
			run.Type(Drag(target.transform.position - Me.transform.position), "wait 0.3", "release");
	}

	static string Boot(Run run)
	{
		return run.Type("wait 1", "answer Accept", "click CloseTutorialButton", "wait 5");
	}

	[Fact]
	public void Job48_analytics_events_are_printed_with_their_data()
	{
		using (Run run = new Run().Start())
		{
			// Opening the store, starting a gem pack purchase and closing the store each add an
			// event to the same printed text as start-up.
			string printed = Boot(run) + run.Type("click StoreButton", "click BuyGemsPackButton", "click CloseStoreButton");
			Assert.Contains("analytics: OpenedApplication {gameVersion=0.1}", printed);
			Assert.Contains("analytics: AgreedToTOS {gameVersion=0.1}", printed);
			Assert.Contains("analytics: AttemptedIAPPurchase {IAP_ID=torrinex_dinosroyale_gemspack, gameVersion=0.1}", printed);
			Assert.Contains("analytics: WatchedRewardedAd {gameVersion=0.1}", run.Type("click PlayButton", "click BonusGunButton", "wait 1", "click BackButton"));
			Assert.Contains("analytics: StartedMatch {gameVersion=0.1}", run.Type("click BotsButton", "wait 14"));
			// matchNum counts finished matches, so this first match must print 1; the match is
			// quit at once and the printed coins are 0.
			Assert.Contains("analytics: FinishedMatch {matchNum=1, coins=0, gameVersion=0.1}", run.Type("click QuitMatchButton", "click QuitYesButton", "wait 2"));
		}
	}

	[Fact]
	public void Job49_test_scenes_run_their_testers_by_name()
	{
		// Given a scene name, Start runs that scene directly, so none of the terms or tutorial
		// steps are typed.
		using (Run run = new Run().Start("ClothingTester"))
		{
			run.Type("wait 1.1");
			Body[] bodies = Object.FindObjectsOfType<Body>();
			Assert.Equal(5, bodies.Length);
			// Each of the five bodies must wear some clothing and keep its head's
			// ShootingTransform active.
			Assert.All(bodies, b => Assert.NotEmpty(b.GetComponentsInChildren<Clothing>()));
			Assert.All(bodies, b => Assert.True(b.GetComponentInChildren<Head>().ShootingTransform().gameObject.activeSelf));
		}
		using (Run run = new Run().Start("ClothingTester2"))
		{
			run.Type("wait 0.1");
			Assert.Equal(5, Object.FindObjectsOfType<Body>().Count(b => b.GetComponentInChildren<Clothing>().type == Clothing.Type.HAT));
			run.Type("key RightArrow 0.5");
			Assert.Equal(new Vector3(2, 0, -6), Camera.main.transform.position);
		}
		using (Run run = new Run().Start("VisiblityTest"))
		{
			run.Type("key Space 0.1");
			// One Space press records one flash in the global shader count, and seven seconds
			// later the count is back to 0.
			Assert.Equal(1, Shader.GetGlobalInt("_FlashesLength"));
			run.Type("wait 7");
			Assert.Equal(0, Shader.GetGlobalInt("_FlashesLength"));
		}
		using (Run run = new Run().Start("Runner"))
		{
			run.Type("wait 2");
			Assert.InRange(Object.FindObjectOfType<Runner>().GetComponent<Rigidbody>().velocity.magnitude, 2f, 5f);
		}
	}

	[Fact]
	public void Job47_hits_items_heals_and_results_progress_missions_and_trophies_across_starts()
	{
		using (Run run = new Run().Start())
		{
			Boot(run);
			// Seeding after boot and before the match makes what the match draws from
			// UnityEngine.Random repeat between runs.
			Random.InitState(7);
			// Starting with this SMG is what counts toward EQUIP_SMG; it deals 0.06 a shot at a
			// 0.1 second period.
			PlayerPrefs.SetString("StartBonusDescriptor", JsonUtility.ToJson(new Weapon.WeaponDescriptor { baseId = "smgCOMMON", type = Weapon.Type.LIGHT, _actualDamage = 0.06f, _actualPeriod = 0.1f, capacity = 60 }));
			run.Type("click BotsButton", "wait 2");
			// Spawns on a health pack: the spawn map is 400 x 400 around the screen's centre for the 200 x 200 arena.
			HealthPickup pack = Object.FindObjectsOfType<HealthPickup>().First();
			Vector3 p = pack.transform.position;
			// The map is 2 pixels per arena unit around (640, 360): a pack at x 10, z -20 gives
			// "touch 660 340". The 11 second wait lets the countdown end and the drop land before
			// the pack is taken.
			run.Type(string.Format(CultureInfo.InvariantCulture, "touch {0} {1}", 640 + 2 * p.x, 360 + 2 * p.z), "release", "wait 11", "click TakeHealthButton", "wait 0.5");
			Assert.Equal(1, MissionsManager.Progress(MissionGoal.EQUIP_SMG));
			Assert.Equal(1, MissionsManager.Progress(MissionGoal.EQUIP_HEALTH));
			AIPlayer bot = Object.FindObjectsOfType<AIPlayer>().OrderBy(a => Vector3.Distance(a.transform.position, Me.transform.position)).First();
			// Ends as soon as the bot has lost any health, or after 12 approach-and-aim rounds.
			for (int i = 0; i < 12 && bot.health == 1; i++)
			{
				WalkTo(run, bot, 5);
				run.Type(Drag(bot.transform.position - Me.transform.position, true), "wait 0.3", "release");
			}
			Assert.Equal(1, MissionsManager.Progress(MissionGoal.SMG_KILLS));
			// A bot's shot, as its tracer sends it.
			Me.photonView.RPC("HitCheck", PhotonTargets.All, 0.3f, Me.transform.position, Vector3.forward, 0, bot.photonView.viewID, Weapon.Effect.NORMAL);
			run.Type("click HealthButton", "wait 0.5", "click QuitMatchButton", "click QuitYesButton", "wait 2");
			Assert.Equal(1, MissionsManager.Progress(MissionGoal.HEALS));
			int xp = MissionsManager.Progress(MissionGoal.XP);
			Assert.InRange(xp, 5, 99);
			Assert.True(MissionsManager.Progress(MissionGoal.GEAR_SCORE) > 0);
			// Rebooting on the same data folder shows that mission progress and trophy XP were
			// saved, not only held in memory.
			Host.Boot(run.Data, null, null);
			Assert.Equal(1, MissionsManager.Progress(MissionGoal.SMG_KILLS));
			Assert.Equal(xp, PlayerPrefs.GetInt("trophyXP"));
			// With XP between 5 and 99, the current trophy target stays at 100.
			Assert.Equal(100, TrophiesManager.Instance().GetCurrentTargetXP());
		}
	}

	[Fact]
	public void Job46_ar_maps_the_arena_onto_the_tracked_plane_plays_and_quits_on_a_session_error()
	{
		using (Run run = new Run().Start())
		{
			Boot(run);
			run.Type("click ArButton", "wait 2");
			Assert.True(ArMatchManager.inArMode);
			// The arena's 200 by 200 units map onto one unit of the tracked plane: corner (-100,
			// -100) goes to the origin, and the other corners one unit forward and one unit right.
			Assert.Equal(Vector3.zero, ArPlaySurface.matrix.MultiplyPoint3x4(new Vector3(-100, 0, -100)));
			Assert.Equal(Vector3.forward, ArPlaySurface.matrix.MultiplyPoint3x4(new Vector3(-100, 0, 100)));
			Assert.Equal(Vector3.right, ArPlaySurface.matrix.MultiplyPoint3x4(new Vector3(100, 0, -100)));
			run.Type("wait 11");
			// After the countdown the player has been dropped but is held in place until Ready is
			// clicked.
			Assert.True(Me.hasSpawned && Me.MovementLocked());
			run.Type("click ReadyButton", "wait 0.1");
			Vector3 start = Me.transform.position;
			run.Type(Drag(Vector3.right), "wait 1", "release");
			// Movement in arena units matches play outside AR: one second of dragging covers 8 to
			// 13 units.
			Assert.InRange((Me.transform.position - start).x, 8f, 13f);
			// Results are captured inside the try and asserted after it, so the finally block has
			// reset the static Session.Status before any assert can fail.
			string lost, printed;
			bool stillAr;
			try
			{
				// Lost tracking only logs the status and keeps the AR match going.
				Session.Status = SessionStatus.LostTracking;
				lost = run.Type("wait 0.5");
				stillAr = ArMatchManager.inArMode;
				Session.Status = SessionStatus.FatalError;
				printed = run.Type("wait 1", "show");
			}
			finally { Session.Status = SessionStatus.Tracking; }
			Assert.True(stillAr);
			Assert.Contains("Session status is LostTracking", lost);
			Assert.Contains("toast: ARCore encountered a problem connecting.", printed);
			Assert.Contains("STARTMenu/Title", printed);
			Assert.False(GameController.arMode || ArMatchManager.inArMode);
			Assert.Equal("Empty", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		}
	}

	[Fact]
	public void Job46_leaving_an_ar_match_for_the_menus_ends_ar()
	{
		using (Run run = new Run().Start())
		{
			Boot(run);
			run.Type("click ArButton", "wait 2", "click QuitMatchButton", "click QuitYesButton", "wait 1");
			// Leaving the match turns off the ARCoreSession object, and the next bots match starts
			// without the AR Ready step.
			Assert.False(ArSupportWrapper.Instance().transform.Find("ARCoreSession").gameObject.activeSelf);
			Assert.DoesNotContain("ReadyButton", run.Type("click BotsButton", "wait 2", "show"));
			Assert.False(ArMatchManager.inArMode);
		}
	}
}

/*
 * Checks features that come over the network: served settings, news and alerts, the update prompt,
 * timed events, lobby connection with its retries, rooms, and friends. Each test boots a Run,
 * types the shared Ready steps and reads what was printed or shown. Some reboot on the same data
 * folder to check that state was saved. Static hooks such as UnbiasedTime.StandInNow,
 * PhotonNetwork.StandInFailConnect and the served settings objects are set for one step and, where
 * a later step needs it, set back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class OnlineJobs
{
	/// <summary>
	/// The start-up steps every test types first: accept the terms, close the tutorial, and let the
	/// menus settle.
	/// </summary>
	static readonly string[] Ready = { "wait 1", "answer Accept", "click CloseTutorialButton", "wait 5" };

	static List<EventManager.EventInfo> FetchEvent(Run run, DateTime utc)
	{
		// Sets UnbiasedTime.StandInNow to utc and leaves it set. The callback collects every
		// EventInfo the fetch reports, and the wait lets later answers arrive, so the list can
		// hold more than one.
		UnbiasedTime.StandInNow = utc;
		var got = new List<EventManager.EventInfo>();
		EventManager.Instance.FetchCurrentEventInfo(got.Add);
		run.Type("wait 1");
		return got;
	}

	[Fact]
	public void Served_settings_take_effect_and_without_the_file_the_defaults_stay()
	{
		using (Run run = new Run().Start())
		{
			Assert.Contains("web: POST /DinosRoyale/settings.json", run.Type(Ready));
			// healAmount 0.5 and the eight zone radii come from the served file.
			Assert.Equal(0.5f, ServerSideSettings.CurrentSettings().healAmount);
			Assert.Equal(8, ServerSideSettings.CurrentSettings().zoneRadii.Length);
			// The server serves an empty folder, so the settings request finds no file.
			var server = new WebStandIn.Server(Directory.CreateDirectory(Path.Combine(run.Data, "empty")).FullName);
			try
			{
				Host.Boot(run.Data, server.Start(), null);
				string printed = run.Type("wait 5");
				Assert.Contains("web: POST /DinosRoyale/settings.json", printed);
				// With the file missing, the request is still printed but no ServerSideSettings
				// line follows.
				Assert.DoesNotContain("ServerSideSettings", printed);
			}
			finally { server.Stop(); }
			// Without a served file the default healAmount of 0.4 applies.
			Assert.Equal(0.4f, ServerSideSettings.CurrentSettings().healAmount);
		}
	}

	[Fact]
	public void News_is_marked_read_the_dismissed_alert_stays_away_and_the_update_prompt_opens_the_store()
	{
		using (Run run = new Run().Start())
		{
			run.Type(Ready);
			string shown = run.Type("show");
			Assert.Contains("NewsBadge/Count \"1\"", shown);
			// The update window shows first, and the maintenance alert stays hidden until it is
			// handled.
			Assert.Contains("UpdateWindow/Title \"Update available\"", shown);
			Assert.DoesNotContain("AlertWindow", shown);
			Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=com.example.dinosbattleroyale", run.Type("click UpdateButton", "wait 1"));
			Assert.Contains("AlertWindow/Title \"Maintenance\"", run.Type("show"));
			shown = run.Type("click DismissAlertButton", "click NewsButton", "wait 1", "show");
			Assert.Contains("NewsPanel/NewsBody \"\nNew season", shown);
			Assert.DoesNotContain("NewsBadge", shown);
			Assert.DoesNotContain("AlertWindow", shown);
			// After the reboot, Later closes the update prompt; the dismissed alert and the read
			// news stay that way because both were saved.
			Host.Boot(run.Data, null, null);
			shown = run.Type("wait 5", "click LaterButton", "wait 1", "show");
			Assert.DoesNotContain("AlertWindow", shown);
			Assert.DoesNotContain("NewsBadge", shown);
		}
	}

	[Fact]
	public void The_generated_event_reaches_its_caller_then_the_served_one_for_that_id()
	{
		// Set before Start so the event made at boot uses it too; the finally block clears it so
		// later tests run on the real clock.
		UnbiasedTime.StandInNow = new DateTime(2026, 12, 14, 6, 0, 0, DateTimeKind.Utc);
		try
		{
			using (Run run = new Run().Start())
			{
				run.Type(Ready);
				Assert.Contains("EventText \"SOLO ON BigIsland: ", run.Type("show"));
				Assert.True(EventManager.Instance.currentEventInfo.IsCustomEvent());
				Assert.Same(EventManager.Instance.currentEventInfo.GetImage(), GameObject.Find("EventImage").GetComponent<Renderer>().material.mainTexture);
				List<EventManager.EventInfo> got = FetchEvent(run, UnbiasedTime.StandInNow.Value);
				// The fetch answers twice: first the generated event (not custom), then the served
				// custom event with the same id, 100 coins and an image.
				Assert.Equal(2, got.Count);
				Assert.False(got[0].IsCustomEvent());
				Assert.Equal(12280, got[0].eventId);
				Assert.Equal(Level.BigIsland, got[0].map);
				// With the next test, where the same id has 1 second left at 10:59:59, this puts
				// the end of the window at 11:00.
				Assert.Equal(TimeSpan.FromHours(5), got[0].timeRemaining);
				Assert.True(got[1].IsCustomEvent());
				Assert.Equal(12280, got[1].eventId);
				Assert.Equal(100, got[1].maxCoins);
				Assert.NotNull(got[1].GetImage());
				// A Saturday's event (no served file): the generated one stands, with the weekend coins.
				got = FetchEvent(run, new DateTime(2026, 12, 19, 12, 0, 0, DateTimeKind.Utc));
				Assert.Single(got);
				Assert.Equal(12301, got[0].eventId);
				Assert.Equal(75, got[0].maxCoins);
				// A lone generated event becomes the current one.
				Assert.Same(got[0], EventManager.Instance.currentEventInfo);
				// The shuffle that orders the events' pools leaves each order alike: each of three items comes first a third of the time.
				UnityEngine.Random.InitState(1);
				var firsts = new int[3];
				for (int i = 0; i < 900; i++)
				{
					var pool = new List<int> { 0, 1, 2 };
					Util.Shuffle(pool);
					firsts[pool[0]]++;
				}
				Assert.All(firsts, n => Assert.InRange(n, 250, 350));
			}
		}
		finally { UnbiasedTime.StandInNow = null; }
	}

	[Fact]
	public void The_event_id_holds_to_the_last_second_of_its_six_hours()
	{
		using (Run run = new Run().Start())
		{
			EventManager.EventInfo last = FetchEvent(run, new DateTime(2026, 12, 14, 10, 59, 59, DateTimeKind.Utc))[0];
			Assert.Equal(12280, last.eventId);
			Assert.Equal(TimeSpan.FromSeconds(1), last.timeRemaining);
		}
	}

	[Fact]
	public void Connects_to_master_and_lobby_shows_the_counts_and_after_three_failures_the_connectivity_prompt()
	{
		using (Run run = new Run().Start())
		{
			run.Type(Ready);
			Assert.True(PhotonNetwork.insideLobby);
			Assert.True(NetworkManagerTorrinex.Instance().CanChat());
			Assert.Contains("PlayersOnline \"1 Players Online (0 In Battle)\"", run.Type("click FriendsButton", "show"));
			Host.Boot(run.Data, null, null);
			// Set after the reboot, so every connection attempt fails.
			PhotonNetwork.StandInFailConnect = true;
			string printed = run.Type("wait 3");
			// Exactly three attempts are made within the 3 seconds before the connectivity prompt
			// appears.
			Assert.Contains("Connection attempt 3", printed);
			Assert.DoesNotContain("Connection attempt 4", printed);
			Assert.NotNull(GameObject.Find("ConnectivityPrompt"));
			// Cleared before Retry, or the retry would fail as well.
			PhotonNetwork.StandInFailConnect = false;
			run.Type("click RetryButton", "wait 1");
			Assert.Null(GameObject.Find("ConnectivityPrompt"));
			Assert.True(PhotonNetwork.insideLobby);
		}
	}

	[Fact]
	public void Quick_play_creates_a_room_with_the_event_and_settings_offline_plays_bots_and_a_missing_room_fails()
	{
		using (Run run = new Run().Start())
		{
			run.Type(Ready);
			// Keys 4 and 2 enter a room name for which no room exists.
			run.Type("click FriendsButton", "click Key4", "click Key2", "click JoinRoomButton", "wait 1");
			Assert.Contains("JoinFailText \"That game is no longer open\"", run.Type("show"));
			// The cloud refuses a room whose name is taken: its short error code reaches the prompt.
			PhotonNetwork.StandInAddRoom("taken", null);
			PhotonNetwork.CreateRoom("taken", null, null);
			Assert.Contains("JoinFailText \"Could not join the game (32766)\"", run.Type("click JoinFailOkButton", "wait 0.5", "show"));
			// With a first game already played, the battle button joins an online room.
			PlayerPrefs.SetInt("hasPlayedFirstGame", 1);
			run.Type("click JoinFailOkButton", "click BattleButton", "wait 0.5");
			Assert.True(PhotonNetwork.inRoom);
			ExitGames.Client.Photon.Hashtable props = PhotonNetwork.room.CustomProperties;
			EventManager.EventInfo evt = EventManager.Instance.currentEventInfo;
			Assert.Equal((int)evt.map, props["map"]);
			Assert.Equal(evt.gameType, props["gameType"]);
			Assert.Contains("\"healAmount\":0.5", (string)props["settings"]);
			// CurrentSettings must be a different object from ServerSideSettings.settings yet
			// serialize to the same JSON.
			Assert.NotSame(ServerSideSettings.settings, ServerSideSettings.CurrentSettings());
			Assert.Equal(ServerSideSettings.settings.ToJson(), ServerSideSettings.CurrentSettings().ToJson());
			Assert.Equal(evt.map.ToString(), SceneManager.GetActiveScene().name);
			Assert.NotNull(Arena.Current());
			Assert.True(NetworkedPlayer.myPlayer.photonView.isMine);

			// The first game ever (here offline, against bots) is created at Easy.
			PlayerPrefs.DeleteKey("hasPlayedFirstGame");
			Host.Boot(run.Data, null, null);
			run.Type("wait 5");
			// HARD is set before the click, so the assert below shows the first game overriding it
			// with EASY.
			GameController.difficulty = Difficulty.HARD;
			ServerSideSettings.settings.offlineMatchmakingLength = 3.5f;
			run.Type("click BotsButton", "wait 1");
			Assert.True(PhotonNetwork.offlineMode && PhotonNetwork.inRoom);
			Assert.Equal(Difficulty.EASY, GameController.difficulty);
			Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<AIPlayer>());
		}
	}

	[Fact]
	public void A_friend_is_added_with_its_status_invited_by_share_sheet_and_removed()
	{
		using (Run run = new Run().Start())
		{
			run.Type(Ready);
			run.Type("click FriendsButton");
			int changes = 0;
			NetworkManagerTorrinex.friendStatusesDelegate list = NetworkManagerTorrinex.onFriendStatusesChanged;
			// The wrapper counts each status change and still calls the original delegate, so the
			// friends list keeps updating.
			NetworkManagerTorrinex.onFriendStatusesChanged = s => { changes++; list(s); };
			run.Type("click Key7", "click Key7", "click Key7", "click AddFriendButton");
			Assert.Contains("\"777\"", PlayerPrefs.GetString("friendsList"));
			int added = changes;
			// After 6 seconds the new friend's row shows an unknown name and OFFLINE, and at least
			// one more status change has arrived.
			Assert.Contains("Friend777 \"unknown (777) OFFLINE\"", run.Type("wait 6", "show"));
			Assert.True(changes > added);
			string link = "https://games.example/dinosroyale.html?friendId=" + PlayerPrefs.GetString("friendId") + "&displayName=" + PlayerPrefs.GetString("playerName");
			// The display name must end in letters followed by digits.
			Assert.Matches("displayName=[A-Za-z]+[0-9]+$", link);
			Assert.Contains("share: Join me in a match! " + link, run.Type("click InviteButton"));
			// Removing the friend clears it from friendsList, deletes its saved status and removes
			// its row.
			run.Type("answer SHARED", "click Remove777");
			Assert.DoesNotContain("777", PlayerPrefs.GetString("friendsList"));
			Assert.False(PlayerPrefs.HasKey("friendStatus:777"));
			Assert.Null(GameObject.Find("Friend777"));
		}
	}

	[Fact]
	public void Only_a_higher_served_version_brings_the_update_prompt()
	{
		using (Run run = new Run().Start())
		{
			ServerSideSettings.social.updatePrompt = new ServerSideSettings.Social.UpdatePrompt { title = new Localizer.Entry(), body = new Localizer.Entry() };
			foreach (string v in new[] { "0.1", "0.09", "d0.1" })
			{
				ServerSideSettings.social.updatePrompt.version = v;
				// An equal version, a lower one and "d0.1" bring no prompt; v is passed as the
				// message so a failure names the version.
				Assert.False(ServerSideSettings.Instance().DoUpdatePrompts(), v);
			}
			ServerSideSettings.social.updatePrompt.version = "r0.11";
			// "r0.11" is higher than the game's version, so the prompt appears.
			Assert.True(ServerSideSettings.Instance().DoUpdatePrompts());
			// With crossPlay off the version carries the split-play suffix, which the comparison leaves out.
			ServerSideSettings.settings.crossPlay = false;
			NetworkManagerTorrinex.Instance().SplitPlay(true);
			Assert.True(ServerSideSettings.Instance().DoUpdatePrompts());
		}
	}
}

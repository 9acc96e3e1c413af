using ExitGames.Client.Photon.Chat;
using UnityEngine;
using Xunit;

// Job 9's parties: Rex (friend 777) is a second chat user, standing in for a friend's game.
public class PartyJobs
{
	/// <summary>
	/// Waits a frame, accepts the first dialog, closes the tutorial, waits five frames, then opens
	/// the friends screen.
	/// </summary>
	static readonly string[] Ready = { "wait 1", "answer Accept", "click CloseTutorialButton", "wait 5", "click FriendsButton" };
	/// <summary>
	/// The friend id 777, keyed digit by digit; JoinRexsParty types it once before adding Rex and
	/// again before joining.
	/// </summary>
	static readonly string[] Type777 = { "click Key7", "click Key7", "click Key7" };

	// Rex's online status, as his game publishes it: his party (or none) and his room (or none), never joinable by prompt.
	static void Status(ChatClient rex, LobbyManager.GameLobbyInfo lobby, string room)
	{
		rex.SetOnlineStatus(ChatUserStatus.Online, JsonUtility.ToJson(new NetworkManagerTorrinex.FriendStatus(true, "777", "Rex", NetworkManagerTorrinex.Instance().GameVersion(), lobby, false, room)));
	}

	// The player adds Rex, who hosts a party with that much room left, and asks to join it.
	static string JoinRexsParty(Run run, ChatClient rex, int capacity)
	{
		Status(rex, new LobbyManager.GameLobbyInfo { id = "777", capacity = capacity }, "");
		run.Type(Type777);
		// Only this output is returned, so callers see PartyText as it stood once Rex was added,
		// before the join click.
		string shown = run.Type("click AddFriendButton", "wait 6", "show");
		run.Type(Type777);
		run.Type("click JoinPartyButton", "wait 1");
		return shown;
	}

	// Rex joins the player's party over its channel, publishing his lobby state as his game does.
	static void RexJoins(ChatClient rex, string host)
	{
		rex.Subscribe(new[] { host });
		// The host comes first, then Rex; a later lobby message with no players is how a leave is
		// shown below.
		rex.PublishMessage(host, JsonUtility.ToJson(new LobbyManager.GameLobby { id = host, players = { host, "777" } }));
	}

	[Fact]
	public void A_hosted_party_is_joined_by_a_friend_and_the_hosts_battle_keeps_a_place_for_him()
	{
		using (Run run = new Run().Start())
		{
			run.Type(Ready);
			string me = PlayerPrefs.GetString("friendId");
			ChatClient rex = ChatClient.StandInUser("777");
			run.Type("click HostPartyButton", "wait 1");
			RexJoins(rex, me);
			Assert.Contains("PartyText \"PARTY " + me + ": " + me + ", 777\"", run.Type("wait 1", "show"));
			run.Type("click PartyBattleButton", "wait 1");
			// The host's battle room reserves a place for Rex alone.
			Assert.Equal(new[] { "777" }, PhotonNetwork.room.ExpectedUsers);
		}
	}

	[Fact]
	public void A_member_follows_the_host_into_a_room_closed_to_prompts_and_no_prompt_shows()
	{
		using (Run run = new Run().Start())
		{
			run.Type(Ready);
			ChatClient rex = ChatClient.StandInUser("777");
			// Capacity 19 leaves room, so the party is offered; capacity 0 in the full-party test
			// shows an empty PartyText instead.
			Assert.Contains("PartyText \"JOIN Rex (777)\"", JoinRexsParty(run, rex, 19));
			run.Type("click BackButton");
			PhotonNetwork.StandInAddRoom("rex", new RoomOptions { customRoomProperties = new ExitGames.Client.Photon.Hashtable { { "map", (int)Level.MAP1 } } });
			// No party now, only a room, which is how Rex's game says he has gone into a match.
			Status(rex, null, "rex");
			run.Type("wait 1");
			Assert.Equal("rex", PhotonNetwork.room.Name);
			Assert.Null(GameObject.Find("Prompt"));
		}
	}

	[Fact]
	public void A_full_party_is_not_listed_and_cannot_be_joined()
	{
		using (Run run = new Run().Start())
		{
			run.Type(Ready);
			Assert.Contains("PartyText \"\"", JoinRexsParty(run, ChatClient.StandInUser("777"), 0));
			Assert.Contains("PartyText \"\"", run.Type("show"));
			// Even after the join click, the player is not counted in Rex's lobby.
			Assert.False(NetworkManagerTorrinex.Instance().IsInGameLobby("777"));
		}
	}

	[Fact]
	public void A_member_who_leaves_no_longer_follows_the_host_and_a_host_drops_a_member_who_left()
	{
		using (Run run = new Run().Start())
		{
			run.Type(Ready);
			ChatClient rex = ChatClient.StandInUser("777");
			JoinRexsParty(run, rex, 19);
			Assert.Contains("PartyText \"JOIN Rex (777)\"", run.Type("click LeavePartyButton", "wait 1", "show"));
			PhotonNetwork.StandInAddRoom("rex", new RoomOptions { customRoomProperties = new ExitGames.Client.Photon.Hashtable { { "map", (int)Level.MAP1 } } });
			Status(rex, null, "rex");
			run.Type("wait 1");
			Assert.False(PhotonNetwork.inRoom);

			string me = PlayerPrefs.GetString("friendId");
			run.Type("click HostPartyButton", "wait 1");
			RexJoins(rex, me);
			run.Type("wait 1");
			// A lobby without players is Rex leaving, so the host's party shrinks to the player
			// alone.
			rex.PublishMessage(me, JsonUtility.ToJson(new LobbyManager.GameLobby { id = me }));
			Assert.Contains("PartyText \"PARTY " + me + ": " + me + "\"", run.Type("wait 1", "show"));
		}
	}
}

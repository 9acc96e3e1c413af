using UnityEngine;
using UnityEngine.UI;

// The boot scene's online part: events, players online, the buttons that start a match, friends, news and the overlay's buttons.
public static partial class Scenes
{
	static partial void BuildOnline(Boot boot)
	{
		NetworkManagerTorrinex net = boot.managers.GetComponent<NetworkManagerTorrinex>();
		ServerSideSettings settings = boot.managers.GetComponent<ServerSideSettings>();
		boot.managers.AddComponent<EventManager>().Set("defaultEventImage", new Texture2D(2, 2));
		LobbyManager party = boot.managers.AddComponent<LobbyManager>();
		Transform popups = boot.popups.transform, start = boot.menus.Find(m => m.menuType == MenuType.START).transform;
		Transform friends = boot.menus.Find(m => m.menuType == MenuType.FRIENDS).transform;

		// Start menu: the version / players-online line, the event card and the news.
		Text version = Label("VersionText", start, "");
		version.gameObject.AddComponent<VersionAndPlayers>().Set("text", version);
		MeshRenderer eventImage = Obj("EventImage", start).AddComponent<MeshRenderer>();
		eventImage.sharedMaterial = new Material((Shader)null);
		start.GetComponent<MenuStart>().Set("eventText", Label("EventText", start, "")).Set("eventImage", eventImage);
		GameObject news = Obj("NewsPanel", popups, false);
		popups.Find("NewsBody").SetParent(news.transform, false);
		Btn("CloseNewsButton", news.transform, "CLOSE", () => news.SetActive(false));
		Btn("NewsButton", start, "NEWS", () => { news.SetActive(true); settings.MarkNewsRead(); });
		GameObject alert = popups.Find("AlertWindow").gameObject;
		alert.transform.Find("DismissAlertButton").GetComponent<Button>().onClick.AddListener(() => alert.SetActive(false));

		// Beside the battle button (it quick-plays): the matchmaking panel (the game type; a choice closes it), bots, the tutorial.
		GameObject matchmaking = Obj("MatchmakingPanel", boot.canvas, false);
		Btn("MatchmakingButton", start, "MODE", boot.managers.GetComponent<MenusManager>().Set("matchmakingPanelObj", matchmaking).OpenMatchmakingMenu);
		foreach (GameType g in new[] { GameType.SOLO, GameType.DUO, GameType.SQUAD })
		{
			GameType t = g;
			string n = t.ToString();
			Button b = Btn(n[0] + n.Substring(1).ToLower() + "sButton", matchmaking.transform, n, () => { start.GetComponent<MenuStart>().SelectGameType((int)t); matchmaking.SetActive(false); });
			if (t == GameType.SOLO)
				b.gameObject.AddComponent<SolosButton>();
		}
		Btn("BotsButton", start, "PLAY VS BOTS", () => { net.EnterOfflineMode(); net.JoinRandomGame(); });
		Btn("TutorialButton", start, "TUTORIAL", () => net.DoTutorial());

		// The connection overlay's buttons.
		Transform oc = popups.Find("ConnectionOverlay/Canvas");
		ConnectionOverlay overlay = oc.parent.GetComponent<ConnectionOverlay>();
		Btn("RetryButton", oc.Find("ConnectivityPrompt"), "RETRY", () => { overlay.OnConnectivityPromptClosed(); net.Connect(); });
		Btn("JoinFailOkButton", oc.Find("JoinFailPrompt"), "OK", overlay.OnJoinFailPromptClosed);
		Btn("CancelConnectingButton", oc.Find("ConnectingPrompt"), "CANCEL", overlay.OnConnectingPromptClosed);

		// Friends menu: players online, a keypad for a friend id or a room name, the invite, and the list with each friend's state.
		Text count = Label("PlayersOnline", friends, "");
		count.gameObject.AddComponent<PlayerCount>().Set("text", count);
		Text entry = Label("Entry", friends, "");
		for (int d = 0; d < 10; d++)
		{
			string k = d.ToString();
			Btn("Key" + k, friends, k, () => entry.text += k);
		}
		Btn("ClearKey", friends, "CLEAR", () => entry.text = "");
		MenuFriends menu = friends.GetComponent<MenuFriends>();
		Btn("AddFriendButton", friends, "ADD FRIEND", menu.AddFriend);
		Btn("JoinRoomButton", friends, "JOIN ROOM", menu.JoinRoom);
		Btn("InviteButton", friends, "INVITE", net.InviteFriend);
		// The party: friends' parties (or this one's members), host, join the typed id, leave, invite-only, the host's battle.
		party.Set("partyText", Label("PartyText", friends, ""));
		Btn("HostPartyButton", friends, "HOST PARTY", party.HostGameLobby);
		Btn("JoinPartyButton", friends, "JOIN PARTY", menu.JoinParty);
		Btn("LeavePartyButton", friends, "LEAVE PARTY", party.LeaveGameLobby);
		Btn("InviteOnlyButton", friends, "INVITE ONLY", party.ToggleInviteOnly);
		Btn("PartyBattleButton", friends, "PARTY BATTLE", party.CreateGame);
		Text proto = Obj("FriendEntry", friends, false).AddComponent<Text>();
		Btn("Remove", proto.transform, "REMOVE", null);
		menu.Set("entry", entry).Set("list", Obj("FriendsList", friends).transform).Set("friendProto", proto);
		JoinGamePromptController join = Obj("JoinGamePrompt", popups).AddComponent<JoinGamePromptController>();
		GameObject prompt = Obj("Prompt", join.transform, false);
		join.Set("prompt", prompt).Set("promptText", Label("Text", prompt.transform, ""));
		Btn("JoinFriendButton", prompt.transform, "JOIN", join.JoinPressed);
		Btn("IgnoreFriendButton", prompt.transform, "LATER", () => join.SwitchDisplayMode(JoinGamePromptController.DisplayMode.OFF));
	}
}

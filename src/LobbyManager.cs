using System;
using System.Collections.Generic;
using ExitGames.Client.Photon.Chat;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's party (game lobby) before a match: its members, whether it is invite-only, and the
/// lobby status that friends see. The chat's callbacks reach it through NetworkManagerTorrinex: each member
/// publishes its lobby state on the lobby's channel (the host's id), and members follow the host into its room.
/// </summary>
public class LobbyManager : MonoBehaviour, IChatClientListener {
	public class GameLobby {
		public string id;
		public List<string> players = new List<string>();
	}

	[Serializable]
	public class GameLobbyInfo {
		public string id;
		public int capacity;
		public string playerName;
	}

	// The other party members, for whom a room keeps places.
	public static string[] expectedUsers;
	static LobbyManager instance;
	public GameLobby lobby;
	public bool inviteOnly;
	[SerializeField] private Text partyText;

	public static LobbyManager Instance() {
		return instance;
	}

	void Awake() {
		instance = this;
	}

	void Start() {
		NetworkManagerTorrinex.Instance().lobbyManager = this;
	}

	public void HostGameLobby() {
		JoinLobby(PlayerPrefs.GetString("friendId"));
	}

	/// <summary>Joins a friend's lobby while it is listed with room left.</summary>
	public void JoinGameLobby(string id) {
		if(NetworkManagerTorrinex.Instance().FriendLobbyInfos().Exists(i => i.id == id)) {
			JoinLobby(id);
		}
	}

	void JoinLobby(string id) {
		LeaveGameLobby();
		lobby = new GameLobby { id = id };
		lobby.players.Add(id);
		if(!lobby.players.Contains(PlayerPrefs.GetString("friendId"))) {
			lobby.players.Add(PlayerPrefs.GetString("friendId"));
		}
		NetworkManagerTorrinex.Instance().JoinGameLobby(id);
		ForceLobbyStateChanged();
	}

	/// <summary>Tells the others (an empty state) and leaves the lobby's channel.</summary>
	public void LeaveGameLobby() {
		if(lobby == null) {
			return;
		}
		NetworkManagerTorrinex.Instance().PublishMessage(lobby.id, JsonUtility.ToJson(new GameLobby { id = lobby.id }));
		NetworkManagerTorrinex.Instance().LeaveAllGameLobbies();
		lobby = null;
		ForceLobbyStateChanged();
	}

	public void ToggleInviteOnly() {
		inviteOnly = !inviteOnly;
		ForceLobbyStateChanged();
	}

	/// <summary>The host's battle: a room that keeps places for the party.</summary>
	public void CreateGame() {
		if(lobby != null && lobby.id == PlayerPrefs.GetString("friendId")) {
			NetworkManagerTorrinex.Instance().CreateGame(false, lobby);
		}
	}

	public bool InviteOnly() {
		return inviteOnly;
	}

	/// <summary>Publishes the lobby (or none) to friends and updates the expected users.</summary>
	public void ForceLobbyStateChanged() {
		string me = PlayerPrefs.GetString("friendId");
		expectedUsers = lobby == null ? null : lobby.players.FindAll(p => p != me).ToArray();
		NetworkManagerTorrinex.Instance().UpdateStatus(lobby == null ? null : new GameLobbyInfo {
			id = lobby.id,
			capacity = ServerSideSettings.CurrentSettings().MaxGameLobbyCapacity() - lobby.players.Count,
			playerName = PlayerPrefs.GetString("playerName")
		});
		ShowLobbies();
	}

	void ShowLobbies() {
		if(partyText != null) {
			partyText.text = lobby != null
				? String.Format("PARTY {0}: {1}{2}", lobby.id, String.Join(", ", lobby.players.ToArray()), inviteOnly ? " (INVITE ONLY)" : "")
				: String.Join(" ", NetworkManagerTorrinex.Instance().FriendLobbyInfos().ConvertAll(i => String.Format("JOIN {0} ({1})", i.playerName, i.id)).ToArray());
		}
	}

	/// <summary>A member's state names the players it knows; a sender that leaves itself out has left.</summary>
	public void OnGetMessages(string channelName, string[] senders, object[] messages) {
		if(lobby == null || channelName != lobby.id) {
			return;
		}
		bool changed = false;
		for(int i = 0; i < senders.Length; i++) {
			GameLobby state = JsonUtility.FromJson<GameLobby>((string)messages[i]);
			if(!state.players.Contains(senders[i])) {
				changed |= lobby.players.Remove(senders[i]);
			}
			foreach(string p in state.players) {
				if(!lobby.players.Contains(p)) {
					lobby.players.Add(p);
					changed = true;
				}
			}
		}
		if(changed) {
			NetworkManagerTorrinex.Instance().PublishMessage(lobby.id, JsonUtility.ToJson(lobby));
			ForceLobbyStateChanged();
		}
	}

	public void OnSubscribed(string[] channels, bool[] results) {
		if(lobby != null && Array.IndexOf(channels, lobby.id) >= 0) {
			NetworkManagerTorrinex.Instance().PublishMessage(lobby.id, JsonUtility.ToJson(lobby));
		}
	}

	/// <summary>The host's status names its room once it is in one: the members follow it there.</summary>
	public void OnStatusUpdate(string user, int status, bool gotMessage, object message) {
		ShowLobbies();
		if(lobby == null || user != lobby.id || !gotMessage || PhotonNetwork.inRoom) {
			return;
		}
		NetworkManagerTorrinex.FriendStatus host = JsonUtility.FromJson<NetworkManagerTorrinex.FriendStatus>((string)message);
		if(!String.IsNullOrEmpty(host.roomName)) {
			NetworkManagerTorrinex.Instance().JoinGame(host.roomName, false, true, lobby);
		}
	}

	public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message) { }
	public void OnDisconnected() { }
	public void OnConnected() { }
	public void OnChatStateChange(ChatState state) { }
	public void OnPrivateMessage(string sender, object message, string channelName) { }
	public void OnUnsubscribed(string[] channels) { }
}

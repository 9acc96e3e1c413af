using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's party (game lobby) before a match: its members, whether it is invite-only, and the
/// lobby status that friends see.
/// </summary>
public class LobbyManager : MonoBehaviour {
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

	public static LobbyManager Instance() {
		return instance;
	}

	void Awake() {
		instance = this;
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
	}
}

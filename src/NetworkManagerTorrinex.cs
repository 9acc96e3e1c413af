/*
 * Keeps one Photon game connection and one Photon Chat connection for the app, and uses chat
 * presence and private messages to run a friends list. Friend ids and each friend's last known
 * status are stored in PlayerPrefs as JSON and loaded in Awake. Update polls the chat client,
 * pushes pending friend subscriptions and queued status notices, and reconnects links that have
 * dropped. The matchmaking entry points (tutorial, create, random join, join by name) first settle
 * offline or stealth mode, then wait for a connection by storing a retry in onConnect, which
 * OnJoinedLobby runs. Room creation stores its custom properties so that OnJoinedRoom can read
 * them, pause Photon's message queue and load the map.
 */
using ExitGames.Client.Photon.Chat;
using Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VoxelBusters.NativePlugins;

public class NetworkManagerTorrinex : PunBehaviour, IChatClientListener
{
	/// <summary>
	/// Status payload that players exchange as their chat presence message and as private messages;
	/// JsonUtility serializes its public fields, and a copy is cached per friend in PlayerPrefs
	/// under "friendStatus:&lt;id&gt;".
	/// </summary>
	[Serializable]
	public class FriendStatus 
	{
		public bool isOnline;
		public string friendId;
		public string displayName;
		public string gameVersion; 
		public bool joinable;
		public string roomName;
		public int playersLeft;
		public LobbyManager.GameLobbyInfo gameLobbyInfo;

		/// <summary>
		/// playersLeft is always taken from MatchManager on the machine that builds the status, so
		/// a status we send carries our own match count.
		/// </summary>
		public FriendStatus(bool isOnline, string friendId, string displayName, string gameVersion, LobbyManager.GameLobbyInfo gameLobbyInfo = null, bool joinable = false, string roomName = "") { 
			this.isOnline = isOnline; 
			this.friendId = friendId; 
			this.displayName = displayName; 
			this.gameVersion = gameVersion;
			this.joinable = joinable;
			this.roomName = roomName;
			this.gameLobbyInfo = gameLobbyInfo;
			playersLeft = MatchManager.PlayersLeft();
		}

		/// <summary>
		/// An online friend can be invited only when they have neither a lobby id nor a room name;
		/// for example, online with roomName "abc" gives false.
		/// </summary>
		public bool CanBeInvited() {
			if(!isOnline || InGameLobby() || Ingame()) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Needs all three: the friend is online, gameLobbyInfo is not null and its id is
		/// non-empty.
		/// </summary>
		public bool InGameLobby() {
			if(!isOnline || gameLobbyInfo == null || String.IsNullOrEmpty(gameLobbyInfo.id)) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// An offline friend never counts as in game, even when a cached roomName is still set.
		/// </summary>
		public bool Ingame() {
			if(isOnline && !String.IsNullOrEmpty(roomName)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// An empty gameVersion counts as a match, which covers placeholder statuses built with
		/// string.Empty; otherwise the strings must be exactly equal, so "0.1" and "0.1_AND" do not
		/// match.
		/// </summary>
		public bool VersionMatch() {
			if(String.IsNullOrEmpty(gameVersion)) {
				return true;
			}
			return String.Equals(gameVersion, NetworkManagerTorrinex.Instance().GameVersion());
		}
	}
	
	/// <summary>
	/// Persisted as one JSON string under "friendsList"; friendIdsToNotify holds friends who still
	/// need our status sent to them, and Update drains it.
	/// </summary>
	[Serializable]
	public class FriendsList
	{
		public string [] friendIds;
		public string [] friendIdsToNotify;

		/// <summary>
		/// Both arrays start empty, so Contains and the loops in Update work on a new list without
		/// null checks.
		/// </summary>
		public FriendsList() {
			friendIds = new string[0];
			friendIdsToNotify = new string[0];
		}

		public bool Contains(string id) {
			for(int i=0; i<friendIds.Length; i++) {
				if(String.Equals(friendIds[i], id)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns false on a duplicate, and AddFriend uses that result to decide whether to send a
		/// first status; each add copies the whole array.
		/// </summary>
		public bool Add(string id) {
			for(int i=0; i<friendIds.Length; i++) {
				if(String.Equals(friendIds[i], id)) {
					return false;
				}
			}
			List<string> temp = new List<string>(friendIds);
			temp.Add(id);
			friendIds = temp.ToArray();
			return true;
		}

		/// <summary>
		/// List.Remove drops only the first match, which is enough because Add keeps ids unique; an
		/// id that is not present leaves the array as it was.
		/// </summary>
		public void Remove(string id) {
			List<string> temp = new List<string>(friendIds);
			temp.Remove(id);
			friendIds = temp.ToArray();
		}

		public bool ContainsNotify(string id) {
			for(int i=0; i<friendIdsToNotify.Length; i++) {
				if(String.Equals(friendIdsToNotify[i], id)) {
					return true;
				}
			}
			return false;
		}

		public bool AddNotify(string id) {
			for(int i=0; i<friendIdsToNotify.Length; i++) {
				if(String.Equals(friendIdsToNotify[i], id)) {
					return false;
				}
			}
			List<string> temp = new List<string>(friendIdsToNotify);
			temp.Add(id);
			friendIdsToNotify = temp.ToArray();
			return true;
		}

		public void RemoveNotify(string id) {
			List<string> temp = new List<string>(friendIdsToNotify);
			temp.Remove(id);
			friendIdsToNotify = temp.ToArray();
		}

		/// <summary>
		/// Drops every queued id that appears in notifies, so several sent notices are cleared with
		/// one array rebuild.
		/// </summary>
		public void RemoveNotifies(List<string> notifies) {
			List<string> temp = new List<string>(friendIdsToNotify);
			temp.RemoveAll(s => notifies.Contains(s));
			friendIdsToNotify = temp.ToArray();
		}

		public bool HaveFriendsToNotify() {
			return friendIdsToNotify.Length > 0;
		}
	}

	/// <summary>
	/// Room properties from the last room this class created; OnJoinedRoom reads them in offline
	/// mode, because no server room holds them there.
	/// </summary>
	ExitGames.Client.Photon.Hashtable offlineCustomProperties = null;
	bool wasOnlinePriorToTutorial = false;
	/// <summary>
	/// Counts Connect calls since the last success; it is reset in OnConnectedToPhoton and at the
	/// start of each matchmaking path, and the failure callbacks compare it with
	/// maxConnectionAttempts.
	/// </summary>
	int connectionAttempts = 0;
	const int maxConnectionAttempts = 3;

	/// <summary>
	/// Single pending action that OnJoinedLobby runs once; setting it again replaces any earlier
	/// action.
	/// </summary>
	Action onConnect = null;

	[SerializeField]
	private string gameVersion = "0.1";
	/// <summary>
	/// Static flag set by EnterOfflineMode; while it is true, PhotonNetwork.offlineMode is on, yet
	/// IsInOfflineMode reports false and the failure callbacks do not retry.
	/// </summary>
	private static bool stealthMode = false;

	/// <summary>
	/// Assigned in Awake; Instance() returns null before that.
	/// </summary>
	private static NetworkManagerTorrinex networkManager = null;

	public static NetworkManagerTorrinex Instance() {
		return networkManager;
	}

	// CHAT
	public static friendStatusesDelegate onFriendStatusesChanged = null;
	public delegate void friendStatusesDelegate(Dictionary<string, FriendStatus> statuses);
	/// <summary>
	/// Receives every chat callback this class gets, after this class has done its own friend
	/// handling.
	/// </summary>
	public IChatClientListener lobbyManager = null;
	/// <summary>
	/// Time.time of the next friend-sync pass in Update: 5 s after a pass while chat works, 0.5 s
	/// while it does not.
	/// </summary>
	private float nextChatUpdate = 0f;
	private const float chatUpdatePeriod = 5f;
	private bool addedFriends = false;

	private ChatClient chatClient = null;
	private FriendsList friendsList = null;
	/// <summary>
	/// Time.time thresholds for the keep-alive checks in Update; the first checks come no earlier
	/// than 10 s and 15 s.
	/// </summary>
	private float nextPhotonKeepAlive = 10f;
	private float nextChatKeepAlive = 15f;

	/// <summary>
	/// Ids waiting to be passed to chatClient.AddFriends so that their presence updates arrive;
	/// cleared only when AddFriends returns true.
	/// </summary>
	private List<string> friendsToAdd = new List<string>();
	/// <summary>
	/// Current status for each friend id, passed whole to onFriendStatusesChanged listeners.
	/// </summary>
	private Dictionary<string,FriendStatus> friendStatuses = new Dictionary<string,FriendStatus>();

	private Job waitConnectJob = null;
	bool joiningFriendGame = false;

	/// <summary>
	/// The version string actually sent when connecting: either gameVersion or gameVersion with
	/// "_AND" appended, changed later by SplitPlay.
	/// </summary>
	private string splitPlayGameVersion = null;

	void Awake() {
		// The player's friend id and name: made once, kept in PlayerPrefs.
		if(!PlayerPrefs.HasKey("friendId")) {
			// Random.Range with ints excludes the upper bound, so ids run from 100000 to 999999,
			// always six digits.
			PlayerPrefs.SetString("friendId", UnityEngine.Random.Range(100000, 1000000).ToString());
		}
		if(!PlayerPrefs.HasKey("playerName")) {
			PlayerPrefs.SetString("playerName", GameController.RandomName(true));
		}
		PhotonNetwork.playerName = PlayerPrefs.GetString("playerName");
		// With the default "0.1" and crossPlay off, this becomes "0.1_AND".
		splitPlayGameVersion = gameVersion;
		if(!ServerSideSettings.CurrentSettings().crossPlay) {
			splitPlayGameVersion = String.Format("{0}_AND", gameVersion);
		}

		// Set in Awake so that other objects can use Instance() from their own Start.
		networkManager = this;
		PhotonNetwork.BackgroundTimeout = 3f;

		// If the saved list does not parse to an object, an empty list is used instead.
		friendsList = JsonUtility.FromJson<FriendsList>(PlayerPrefs.GetString("friendsList"));
		if(friendsList == null) {
			friendsList = new FriendsList();
		}
		// Every saved friend is queued for a chat subscription; a cached status is kept but forced
		// offline and not joinable until chat reports fresh presence, and friends without a cache
		// get an "unknown" placeholder.
		foreach(string id in friendsList.friendIds) {
			friendsToAdd.Add(id);

			string prefKey = String.Format("friendStatus:{0}", id);
			if (PlayerPrefs.HasKey(prefKey)) {
				FriendStatus friendStatus = JsonUtility.FromJson<FriendStatus>(PlayerPrefs.GetString(prefKey));
				if (friendStatus != null) {
					friendStatus.isOnline = false;
					friendStatus.joinable = false;
					friendStatuses[id] = friendStatus;
					continue;
				}
			}

			friendStatuses[id] = new FriendStatus(false, id, "unknown", string.Empty);
		}
	}

	void Start()
	{
		// Keeps this object, and with it both connections, alive when LoadLevelAsync changes the
		// scene.
		DontDestroyOnLoad(gameObject);
		Connect();
	}

	void Update() {
		// Service has to run every frame; the chat listener callbacks below are dispatched from
		// this call on the main thread.
		if(chatClient != null) {
			chatClient.Service();
		}

		// Runs only once the chat client can chat; until then the check repeats every 0.5 s.
		if(Time.time > nextChatUpdate) {
			if(chatClient != null && chatClient.CanChat) {
				if(friendsToAdd.Count > 0) {
					if(chatClient.AddFriends(friendsToAdd.ToArray())) {
						friendsToAdd.Clear();
					}
				}

				// Our status goes only to friends whose cached status is online, and only ids
				// whose send returned true are removed; the rest stay queued for a later pass.
				if(friendsList.HaveFriendsToNotify()) {
					FriendStatus updateStatus = new FriendStatus(true, PlayerPrefs.GetString("friendId"), PlayerPrefs.GetString("playerName"), Instance().GameVersion());
					List<string>removeNotifyIds = null;
					foreach(string friendId in friendsList.friendIdsToNotify) {

						FriendStatus friendStatus = null;
						// TryGetValue leaves friendStatus null when the id has no entry, and the
						// && then skips the isOnline read.
						if(friendStatuses.TryGetValue(friendId, out friendStatus) && friendStatus.isOnline) {
							if(chatClient.SendPrivateMessage(friendId, JsonUtility.ToJson(updateStatus))) {
								if(removeNotifyIds == null) {
									removeNotifyIds = new List<string>();
								}
								removeNotifyIds.Add(friendId);
							}
						}
					}
					// The list is saved only when something was removed, so a queue that stays
					// pending does not rewrite PlayerPrefs every 5 s.
					if(removeNotifyIds != null && removeNotifyIds.Count > 0) {
						friendsList.RemoveNotifies(removeNotifyIds);
						PlayerPrefs.SetString("friendsList", JsonUtility.ToJson(friendsList));
					}
				}

				nextChatUpdate = Time.time + chatUpdatePeriod;
			}
			else {
				nextChatUpdate = Time.time + 0.5f;
			}
		}

		// The Photon check runs every 7 s; because of the else, the chat check runs only on frames
		// where the Photon check did not fire.
		if(Time.time > nextPhotonKeepAlive) {
			if(ServerSideSettings.CurrentSettings().networkKeepAlive && !PhotonNetwork.connected) {
				Connect();
			}
			nextPhotonKeepAlive = Time.time + 7f;
		}
		else
		if(Time.time > nextChatKeepAlive) {
			if(ServerSideSettings.CurrentSettings().chatKeepAlive && PhotonNetwork.connected)
			if(chatClient == null || !chatClient.CanChat) {
				Connect_Chat();
			}
			nextChatKeepAlive = Time.time + 5f;
		}
	}

	IEnumerator MasterPrint() {
		while(true) {
			yield return new WaitForSeconds(3f);
			if(PhotonNetwork.masterClient != null) {
				DebugWindow.PrintMessage(string.Format("MASTER {0}", PhotonNetwork.masterClient.NickName), Color.Lerp(Color.yellow, Color.red, 0.5f));
			}
		}
	}

	//GameVersion() is used to split versions between cross play and split play but is the main version, update as we submit to stores
	public string GameVersion() {
		// crossPlay is read on every call, so a server setting change moves callers between the
		// two version strings right away.
		if(ServerSideSettings.CurrentSettings().crossPlay) {
			return gameVersion;
		}
		return splitPlayGameVersion;
	}

	public void Connect()
	{
		// The count goes up before the attempt, so the first try logs 1, and the failure callbacks
		// see the number of attempts made so far.
		connectionAttempts++;
		Debug.LogFormat("Connection attempt {0}", connectionAttempts);
		DebugWindow.PrintMessage(String.Format("PHOTON Connection attempt {0}", connectionAttempts), Color.cyan);

		// The Photon user id is the friend id, the same id the chat connection uses, so friends
		// can match players by it.
		PhotonNetwork.AuthValues = new AuthenticationValues();
		PhotonNetwork.AuthValues.UserId = PlayerPrefs.GetString("friendId");
		// Always the US region with splitPlayGameVersion; players only match others who connected
		// with an equal version string.
		PhotonNetwork.ConnectToRegion(CloudRegionCode.us, splitPlayGameVersion);
	}

	public void Connect_Chat() {
		// The chat client is created once and reused for the life of the object.
		if(chatClient == null) {
			chatClient = new ExitGames.Client.Photon.Chat.ChatClient(this);
			chatClient.UseBackgroundWorkerForSending = true;
		}
		// A client that cannot chat is disconnected before it reconnects, so a half-open session
		// is not left behind; the chat user id is the friend id, so private messages addressed to
		// friend ids arrive here.
		if(!chatClient.CanChat) {
			chatClient.Disconnect();
			chatClient.ChatRegion = "US";
			chatClient.Connect("<chat-app-id>", "dinosRoyale", new ExitGames.Client.Photon.Chat.AuthenticationValues(PlayerPrefs.GetString("friendId")));
		}
	}

	public bool CanChat() {
		if(chatClient != null && chatClient.CanChat) {
			return true;
		}
		return false;
	}

	public void LeaveAllGameLobbies() {
		if(chatClient != null) {
			// The channel names are copied to an array first, so Unsubscribe gets every public
			// channel subscribed at this moment.
			chatClient.Unsubscribe(new List<string>(chatClient.PublicChannels.Keys).ToArray());
		}
	}

	public void JoinGameLobby(string id) {
		if(chatClient != null) {
			chatClient.Subscribe(new string[] {id});
		}
	}

	public bool IsInGameLobby(string id) {
		if(chatClient != null) {
			// Game lobbies are chat channels named by lobby id, so membership means the id is
			// among the subscribed public channels.
			if(chatClient.PublicChannels.ContainsKey(id)) {
				return true;
			}
		}
		return false;
	}

	public bool PublishMessage(string chan, string msg) {
		if(chatClient != null && chatClient.CanChat) {
			// The return value means the message was handed to the chat client, not that it was
			// delivered.
			chatClient.PublishMessage(chan, msg);
			return true;
		}
		return false;
	}

	public void UpdateStatus(LobbyManager.GameLobbyInfo currentGameLobbyInfo = null) {
		if(chatClient == null || !chatClient.CanChat) {
			return;
		}

		// Online is simply "not offline mode", so stealth mode reports online; joinable needs a
		// room that is open, visible and not invite-only, and roomName is empty outside a room.
		FriendStatus status = new FriendStatus(!IsInOfflineMode(), PlayerPrefs.GetString("friendId"), PlayerPrefs.GetString("playerName"), GameVersion(), currentGameLobbyInfo, PhotonNetwork.room != null && PhotonNetwork.room.IsOpen && PhotonNetwork.room.IsVisible && !LobbyManager.Instance().InviteOnly(), PhotonNetwork.room != null ? PhotonNetwork.room.Name : string.Empty);

		// AR sessions are never offered to friends as joinable, whatever the room flags say.
		if(ArMatchManager.inArMode) {
			status.joinable = false; 
		}

		string json = JsonUtility.ToJson(status);

		if(!String.IsNullOrEmpty(json)) {
			chatClient.SetOnlineStatus((int)ChatUserStatus.Online, json);
		}
	}

	public bool IsFriend(string friendId) {
		return friendsList.Contains(friendId);
	}

	public List<LobbyManager.GameLobbyInfo> FriendLobbyInfos() {
		List<LobbyManager.GameLobbyInfo> returnList = new List<LobbyManager.GameLobbyInfo>();

		foreach(KeyValuePair<string,FriendStatus> fs in friendStatuses) {
			if(fs.Value.isOnline) {
				if(fs.Value.gameLobbyInfo != null && !String.IsNullOrEmpty(fs.Value.gameLobbyInfo.id)) {
					if(fs.Value.gameLobbyInfo.capacity > 0) {
						// This writes the friend's display name into the stored gameLobbyInfo
						// object itself, and the returned list shares those same objects.
						fs.Value.gameLobbyInfo.playerName = fs.Value.displayName;
						returnList.Add(fs.Value.gameLobbyInfo);
					}
				}
			}
		}

		return returnList;
	}

	public void SendPrivateMessage(string userId, string msg) {
		if(chatClient != null && chatClient.CanChat) {
			chatClient.SendPrivateMessage(userId, msg, false);
		}
	}

	public void AddFriend(string friendId, string displayName = null) {

		// An existing friend returns early, so the status cache and the listeners are not touched
		// again.
		if(friendsList.Contains(friendId)) {
			return;
		}

		// A new friend gets our status straight away and is also queued for notification, so
		// Update sends it again once that friend shows up online.
		if(friendsList.Add(friendId)) {
			FriendStatus updateStatus = new FriendStatus(true, PlayerPrefs.GetString("friendId"), PlayerPrefs.GetString("playerName"), Instance().GameVersion());
			chatClient.SendPrivateMessage(friendId, JsonUtility.ToJson(updateStatus), false);
			friendsList.AddNotify(friendId);
		}
		PlayerPrefs.SetString("friendsList", JsonUtility.ToJson(friendsList));

		string prefKey = String.Format("friendStatus:{0}", friendId);
		FriendStatus newFriend = new FriendStatus(false, friendId, "unknown", String.Empty);
		if (!string.IsNullOrEmpty(displayName)) {
			newFriend.displayName = displayName;
		}
		// A cached status from PlayerPrefs wins over the displayName argument.
		if (PlayerPrefs.HasKey(prefKey)) {
			FriendStatus friendStatus = JsonUtility.FromJson<FriendStatus>(PlayerPrefs.GetString(prefKey));
			if (friendStatus != null) {
				newFriend = friendStatus;
			}
		}

		friendStatuses[friendId] = newFriend;
		PlayerPrefs.SetString(prefKey, JsonUtility.ToJson(newFriend));

		// Queued so the next Update pass subscribes to this friend's presence.
		friendsToAdd.Add(friendId);

		OnFriendStatusesChanged();
		LobbyManager.Instance().ForceLobbyStateChanged();
	}

	void OnFriendStatusesChanged() {
		if(onFriendStatusesChanged != null) {
			onFriendStatusesChanged(friendStatuses);
		}
	}

	public void RemoveFriend(string friendId) {
		// After removal, OnStatusUpdate's list check drops later presence updates from this id.
		friendsList.Remove(friendId);
		friendsList.RemoveNotify(friendId);
		PlayerPrefs.SetString("friendsList", JsonUtility.ToJson(friendsList));

		string prefKey = String.Format("friendStatus:{0}", friendId);
		PlayerPrefs.DeleteKey(prefKey);

		// The cache key was deleted above, so AddFriend later starts this friend from a
		// placeholder.
		friendStatuses.Remove(friendId);

		OnFriendStatusesChanged();
	}

	public void ForceFriendStatusesUpdate() {
		OnFriendStatusesChanged();
	}

	public void InviteFriend() {
		ShareSheet shareSheet = new ShareSheet();
		shareSheet.Text = Localizer.String("gr_267");
		// The shared link carries our friend id and the URL-escaped player name, so whoever
		// receives it can add this player.
		shareSheet.URL = String.Format("https://games.example/dinosroyale.html?friendId={0}&displayName={1}", PlayerPrefs.GetString("friendId"), WWW.EscapeURL(PlayerPrefs.GetString("playerName")));

	    NPBinding.UI.SetPopoverPointAtLastTouchPosition();
	    NPBinding.Sharing.ShowView(shareSheet, FinishedInvite);
	}

	private void FinishedInvite(eShareResult _result)
	{
	}

	public void DebugReturn(ExitGames.Client.Photon.DebugLevel debugLevel, string message) {
		if(lobbyManager != null) {
			lobbyManager.DebugReturn(debugLevel, message);
		}
	}

	public void OnDisconnected() {
		if(lobbyManager != null) {
			lobbyManager.OnDisconnected();
		}
	}

	public void OnConnected() {
		if(lobbyManager != null) {
			lobbyManager.OnConnected();
		}
		// Called when the chat session connects: our presence is published and every friend id is
		// queued again so the new session subscribes to them.
		UpdateStatus(null);
		friendsToAdd.AddRange(friendsList.friendIds); 
	}

	public void OnChatStateChange(ChatState state) {
		if(lobbyManager != null) {
			lobbyManager.OnChatStateChange(state);
		}
	}

	public void OnGetMessages(string channelName, string[] senders, object[] messages) {
		if(lobbyManager != null) {
			lobbyManager.OnGetMessages(channelName, senders, messages);
		}
	}

	public void OnPrivateMessage(string sender, object message, string channelName) {
		//ignore self
		if(String.Equals(sender, PlayerPrefs.GetString("friendId"))) {
			return;
		}

		// This is the receiving side of AddFriend: a status from an unknown sender makes that
		// sender a friend, so adding is mutual; a failed cast or parse is swallowed by the empty
		// catch.
		if(!friendsList.Contains(sender)) {
			try {
				FriendStatus friendStatus = JsonUtility.FromJson<FriendStatus>((string)message);
				if(friendStatus != null) {
					AddFriend(sender, friendStatus.displayName);
					// AddFriend has already stored a cached or placeholder status, so the received
					// status and its raw JSON overwrite that entry.
					friendStatuses[sender] = friendStatus;
					
					string prefKey = String.Format("friendStatus:{0}", sender);
					PlayerPrefs.SetString(prefKey, (string)message);

					OnFriendStatusesChanged();
				}
			}
			catch {
			}
			// Runs whether the parse worked or not, so the sender gets our current presence.
			UpdateStatus(null);
		}

		// Private messages from any sender, friend or not, still reach lobbyManager.
		if(lobbyManager != null) {
			lobbyManager.OnPrivateMessage(sender, message, channelName);
		}
	}

	public void OnSubscribed(string[] channels, bool[] results) {
		if(lobbyManager != null) {
			lobbyManager.OnSubscribed(channels, results);
		}
	}

	public void OnUnsubscribed(string[] channels) {
		if(lobbyManager != null) {
			lobbyManager.OnUnsubscribed(channels);
		}
	}

	public void OnStatusUpdate(string user, int status, bool gotMessage, object message) {

		// Presence from users who are not on the list is ignored, and in that case lobbyManager
		// does not see it either.
		if(!friendsList.Contains(user)) {
			return;
		}

		// The raw JSON is cached as received, but an Offline status code forces isOnline false
		// only in the in-memory copy.
		if(gotMessage && message != null) {
			FriendStatus friendStatus = JsonUtility.FromJson<FriendStatus>((string)message);
			if(friendStatus != null) {
				if(status == (int)ChatUserStatus.Offline) {
					friendStatus.isOnline = false;
				}
				friendStatuses[user] = friendStatus;

				string prefKey = String.Format("friendStatus:{0}", user);
				PlayerPrefs.SetString(prefKey, (string)message);

				// A prompt appears only for a friend in a room whose version equals ours exactly,
				// so an empty version never prompts; a friend whose room stops being joinable has
				// the prompt removed.
				if(!String.IsNullOrEmpty(friendStatus.roomName) && String.Equals(Instance().GameVersion(), friendStatus.gameVersion)) {
					if(friendStatus.joinable) {
						JoinGamePromptController.Instance().DoFriendPrompt(friendStatus);
					}
					else {
						JoinGamePromptController.Instance().KillFriendPrompt(friendStatus);
					}
				}

				OnFriendStatusesChanged();
			}
		}
		else
		if(status == (int)ChatUserStatus.Offline) {
			// Without a message, only an Offline code changes anything, and only for a friend that
			// already has a status entry.
			if(friendStatuses.ContainsKey(user)) {
				FriendStatus friendStatus = friendStatuses[user];
				friendStatus.isOnline = false;
				friendStatuses[user] = friendStatus;

				OnFriendStatusesChanged();
			}
		}

		if(lobbyManager != null) {
			lobbyManager.OnStatusUpdate(user, status, gotMessage, message);
		}
	}

	void OnApplicationQuit() {
		if(chatClient != null) {
			chatClient.Disconnect();
		}
	}

	public void Disconnect() {
		PhotonNetwork.Disconnect();
	}

	public void OnDisconnectedFromPhoton() {
		DebugWindow.PrintMessage("PHOTON OnDisconnectedFromPhoton", Color.cyan);
	}

	public void OnConnectionFail() {
		if(ArMatchManager.inArMode) {
			throw new Exception("Unhandled AR mode connection failure");
		}
		DebugWindow.PrintMessage("PHOTON OnConnectionFail", Color.cyan);

		if(stealthMode) {
			return;
		}
		// The retry delay grows with each attempt: 0.5 s after the first, 1.0 s after the second;
		// a third failure shows the connectivity prompt.
		if(connectionAttempts < maxConnectionAttempts) {
			WaitForSecondsThenConnect(0.5f * connectionAttempts);
		}
		else {
			ConnectionOverlay.Instance().ShowConnectivityPrompt();
		}
	}

	public void OnFailedToConnectToPhoton() {
		DebugWindow.PrintMessage("PHOTON OnFailedToConnectToPhoton", Color.cyan);

		if(stealthMode) {
			return;
		}
		// Same retry rule as OnConnectionFail, for failures before any connection was made.
		if(connectionAttempts < maxConnectionAttempts) {
			WaitForSecondsThenConnect(0.5f * connectionAttempts);
		}
		else {
			ConnectionOverlay.Instance().ShowConnectivityPrompt();
		}
	}

	public void OnConnectedToPhoton() {
		DebugWindow.PrintMessage("PHOTON OnConnectedToPhoton", Color.cyan);

		// A successful connection resets the count, so later failures get the full three tries.
		connectionAttempts = 0;
		Debug.LogFormat("GameVersion {0}", PhotonNetwork.gameVersion);
		Connect_Chat();

		// If splitPlayGameVersion changed while the connection was being made and we are not in a
		// room, the client reconnects with the current version.
		if(PhotonNetwork.connected && !PhotonNetwork.inRoom && !String.Equals(PhotonNetwork.gameVersion, splitPlayGameVersion)) {
			PhotonNetwork.Disconnect();
			PhotonNetwork.gameVersion = splitPlayGameVersion;
			Connect();
		}
	}

	public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		if(ArMatchManager.inArMode) {
			return;
		}
		DebugWindow.PrintMessage("PHOTON OnPhotonJoinRoomFailed", Color.cyan);

		// A failed friend join leaves the room and shows the start menu with the friend-specific
		// prompt.
		if(joiningFriendGame) {
			PhotonNetwork.LeaveRoom(true);
			MenusManager.Instance().OpenMenu(MenuType.START);
			ConnectionOverlay.Instance().ShowJoinFriendFailPrompt();
		}
		else {
			// A closed, missing or full room, or an id clash, falls back to random matchmaking;
			// other errors show their code, and an empty array shows -1.
			if(codeAndMsg.Length > 0) {
				if((short)codeAndMsg[0] == ErrorCode.GameClosed ||
					(short)codeAndMsg[0] == ErrorCode.GameDoesNotExist ||
					(short)codeAndMsg[0] == ErrorCode.GameFull ||
					(short)codeAndMsg[0] == ErrorCode.GameIdAlreadyExists) {
	 				JoinRandomGame(false, MatchmakingMode.FillRoom);
				}
				else {
					ConnectionOverlay.Instance().ShowJoinFailPrompt((short)codeAndMsg[0]);
				}
			}
			else {
				ConnectionOverlay.Instance().ShowJoinFailPrompt(-1);
			}
		}
	}

	void WaitForSecondsThenConnect(float waitTime) {
		// Kill is called on any earlier Job before it is replaced, so repeated failures leave one
		// delayed Connect pending, not several.
		if(waitConnectJob != null) {
			waitConnectJob.Kill();
		}
		waitConnectJob = new Job(_waitForSecondsThenConnect(waitTime));
	}

	IEnumerator _waitForSecondsThenConnect(float waitTime) {
		yield return new WaitForSeconds(waitTime);
		Connect();
	}

	public void OnJoinedLobby()
	{
		DebugWindow.PrintMessage("PHOTON OnJoinedLobby", Color.cyan);

		// Joining the lobby is the signal that the connection is ready, so the stored retry runs
		// here once and is cleared.
		if(onConnect != null) {
			onConnect();
		}
		onConnect = null;
		UpdateStatus(null);
	}

	public override void OnConnectedToMaster()
	{
		DebugWindow.PrintMessage("PHOTON OnConnectedToMaster", Color.cyan);

		// Joining the default lobby leads to OnJoinedLobby, which runs any pending onConnect.
		PhotonNetwork.JoinLobby();
	}

	public void DoTutorial(bool ignoreStealthMode = false) {
		// First pass: a coroutine settles stealth or offline mode after a frame, and every branch
		// re-enters with ignoreStealthMode true, waiting 0.1 s when the mode changed.
		if(!ignoreStealthMode && !PhotonNetwork.offlineMode) {
			StartCoroutine(CheckVersionThen(() => {
				EnterOfflineMode(true);
				StartCoroutine(WaitThenDo(0.1f,
					() => {
						DoTutorial(true);
					}
				));
			}, () => {
				if(stealthMode) {
					ExitOfflineMode();
					StartCoroutine(WaitThenDo(0.1f,
						() => {
							DoTutorial(true);
						}
					));
				}
				else {
					DoTutorial(true);
				}
			}));
			return;
		}
		// Each new request gets a fresh set of connection retries.
		connectionAttempts = 0;

		if(!PhotonNetwork.insideLobby) {
			PhotonNetwork.JoinLobby();
		}

		if(IsInOfflineMode()) {
			ConnectionOverlay.Instance().ShowLoadingPrompt();
		}
		else {
			ConnectionOverlay.Instance().ShowConnectingPrompt();
		}

		// When online but not ready, the request is stored in onConnect and a connect is
		// scheduled; stealth and offline modes skip this wait.
		if(!stealthMode && !IsInOfflineMode() && !PhotonNetwork.connectedAndReady) {
			onConnect = () => {
				DoTutorial(false);
			};
			WaitForSecondsThenConnect(0.5f);
			return;
		}

		// The tutorial room is closed, invisible and holds one player; map AR is stored here, and
		// OnJoinedRoom turns it into MAP1.
		RoomOptions options = new RoomOptions();
		options.isOpen = false;
		options.isVisible = false;
		options.maxPlayers = 1;
		ExitGames.Client.Photon.Hashtable _customRoomProperties = new ExitGames.Client.Photon.Hashtable();
		_customRoomProperties.Add("map", (int)Level.AR);

		_customRoomProperties.Add("settings", JsonUtility.ToJson(ServerSideSettings.settings));
		_customRoomProperties.Add("creator", PhotonNetwork.playerName);
		_customRoomProperties.Add("creatorFriendId", PlayerPrefs.GetString("friendId"));
		_customRoomProperties.Add("gameType", GameType.SOLO);
		options.customRoomProperties = _customRoomProperties;
		options.CustomRoomPropertiesForLobby = new string[]{ "creator", "creatorFriendId", "gameType" };

		offlineCustomProperties = _customRoomProperties;
		PhotonNetwork.CreateRoom(null, options, null);
	}

	public void CreateGame(bool isPrivate, LobbyManager.GameLobby fromGameLobby = null)
	{
		// A party lobby passes its id and size as player properties; otherwise they are reset to a
		// solo party.
		if(fromGameLobby == null) {
			ClearLobbyCustomPlayerProperties();
		}
		else {
			SetLobbyCustomPlayerProperties(fromGameLobby);
		}

		RoomOptions options = new RoomOptions();
		options.isOpen = true;
		options.isVisible = !isPrivate;
		// PublishUserId lets others in the room see each player's user id, which is their friend
		// id.
		options.PublishUserId = true;
		ExitGames.Client.Photon.Hashtable _customRoomProperties = new ExitGames.Client.Photon.Hashtable();
		int _host_level = LevelManager.HostLevel();
		_customRoomProperties.Add("map", _host_level);
		// MaxPlayers comes from server settings for this map and game type; the byte cast wraps
		// values above 255.
		options.maxPlayers = (byte)ServerSideSettings.settings.MaxPlayers(_host_level, GameController.SelectedGameType);
		_customRoomProperties.Add("gameType", GameController.SelectedGameType); 

		_customRoomProperties.Add("settings", JsonUtility.ToJson(ServerSideSettings.settings));
		_customRoomProperties.Add("creator", PhotonNetwork.playerName);
		_customRoomProperties.Add("creatorFriendId", PlayerPrefs.GetString("friendId"));
		options.customRoomProperties = _customRoomProperties;
		options.CustomRoomPropertiesForLobby = new string[]{ "creator", "creatorFriendId", "gameType" };

		offlineCustomProperties = _customRoomProperties;
		PhotonNetwork.CreateRoom(null, options, null, LobbyManager.expectedUsers);
	}

	public void JoinRandomGame(bool ignoreStealthMode = false, MatchmakingMode matchmakingMode = MatchmakingMode.FillRoom, LobbyManager.GameLobby fromGameLobby = null)
	{
		Debug.LogFormat("JoinRandomGame ignoreStealthMode={0}", ignoreStealthMode);
		if(fromGameLobby == null) {
			ClearLobbyCustomPlayerProperties();
		}
		else {
			SetLobbyCustomPlayerProperties(fromGameLobby);
		}

		if(IsInOfflineMode()) {
			ConnectionOverlay.Instance().ShowLoadingPrompt();
		}
		else {
			ConnectionOverlay.Instance().ShowConnectingPrompt();
		}

		// Until "hasPlayedFirstGame" is set, the player gets an easy public game of their own in
		// place of matchmaking, before any stealth handling.
		if(!PlayerPrefs.HasKey("hasPlayedFirstGame")) {
			GameController.difficulty = Difficulty.EASY;
			CreateGame(false);
			return;
		}

		joiningFriendGame = false;
		DebugWindow.PrintMessage(String.Format("PHOTON JoinRandomGame ignoreStealthMode={0}", ignoreStealthMode), Color.cyan);

		// Same settle-then-re-enter sequence as DoTutorial.
		if(!ignoreStealthMode && !PhotonNetwork.offlineMode) {
			StartCoroutine(CheckVersionThen(() => {
				EnterOfflineMode(true);
				StartCoroutine(WaitThenDo(0.1f,
					() => {
						JoinRandomGame(true, matchmakingMode, fromGameLobby);
					}
				));
			}, () => {
				if(stealthMode) {
					ExitOfflineMode();
					StartCoroutine(WaitThenDo(0.1f,
						() => {
							JoinRandomGame(true, matchmakingMode, fromGameLobby);
						}
					));
				}
				else {
					JoinRandomGame(true, matchmakingMode, fromGameLobby);
				}
			}));
			return;
		}

		connectionAttempts = 0;

		// The stored retry calls back with ignoreStealthMode false, so it goes through the mode
		// check again once connected.
		if(!stealthMode && !IsInOfflineMode() && !PhotonNetwork.connectedAndReady) {
			onConnect = () => {
				JoinRandomGame(false, matchmakingMode, fromGameLobby);
			};
			WaitForSecondsThenConnect(0.5f);
			return;
		}

		if(!PhotonNetwork.insideLobby) {
			PhotonNetwork.JoinLobby();
		}

		// Offline and stealth modes cannot match with others, so the room-creation path runs at
		// once.
		if(IsInOfflineMode() || stealthMode) {
			OnPhotonRandomJoinFailed();
		}
		else {
			// Random matching filters on gameType: the current event's type when an event is
			// active, otherwise the player's selected type.
			ExitGames.Client.Photon.Hashtable _customRoomProperties = new ExitGames.Client.Photon.Hashtable();
			EventManager.EventInfo currentEventInfo = EventManager.Instance.currentEventInfo;
			if(currentEventInfo == null) {
				_customRoomProperties.Add("gameType", GameController.SelectedGameType);
			}
			else {
				_customRoomProperties.Add("gameType", currentEventInfo.gameType);
			}
			// An expected player count of 0 accepts rooms of any size; expectedUsers asks for
			// slots reserved for the party.
			PhotonNetwork.JoinRandomRoom(_customRoomProperties, 0, matchmakingMode, null, null, LobbyManager.expectedUsers); 
		}
	}

	public void JoinGame(string name, bool ignoreStealthMode, bool friendGame, LobbyManager.GameLobby fromGameLobby)
	{
		if(fromGameLobby == null) {
			ClearLobbyCustomPlayerProperties();
		}
		else {
			SetLobbyCustomPlayerProperties(fromGameLobby);
		}

		// Set before any early return so that OnPhotonJoinRoomFailed knows whether this was a
		// friend join.
		joiningFriendGame = friendGame;
		DebugWindow.PrintMessage(String.Format("PHOTON JoinGame {0} ignoreStealthMode={1}", name, ignoreStealthMode), Color.cyan);

		if(!ignoreStealthMode && !PhotonNetwork.offlineMode) {
			StartCoroutine(CheckVersionThen(() => {
				EnterOfflineMode(true);
				StartCoroutine(WaitThenDo(0.1f,
					() => {
						JoinGame(name, true, friendGame, fromGameLobby);
					}
				));
			}, () => {
				if(stealthMode) {
					ExitOfflineMode();
					StartCoroutine(WaitThenDo(0.1f,
						() => {
							JoinGame(name, true, friendGame, fromGameLobby);
						}
					));
				}
				else {
					JoinGame(name, true, friendGame, fromGameLobby);
				}
			}));
			return;
		}
		connectionAttempts = 0;

		if(IsInOfflineMode()) {
			ConnectionOverlay.Instance().ShowLoadingPrompt();
		}
		else {
			ConnectionOverlay.Instance().ShowConnectingPrompt();
		}

		if(!stealthMode && !IsInOfflineMode() && !PhotonNetwork.connectedAndReady) {
			onConnect = () => {
				JoinGame(name, false, friendGame, fromGameLobby);
			};
			WaitForSecondsThenConnect(0.5f);
			return;
		}

		if(!PhotonNetwork.insideLobby) {
			PhotonNetwork.JoinLobby();
		}

		// Offline and stealth modes cannot join a named room, so the player gets a room of their
		// own.
		if(IsInOfflineMode() || stealthMode) {
			OnPhotonRandomJoinFailed();
		}
		else {
			PhotonNetwork.JoinRoom(name, LobbyManager.expectedUsers);
		}
	}

	void OnPhotonRandomJoinFailed()
	{
		if(ArMatchManager.inArMode) {
			return;
		}
		DebugWindow.PrintMessage("PHOTON OnPhotonRandomJoinFailed", Color.cyan);

		// Runs both as Photon's failure callback for random join and directly from the offline
		// paths, and creates an open, visible room.
		RoomOptions options = new RoomOptions();
		options.isOpen = true;
		options.isVisible = true;
		options.PublishUserId = true;
		ExitGames.Client.Photon.Hashtable _customRoomProperties = new ExitGames.Client.Photon.Hashtable();

		EventManager.EventInfo currentEventInfo = EventManager.Instance.currentEventInfo;
		// An active event decides the map, player cap and game type; otherwise the host level and
		// the selected type are used.
		if(currentEventInfo != null) {
			Debug.LogFormat("currentEventInfo != null");
			_customRoomProperties.Add("map", (int)currentEventInfo.map);
			options.maxPlayers = (byte)ServerSideSettings.settings.MaxPlayers((int)currentEventInfo.map, currentEventInfo.gameType);
			_customRoomProperties.Add("gameType", currentEventInfo.gameType);
		}
		else {
			Debug.LogFormat("currentEventInfo == null");
			int _host_level = LevelManager.HostLevel();
			_customRoomProperties.Add("map", _host_level);
			options.maxPlayers = (byte)ServerSideSettings.settings.MaxPlayers(_host_level, GameController.SelectedGameType);
			_customRoomProperties.Add("gameType", GameController.SelectedGameType);
		}
	
		_customRoomProperties.Add("settings", JsonUtility.ToJson(ServerSideSettings.settings));
		_customRoomProperties.Add("creator", PhotonNetwork.playerName);
		_customRoomProperties.Add("creatorFriendId", PlayerPrefs.GetString("friendId"));
		options.customRoomProperties = _customRoomProperties;
		options.CustomRoomPropertiesForLobby = new string[]{ "creator", "creatorFriendId", "gameType" };

		offlineCustomProperties = _customRoomProperties;
		PhotonNetwork.CreateRoom(null, options, null, LobbyManager.expectedUsers);
	}

	void OnPhotonCreateRoomFailed(object[] codeAndMsg = null)
	{
		if(ArMatchManager.inArMode) {
			return;
		}
		DebugWindow.PrintMessage("PHOTON OnPhotonCreateRoomFailed", Color.cyan);

		// Also called from OnJoinedRoom with no arguments, which shows error code -1.
		PhotonNetwork.LeaveRoom(true);
		MenusManager.Instance().OpenMenu(MenuType.START);
		if(codeAndMsg != null) {
			if(codeAndMsg.Length > 0) {
				ConnectionOverlay.Instance().ShowJoinFailPrompt((short)codeAndMsg[0]);
			}
			else {
				ConnectionOverlay.Instance().ShowJoinFailPrompt(-1);
			}
		}
		else {
			ConnectionOverlay.Instance().ShowJoinFailPrompt(-1);
		}
	}

	public override void OnJoinedRoom()
	{
		if(ArMatchManager.inArMode) {
			return;
		}
		DebugWindow.PrintMessage("PHOTON OnJoinedRoom", Color.cyan);

		ExitGames.Client.Photon.Hashtable _customRoomProperties;
		// An offline room has no server properties, so the copy kept by the creating method is
		// used.
		if(IsInOfflineMode()) {
			_customRoomProperties = offlineCustomProperties;
		}
		else {
			_customRoomProperties = PhotonNetwork.room.customProperties;
		}

		if(_customRoomProperties != null && _customRoomProperties.ContainsKey("map")) {

			// The queue is paused before the scene loads so that room messages are not processed
			// until the new level exists; LoadLevelAsync resumes it.
			PauseMessageQueue();

			if(_customRoomProperties.ContainsKey("settings")) {
				ServerSideSettings.ParseRoomSettings((string)_customRoomProperties["settings"]);
			}

			Level _level = (Level)((int)_customRoomProperties["map"]);

			// The tutorial's AR marker loads MAP1.
			if(_level == Level.AR) {
				_level = Level.MAP1;
			}

			StartCoroutine(LoadLevelAsync(_level));
		}
		else {
			OnPhotonCreateRoomFailed();
		}
	}

	public IEnumerator LoadLevelAsync(Level level) {
		AsyncOperation asyncLoad = LevelManager.LoadLevel(level);
		// A null operation counts as already loaded.
		while(asyncLoad != null && !asyncLoad.isDone) {
			yield return null;
		}
		// After loading, our presence is published again, now carrying the room name and joinable
		// flag.
		UpdateStatus(null);
		StartCoroutine(WaitThenUnpauseMessageQueue());
	}
	
	public override void OnLeftRoom()
	{
		DebugWindow.PrintMessage("PHOTON OnLeftRoom", Color.cyan);
		UpdateStatus(null);
	}

	public void EnterOfflineMode(bool goStealth = false)
	{
		// The flag is set before the disconnect, so any failure callback this causes sees stealth
		// mode and does not retry.
		stealthMode = goStealth;

		Disconnect();
		PhotonNetwork.offlineMode = true;

		UpdateStatus(null);
	}

	public void ExitOfflineMode()
	{
		if(!PhotonNetwork.offlineMode) {
			Debug.LogErrorFormat("Skip exit offline mode");
			return;
		}
		StartCoroutine(_exitOfflineMode());
	}

	IEnumerator _exitOfflineMode()
	{
		// Waits up to 5 s for a full disconnect before offline mode is cleared, then waits one
		// more frame before reconnecting.
		PhotonNetwork.Disconnect();
		float timeout = Time.time + 5f;
		while(Time.time < timeout && PhotonNetwork.connectionState != ConnectionState.Disconnected) {
			yield return null;
		}
		// Clearing stealth first means IsInOfflineMode reports the plain offline flag from here
		// on.
		stealthMode = false;
		PhotonNetwork.offlineMode = false;
		yield return null;

		Connect();
	}

	IEnumerator WaitThenConnect()
	{
		yield return new WaitForSeconds(0.5f);
		Connect();
	}

	public static bool IsInOfflineMode() {
		// Example: after EnterOfflineMode(true), PhotonNetwork.offlineMode is true but this
		// returns false, so prompts show "connecting" and our status reports online.
		if(stealthMode) {
			return false;
		}
		return PhotonNetwork.offlineMode;
	}

	public static bool IsInStealthMode() {
		return stealthMode;
	}

	IEnumerator WaitThenUnpauseMessageQueue() {
		// Two end-of-frame waits give the loaded scene a couple of frames before queued room
		// messages are delivered.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		UnpauseMessageQueue();
		Debug.LogFormat("UNPAUSED MESSAGE QUEUE");
	}

	static void PauseMessageQueue() {
		if(PhotonNetwork.isMessageQueueRunning) {
			PhotonNetwork.isMessageQueueRunning = false;
		}
	}
	
	static void UnpauseMessageQueue() {
		if(!PhotonNetwork.isMessageQueueRunning) {
			PhotonNetwork.isMessageQueueRunning = true;
		}
	}

	IEnumerator CheckVersionThen(Action onFound, Action onNotFound) {
		yield return new WaitForEndOfFrame();

		if(onNotFound != null) {
			onNotFound();
		}
	}

	IEnumerator WaitThenDo(float waitTime, Action action) {
		yield return new WaitForSeconds(waitTime);
		if(action != null) {
			action();
		}
	}

	public void SplitPlay(bool split) {
		// true appends "_AND" so that only clients with the same suffix match; false restores the
		// shared version.
		if(split) {
			splitPlayGameVersion = String.Format("{0}_AND", gameVersion);
		}
		else {
			splitPlayGameVersion = gameVersion;
		}

		// Outside a room the change takes effect right away through a reconnect; inside a room it
		// waits for the next Connect.
		if(PhotonNetwork.connected && !PhotonNetwork.inRoom && !String.Equals(PhotonNetwork.gameVersion, splitPlayGameVersion)) {
			PhotonNetwork.Disconnect();
			PhotonNetwork.gameVersion = splitPlayGameVersion;
			Connect();
		}
	}

	public string FriendsListMarshalled() {
		// Builds a JSON array of quoted ids, for example ["123456","654321"]; an empty list gives
		// [].
		string stringify = "[";
		for(int i=0; i<friendsList.friendIds.Length; i++) {
			if (i<friendsList.friendIds.Length-1) {
				stringify += string.Format("\"{0}\",", friendsList.friendIds[i]);
			}
			else {
				stringify += string.Format("\"{0}\"", friendsList.friendIds[i]);
			}
		}
		stringify += "]";
		return stringify;
	}


	public void SetLobbyCustomPlayerProperties(LobbyManager.GameLobby gameLobby) {
		ExitGames.Client.Photon.Hashtable _customPlayerProperties = new ExitGames.Client.Photon.Hashtable();
		// partySize is the number of players now in the lobby.
		_customPlayerProperties.Add("partyId", gameLobby.id);
		_customPlayerProperties.Add("partySize", gameLobby.players.Count);
		PhotonNetwork.SetPlayerCustomProperties(_customPlayerProperties);
	}

	public void ClearLobbyCustomPlayerProperties() {
		ExitGames.Client.Photon.Hashtable _customPlayerProperties = new ExitGames.Client.Photon.Hashtable();
		// A cleared party is an empty id with size 1, that is, a solo player.
		_customPlayerProperties.Add("partyId", String.Empty);
		_customPlayerProperties.Add("partySize", 1);
		PhotonNetwork.SetPlayerCustomProperties(_customPlayerProperties);
	}
}

// Stand-in for Photon PUN classic's PhotonNetwork (no Photon cloud here): a one-machine cloud in this process where
// the local player is the only human. Callbacks are queued and broadcast by name in later frames (EngineLoop.FrameStarted).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
	// Host hook: while true, connects (and chat connects) fail with OnFailedToConnectToPhoton(DisconnectCause).
	public static bool StandInFailConnect;

	static ClientState state = ClientState.PeerCreated;
	static bool offline, offlineLobby;
	static int session;
	static float nextSerialize;
	static Room currentRoom;
	static PhotonPlayer localPlayer = new PhotonPlayer();
	static readonly List<Room> rooms = new List<Room>();
	static readonly List<Action> queue = new List<Action>();
	static readonly List<GameObject> spawned = new List<GameObject>();
	static readonly Dictionary<int, int> lastId = new Dictionary<int, int>();
	static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();
	internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();

	public static string gameVersion { get; set; }
	public static AuthenticationValues AuthValues { get; set; }
	public static bool autoJoinLobby { get; set; }
	public static bool automaticallySyncScene { get; set; }
	public static bool isMessageQueueRunning { get; set; } = true;
	public static float BackgroundTimeout { get; set; } = 60f;
	/// <summary>
	/// Only stored: sendRate is never read in this stub, while PUN uses it to set how often
	/// outgoing packages are sent.
	/// </summary>
	public static int sendRate { get; set; } = 20;
	public static int sendRateOnSerialize { get; set; } = 10;
	public static PhotonLogLevel logLevel { get; set; }

	public static PhotonPlayer player { get { return localPlayer; } }
	public static string playerName { get { return localPlayer.NickName; } set { localPlayer.NickName = value; } }
	public static Room room { get { return currentRoom; } }
	public static bool inRoom { get { return currentRoom != null; } }
	/// <summary>
	/// True whenever offline or in any room, unlike PUN, where only the room's master client gets
	/// true.
	/// </summary>
	public static bool isMasterClient { get { return offline || currentRoom != null; } }
	public static PhotonPlayer masterClient { get { return isMasterClient ? localPlayer : null; } }
	public static PhotonPlayer[] playerList { get { return currentRoom != null ? new[] { localPlayer } : new PhotonPlayer[0]; } }
	/// <summary>
	/// Always empty here, even after StandInLateJoiner; in PUN it lists the other players in the
	/// room.
	/// </summary>
	public static PhotonPlayer[] otherPlayers { get { return new PhotonPlayer[0]; } }

	public static bool connected { get { return offline || (state != ClientState.PeerCreated && state != ClientState.Disconnected && state != ClientState.ConnectingToMasterserver); } }
	public static bool connecting { get { return state == ClientState.ConnectingToMasterserver; } }
	public static bool connectedAndReady { get { return offline || state == ClientState.ConnectedToMaster || state == ClientState.JoinedLobby || state == ClientState.Joined; } }
	public static bool insideLobby { get { return offline ? offlineLobby : state == ClientState.JoinedLobby; } }
	public static ClientState connectionStateDetailed { get { return !offline ? state : currentRoom != null ? ClientState.Joined : offlineLobby ? ClientState.JoinedLobby : ClientState.ConnectedToMaster; } }
	public static ConnectionState connectionState
	{
		get
		{
			if (offline) return ConnectionState.Connected;
			return state == ClientState.PeerCreated || state == ClientState.Disconnected ? ConnectionState.Disconnected : connecting ? ConnectionState.Connecting : ConnectionState.Connected;
		}
	}

	/// <summary>
	/// Counted from this process's own room list; PUN reports counts sent by the server.
	/// </summary>
	public static int countOfPlayersInRooms { get { return rooms.Sum(r => r.PlayerCount); } }
	public static int countOfPlayersOnMaster { get { return !offline && connected && currentRoom == null ? 1 : 0; } }
	public static int countOfPlayers { get { return countOfPlayersInRooms + countOfPlayersOnMaster; } }
	public static int countOfRooms { get { return rooms.Count; } }
	public static RoomInfo[] GetRoomList() { return rooms.Where(r => r.IsVisible).ToArray<RoomInfo>(); }

	/// <summary>
	/// Follows Unity's Time.time, unlike PUN, which returns the server-synchronized time.
	/// </summary>
	public static double time { get { return Time.time; } }
	/// <summary>The round trip to the cloud in ms (30 here); a test may set it to try a bad connection.</summary>
	public static int StandInPing = 30;
	/// <summary>
	/// Nothing is measured; PUN's GetPing reports the measured round trip time.
	/// </summary>
	public static int GetPing() { return StandInPing; }
	/// <summary>
	/// Both have empty bodies here; in PUN they ask the server for its timestamp and send queued
	/// commands at once.
	/// </summary>
	public static void FetchServerTimestamp() { }
	public static void SendOutgoingCommands() { }

	// Offline: no server; "connected" at once (OnConnectedToMaster in a later frame), rooms are local to this client.
	public static bool offlineMode
	{
		get { return offline; }
		set
		{
			if (value == offline) return;
			if (value && state != ClientState.PeerCreated && state != ClientState.Disconnected) { Debug.LogError("Can't start OFFLINE mode while connected!"); return; }
			LeaveCurrent();
			offline = value; offlineLobby = false; session++; state = ClientState.PeerCreated;
			if (value) Later(() => Broadcast("OnConnectedToMaster"));
		}
	}

	public static bool ConnectUsingSettings(string version) { return Connect(version); }
	/// <summary>
	/// The region argument is ignored here; PUN connects to that region's master server.
	/// </summary>
	public static bool ConnectToRegion(CloudRegionCode region, string version) { return Connect(version); }

	static bool Connect(string version)
	{
		if (offline) { Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline."); offlineMode = false; }
		if (state != ClientState.PeerCreated && state != ClientState.Disconnected) { Debug.LogWarning("Connect failed: can only connect while disconnected. Current state: " + state); return false; }
		gameVersion = version; state = ClientState.ConnectingToMasterserver; session++;
		Later(() => {
			if (StandInFailConnect) { state = ClientState.Disconnected; Broadcast("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect); Broadcast("OnDisconnectedFromPhoton"); return; }
			state = ClientState.Authenticating;
			localPlayer.UserId = AuthValues != null && !string.IsNullOrEmpty(AuthValues.UserId) ? AuthValues.UserId : Guid.NewGuid().ToString();
			Later(ToMaster);
			Broadcast("OnConnectedToPhoton");
		});
		return true;
	}

	static void ToMaster()
	{
		if (state != ClientState.Authenticating) return;
		if (autoJoinLobby) { state = ClientState.JoinedLobby; Broadcast("OnJoinedLobby"); Broadcast("OnReceivedRoomListUpdate"); }
		else { state = ClientState.ConnectedToMaster; Broadcast("OnConnectedToMaster"); }
	}

	public static void Disconnect()
	{
		if (offline || (state != ClientState.PeerCreated && state != ClientState.Disconnected)) Drop(null);
	}

	/// <summary>A second human joins the room late (a test's hook): the game's OnPhotonPlayerConnected handlers run for it in a
	/// later frame, and what is sent to it alone is kept in its StandInReceived ("viewID method(args)"), as its client would get it.</summary>
	public static PhotonPlayer StandInLateJoiner() { var p = new PhotonPlayer { ID = 2 }; Notify("OnPhotonPlayerConnected", p); return p; }
	// Host hook: the connection breaks (OnConnectionFail(DisconnectCause.DisconnectByServerTimeout), then OnDisconnectedFromPhoton).
	public static void StandInDropConnection() { if (!offline && connected) Drop(DisconnectCause.DisconnectByServerTimeout); }

	static void Drop(object cause)
	{
		bool was = currentRoom != null;
		LeaveCurrent();
		offline = offlineLobby = false; session++; state = ClientState.Disconnected;
		Enqueue(() => { if (was) Broadcast("OnLeftRoom"); if (cause != null) Broadcast("OnConnectionFail", cause); Broadcast("OnDisconnectedFromPhoton"); });
	}

	/// <summary>
	/// typedLobby is ignored here; PUN joins the lobby it names.
	/// </summary>
	public static bool JoinLobby(TypedLobby typedLobby = null)
	{
		if (offline) { if (currentRoom != null) return false; offlineLobby = true; Later(() => Broadcast("OnJoinedLobby")); return true; }
		if (state != ClientState.ConnectedToMaster && state != ClientState.JoinedLobby) { Debug.LogWarning("JoinLobby() failed: not on the master server. State: " + state); return false; }
		Later(() => {
			if (state != ClientState.ConnectedToMaster && state != ClientState.JoinedLobby) return;
			state = ClientState.JoinedLobby; Broadcast("OnJoinedLobby"); Broadcast("OnReceivedRoomListUpdate");
		});
		return true;
	}

	static bool Ready(string op)
	{
		if (currentRoom == null && connectedAndReady) return true;
		Debug.LogError(op + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
		return false;
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
	{
		if (!Ready("CreateRoom")) return false;
		var r = new Room(string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName, roomOptions ?? new RoomOptions()) { ExpectedUsers = expectedUsers };
		if (!offline && rooms.Any(x => x.Name == r.Name)) Fail("OnPhotonCreateRoomFailed", ErrorCode.GameIdAlreadyExists, "A game with the specified id already exist.");
		else Enter(r, true);
		return true;
	}

	public static bool JoinRoom(string roomName, string[] expectedUsers = null)
	{
		if (!Ready("JoinRoom")) return false;
		if (offline) { Enter(new Room(roomName, new RoomOptions()), false); return true; }
		var r = rooms.FirstOrDefault(x => x.Name == roomName);
		if (r == null) Fail("OnPhotonJoinRoomFailed", ErrorCode.GameDoesNotExist, "Game does not exist");
		else TryJoin(r);
		return true;
	}

	public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
	{
		if (!Ready("JoinOrCreateRoom")) return false;
		var r = offline ? null : rooms.FirstOrDefault(x => x.Name == roomName);
		if (r == null) return CreateRoom(roomName, roomOptions, typedLobby);
		TryJoin(r);
		return true;
	}

	// Fails (OnPhotonRandomJoinFailed) unless an open, visible, non-full room has every expected property listed for the lobby with that value.
	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties = null, byte expectedMaxPlayers = 0, MatchmakingMode matchingType = MatchmakingMode.FillRoom, TypedLobby typedLobby = null, string sqlLobbyFilter = null, string[] expectedUsers = null)
	{
		if (!Ready("JoinRandomRoom")) return false;
		if (offline) { Enter(new Room("offline room", new RoomOptions()), true); return true; }
		var fit = rooms.Where(r => r.IsOpen && r.IsVisible && (r.MaxPlayers == 0 || r.PlayerCount < r.MaxPlayers)
			&& (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers)
			&& (expectedCustomRoomProperties == null || expectedCustomRoomProperties.All(kv => r.PropertiesListedInLobby.Contains(kv.Key as string) && Equals(r.CustomProperties[kv.Key], kv.Value)))).ToList();
		if (fit.Count == 0) Fail("OnPhotonRandomJoinFailed", ErrorCode.NoRandomMatchFound, "No match found");
		else Enter(fit[matchingType == MatchmakingMode.RandomMatching ? UnityEngine.Random.Range(0, fit.Count) : 0], false);
		return true;
	}

	static void TryJoin(Room r)
	{
		if (!r.IsOpen) Fail("OnPhotonJoinRoomFailed", ErrorCode.GameClosed, "Game closed");
		else if (r.MaxPlayers > 0 && r.PlayerCount >= r.MaxPlayers) Fail("OnPhotonJoinRoomFailed", ErrorCode.GameFull, "Game full");
		else Enter(r, false);
	}

	static void Fail(string callback, int code, string msg) { Later(() => Broadcast(callback, (object)new object[] { (short)code, msg })); }

	static void Enter(Room r, bool created)
	{
		if (!offline) state = ClientState.Joining;
		Later(() => {
			if (!offline) { state = ClientState.Joined; if (!rooms.Contains(r)) rooms.Add(r); }
			offlineLobby = false; currentRoom = r; localPlayer.ID = ++r.actors; r.players.Add(localPlayer);
			if (created) Broadcast("OnCreatedRoom");
			Broadcast("OnJoinedRoom");
		});
	}

	// Destroys everything instantiated over the network (as leaving does), OnLeftRoom then (online) OnConnectedToMaster in later frames.
	public static bool LeaveRoom(bool becomeInactive = true)
	{
		if (currentRoom == null) { Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one. State: " + connectionStateDetailed); return false; }
		LeaveCurrent();
		if (offline) { Later(() => Broadcast("OnLeftRoom")); return true; }
		state = ClientState.Leaving;
		Later(() => { state = ClientState.Authenticating; Later(ToMaster); Broadcast("OnLeftRoom"); });
		return true;
	}

	static void LeaveCurrent()
	{
		if (currentRoom == null) return;
		foreach (var go in spawned)
			if (go != null) { foreach (var v in go.GetComponentsInChildren<PhotonView>(true)) v.Unregister(); UnityEngine.Object.Destroy(go); }
		spawned.Clear();
		currentRoom.players.Remove(localPlayer);
		if (currentRoom.PlayerCount == 0 && !currentRoom.keep) rooms.Remove(currentRoom);
		currentRoom = null; localPlayer.ID = -1;
	}

	public static bool SetPlayerCustomProperties(Hashtable customProperties)
	{
		if (customProperties == null) { customProperties = new Hashtable(); foreach (var k in localPlayer.CustomProperties.Keys) customProperties[k] = null; }
		localPlayer.SetCustomProperties(customProperties);
		return true;
	}

	// Clones Resources.Load(prefabName); its PhotonViews get fresh ids (1000 * owner + n) before Awake, then OnPhotonInstantiate(PhotonMessageInfo).
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data = null)
	{
		if (currentRoom == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + connectionStateDetailed); return null; }
		return Spawn(prefabName, position, rotation, group, data, localPlayer.ID);
	}

	public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
	{
		if (currentRoom == null || !isMasterClient) { Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client should be in a room and be the master client."); return null; }
		return Spawn(prefabName, position, rotation, group, data, 0);
	}

	static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data, int owner)
	{
		var o = Resources.Load(prefabName);
		var prefab = o as GameObject ?? (o is Component ? ((Component)o).gameObject : null);
		if (prefab == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder."); return null; }
		var pvs = prefab.GetComponentsInChildren<PhotonView>(true);
		var ids = new List<int>();
		foreach (var v in pvs) ids.Add(NewId(owner, ids));
		for (int i = 0; i < pvs.Length; i++) pvs[i].Set(ids[i], owner, group, data);
		GameObject go;
		try { go = UnityEngine.Object.Instantiate(prefab, position, rotation); }
		finally { foreach (var v in pvs) v.Set(0, 0, 0, null); }
		var cvs = go.GetComponentsInChildren<PhotonView>(true);
		for (int i = 0; i < cvs.Length && i < ids.Count; i++) { cvs[i].Set(ids[i], owner, group, data); cvs[i].Register(); }
		spawned.Add(go);
		var info = new PhotonMessageInfo(localPlayer, time, go.GetComponent<PhotonView>());
		foreach (var c in go.GetComponents<MonoBehaviour>())
			foreach (var m in Methods(c.GetType(), "OnPhotonInstantiate"))
				if (m.GetParameters().Length == 1) Call(m, c, new object[] { info });
		return go;
	}

	static int NewId(int owner, List<int> taken)
	{
		int n;
		lastId.TryGetValue(owner, out n);
		for (int i = 0; i < 999; i++)
		{
			n = n % 999 + 1;
			int id = owner * 1000 + n;
			if (PhotonView.Find(id) == null && !taken.Contains(id)) { lastId[owner] = n; return id; }
		}
		throw new InvalidOperationException("No free view id for owner " + owner);
	}

	public static void Destroy(PhotonView targetView) { if (targetView != null) Destroy(targetView.gameObject); }

	public static void Destroy(GameObject targetGo)
	{
		if (targetGo == null) return;
		if (!spawned.Remove(targetGo)) { Debug.LogError("Failed to 'network-remove' GameObject " + targetGo.name + ": it was not instantiated via PhotonNetwork.Instantiate."); return; }
		foreach (var v in targetGo.GetComponentsInChildren<PhotonView>(true)) v.Unregister();
		UnityEngine.Object.Destroy(targetGo);
	}

	// All/AllBuffered/MasterClient/the local player: executed at once; ...ViaServer: next frame; Others reach nobody.
	internal static void Rpc(PhotonView v, string name, PhotonTargets target, PhotonPlayer p, object[] args)
	{
		if (currentRoom == null) { Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + name + "\" gets executed locally only, if at all."); return; }
		if (v.viewID == 0) { Debug.LogError("Illegal view ID:0 method: " + name + " GO:" + v.gameObject.name); return; }
		if (p != null) { if (p == localPlayer) Exec(v, name, args); else p.StandInReceived.Add(v.viewID + " " + name + "(" + string.Join(", ", args ?? new object[0]) + ")"); return; }
		// Buffered targets store nothing here, so a player added later by StandInLateJoiner never
		// receives earlier buffered calls, unlike PUN, where the server replays them to late
		// joiners.
		if (target == PhotonTargets.Others || target == PhotonTargets.OthersBuffered) return;
		if (target == PhotonTargets.AllViaServer || target == PhotonTargets.AllBufferedViaServer) Enqueue(() => { if (v != null && currentRoom != null) Exec(v, name, args); });
		else Exec(v, name, args);
	}

	static void Exec(PhotonView v, string name, object[] args)
	{
		args = args ?? new object[0];
		var info = new PhotonMessageInfo(localPlayer, time, v);
		int found = 0;
		foreach (var c in v.GetComponents<MonoBehaviour>())
			foreach (var m in Methods(c.GetType(), name))
			{
				if (!Attribute.IsDefined(m, typeof(PunRPC))) continue;
				var a = Fit(m.GetParameters(), args, info);
				if (a == null) continue;
				found++;
				var r = Call(m, c, a) as System.Collections.IEnumerator;
				if (r != null) c.StartCoroutine(r);
			}
		if (found == 0)
			Debug.LogError("PhotonView with ID " + v.viewID + " has no method \"" + name + "\" marked with the [PunRPC] property that takes " + args.Length + " argument(s): " + string.Join(",", args.Select(x => x == null ? "null" : x.GetType().Name)));
	}

	static object[] Fit(ParameterInfo[] ps, object[] args, PhotonMessageInfo info)
	{
		int n = args.Length;
		bool withInfo = ps.Length == n + 1 && ps[n].ParameterType == typeof(PhotonMessageInfo);
		if (ps.Length != n && !withInfo) return null;
		var r = new object[ps.Length];
		for (int i = 0; i < n; i++)
		{
			Type t = ps[i].ParameterType; object a = args[i];
			if (a == null ? t.IsValueType : !t.IsInstanceOfType(a))
			{
				bool integral = a is Enum || a is int || a is byte || a is short || a is long;
				if (!integral || !(t.IsEnum || (t.IsPrimitive && a is Enum))) return null;
				a = t.IsEnum ? Enum.ToObject(t, Convert.ToInt64(a)) : Convert.ChangeType(a, t);
			}
			r[i] = a;
		}
		if (withInfo) r[n] = info;
		return r;
	}

	// Every instance method of that name on the type and its bases (private ones too), overrides once.
	internal static MethodInfo[] Methods(Type type, string name)
	{
		MethodInfo[] r;
		if (methods.TryGetValue((type, name), out r)) return r;
		var l = new List<MethodInfo>();
		var seen = new HashSet<MethodInfo>();
		for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (m.Name == name && seen.Add(m.GetBaseDefinition())) l.Add(m);
		return methods[(type, name)] = l.ToArray();
	}

	internal static object Call(MethodInfo m, object target, object[] args)
	{
		try { return m.Invoke(target, args); }
		catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); return null; }
	}

	internal static void Merge(Hashtable into, Hashtable props)
	{
		if (props != null) foreach (var kv in props) { if (kv.Value == null) into.Remove(kv.Key); else into[kv.Key] = kv.Value; }
	}

	internal static void Notify(string callback, object arg) { Enqueue(() => Broadcast(callback, arg)); }

	static void Broadcast(string callback, params object[] args) { EngineLoop.Broadcast(callback, args); }

	static void Enqueue(Action a) { queue.Add(a); EngineLoop.FrameStarted -= Tick; EngineLoop.FrameStarted += Tick; }

	static void Later(Action a) { int s = session; Enqueue(() => { if (s == session) a(); }); }

	// Delivers what was queued before this frame (stops while isMessageQueueRunning is false), then serializes owned views each 1/sendRateOnSerialize s.
	static void Tick()
	{
		for (int n = queue.Count; n > 0 && queue.Count > 0 && isMessageQueueRunning; n--)
		{
			var a = queue[0];
			queue.RemoveAt(0);
			Safe(a);
		}
		if (currentRoom == null || !isMessageQueueRunning || (Time.time < nextSerialize && nextSerialize - Time.time < 1f)) return;
		nextSerialize = Time.time + 1f / sendRateOnSerialize;
		foreach (var v in views.Values.ToList())
			if (v != null && v.isMine && v.gameObject.activeInHierarchy) Safe(v.Serialize);
	}

	static void Safe(Action a) { try { a(); } catch (Exception e) { Debug.LogError(e.ToString()); } }

	// Host hook for tests: an empty room that someone keeps open in the cloud (stays listed when empty).
	public static Room StandInAddRoom(string roomName, RoomOptions options)
	{
		var r = new Room(roomName, options ?? new RoomOptions());
		r.keep = true;
		rooms.Add(r);
		return r;
	}

	// Host hook for tests: back to a fresh, disconnected client and an empty cloud (chat included).
	public static void StandInReset()
	{
		queue.Clear(); views.Clear(); spawned.Clear(); rooms.Clear(); lastId.Clear();
		currentRoom = null; offline = offlineLobby = false; state = ClientState.PeerCreated; session++; nextSerialize = 0f;
		localPlayer = new PhotonPlayer();
		StandInFailConnect = false; StandInPing = 30; isMessageQueueRunning = true; autoJoinLobby = false; gameVersion = null; AuthValues = null;
		ExitGames.Client.Photon.Chat.ChatClient.ResetAll();
	}
}

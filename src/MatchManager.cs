using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

/// <summary>
/// Runs one match: the registered players and bots, their teams, the scoreboard and kills, the
/// countdown to the start (the master fills the match with bots 3 seconds before it ends and then
/// spawns everyone) and the end, which leaves the room for the "Empty" scene and a menu.
/// </summary>
public class MatchManager : Photon.PunBehaviour {
	public static bool isInTutorial;
	static MatchManager instance;
	public GameType gameType;
	List<NetworkedPlayer> players = new List<NetworkedPlayer>();
	List<ScoreboardEntry> scores = new List<ScoreboardEntry>();
	float startTime, fillTime = -1;
	bool started, ended;
	int totalPlayers, totalTeams, map;

	public static MatchManager Instance() {
		return instance;
	}

	/// <summary>Seconds of matchmaking before the start: the server's online or offline length.</summary>
	public static float StartTimerLength() {
		var settings = ServerSideSettings.CurrentSettings();
		return NetworkManagerTorrinex.IsInOfflineMode() ? settings.offlineMatchmakingLength : settings.onlineMatchmakingLength;
	}

	/// <summary>Players still in the current match (0 outside a match), shown to friends.</summary>
	public static int PlayersLeft() {
		return instance != null && !instance.ended ? instance.RemainingPlayers() : 0;
	}

	static object RoomProperty(string key) {
		var r = PhotonNetwork.room;
		return r != null && r.customProperties != null && r.customProperties.ContainsKey(key) ? r.customProperties[key] : null;
	}

	void Awake() {
		instance = this;
		object gameTypeProperty = RoomProperty("gameType"), mapProperty = RoomProperty("map");
		gameType = gameTypeProperty != null ? (GameType)Convert.ToInt32(gameTypeProperty) : GameController.SelectedGameType;
		map = mapProperty != null ? Convert.ToInt32(mapProperty) : LevelManager.HostLevel();
	}

	/// <summary>
	/// Closes the menus and the loading overlay, readies the results for this match, creates the local player and, on the master, the
	/// loot: one hidden default gun per possible player, every loot area and the extra drops.
	/// Tells the HUD the ping once a second (the bad-ping warning).
	/// </summary>
	void Start() {
		startTime = Time.time;
		InvokeRepeating("CheckPing", 1f, 1f);
		if (ConnectionOverlay.Instance() != null) ConnectionOverlay.Instance().HideAll();
		if (MenusManager.Instance() != null) MenusManager.Instance().CloseAllMenus();
		if (MenuMatchOverMP.Instance() != null) MenuMatchOverMP.Instance().ClearDonePopulate();
		Arena arena = Arena.Current();
		arena.Initialize();
		if (!PhotonNetwork.isMasterClient) return;
		var settings = ServerSideSettings.CurrentSettings();
		arena.MakeDefaultGunPickups(settings.MaxPlayers(map, gameType));
		int i = 0;
		while (arena.SpawnAreaLoot(i)) i++;
		for (i = 0; i < settings.extra_numDrops; i++) arena.SpawnExtraLoot();
	}

	void CheckPing() {
		UIManager.Instance().ShowHidePingWarning(PhotonNetwork.GetPing());
	}

	/// <summary>
	/// Counts down (not in the tutorial, which starts at once). The master closes the room and adds
	/// the bots 3 seconds before the end, and at the end, at least a second later so the bots have
	/// their teams and spawn points, starts the match and spawns everyone not yet spawned.
	/// </summary>
	void Update() {
		if (started || ended) return;
		float total = isInTutorial ? 0 : StartTimerLength(), left = Mathf.Max(0, startTime + total - Time.time);
		if (total > 0 && UIManager.Instance() != null) UIManager.Instance().UpdateCountdownTimer(left, total);
		if (!PhotonNetwork.isMasterClient) return;
		if (fillTime < 0 && left <= 3) {
			fillTime = Time.time;
			CloseRoom();
			var settings = ServerSideSettings.CurrentSettings();
			for (int n = Mathf.Min(settings.MaxAiPlayers(map), settings.MaxPlayers(map, gameType) - PhotonNetwork.playerList.Length); n > 0; n--) AIPlayer.Create();
		}
		if (fillTime >= 0 && left <= 0 && Time.time >= fillTime + 1) {
			ForceMatchStarted();
			foreach (var p in players.ToArray()) if (!p.hasSpawned) p.photonView.RPC("DoSpawn", PhotonTargets.All);
		}
	}

	public bool MatchStarted() {
		return started;
	}

	/// <summary>Starts the match here (a spawn did it elsewhere) and fixes the totals.</summary>
	public void ForceMatchStarted() {
		if (started) return;
		started = true;
		totalPlayers = players.Count;
		totalTeams = RemainingTeams();
		Refresh();
	}

	public bool GameHasEnded() {
		return ended;
	}

	public void CloseRoom() {
		if (PhotonNetwork.room == null) return;
		PhotonNetwork.room.IsOpen = false;
		PhotonNetwork.room.IsVisible = false;
	}

	public void EndMatch() {
		Leave(MenuType.MP_MATCH_OVER);
	}

	/// <summary>Leaving before the start goes back to the start menu without results.</summary>
	public void LeaveEarly() {
		Leave(MenuType.START);
	}

	void Leave(MenuType menu) {
		if (ended) return;
		ended = true;
		if (isInTutorial) menu = MenuType.START;
		else if (started) PlayerPrefs.SetInt("hasPlayedFirstGame", 1);
		CleanUp();
		GameController.arMode = false; // the menus are outside AR
		ArSupportWrapper.Instance().StartSession(false);
		PhotonNetwork.LeaveRoom();
		SceneManager.LoadScene("Empty");
		if (MenusManager.Instance() != null) MenusManager.Instance().OpenMenu(menu);
	}

	/// <summary>Removes the players, which outlive scene loads, and the local team.</summary>
	public void CleanUp() {
		foreach (var p in FindObjectsOfType<NetworkedPlayer>()) Destroy(p.gameObject);
		NetworkedPlayer.myTeam = -1;
	}

	int TeamSize() {
		return gameType == GameType.DUO ? 2 : gameType == GameType.SQUAD ? 4 : 1;
	}

	/// <summary>
	/// Registers a player. Its own client puts a human on everyone's scoreboard; the master gives it
	/// the first team that still has room.
	/// </summary>
	public void AddNetworkedPlayer(NetworkedPlayer player) {
		if (player == null || players.Contains(player)) return;
		players.Add(player);
		if (player.photonView.isMine && player.AiPhotonViewId() < 0) {
			photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, 0, PhotonNetwork.player, -1, player.teamId, 0, 0);
		}
		if (PhotonNetwork.isMasterClient && !player.HasTeam()) {
			int team = 0;
			while (players.FindAll(p => p.teamId == team).Count >= TeamSize()) team++;
			player.teamId = team;
			player.photonView.RPC("AssignTeam", PhotonTargets.All, team);
		}
		Refresh();
	}

	/// <summary>A player who died or went away is out: its scoreboard line gets its placement.</summary>
	public void RemoveNetworkedPlayer(NetworkedPlayer player) {
		players.Remove(player);
		ScoreboardEntry e = EntryOf(player);
		if (e != null && e.deaths == 0) {
			e.placement = ScoresList().Count;
			e.deaths++;
		}
		Refresh();
	}

	/// <summary>A bot that leaves before the start is taken off the scoreboard.</summary>
	public void OnAILeft(AIPlayer ai) {
		if (!started) scores.Remove(EntryOf(ai));
	}

	public List<NetworkedPlayer> NetworkedPlayers() {
		return players;
	}

	public int TotalPlayers() {
		return started ? totalPlayers : players.Count;
	}

	public int RemainingPlayers() {
		return players.Count;
	}

	public int Totalteams() {
		return started ? totalTeams : RemainingTeams();
	}

	public int RemainingTeams() {
		return Teams(-1);
	}

	// Distinct teams among the players, leaving one team out; a player without a team counts alone.
	int Teams(int except) {
		var teams = new List<int>();
		int alone = 0;
		foreach (var p in players) {
			if (p.teamId < 0) alone++;
			else if (p.teamId != except && !teams.Contains(p.teamId)) teams.Add(p.teamId);
		}
		return alone + teams.Count;
	}

	/// <summary>
	/// After the local player died in a team game: once no teammate is alive, shows the team's place
	/// (one behind the teams still standing) and ends the match 3 seconds later.
	/// </summary>
	public void WaitForTeamToDie(List<NetworkedPlayer> teammates) {
		StartCoroutine(TeamDeath(teammates));
	}

	IEnumerator TeamDeath(List<NetworkedPlayer> teammates) {
		while (teammates.Exists(p => p != null && p.IsAlive())) yield return new WaitForSeconds(0.5f);
		if (ended) yield break;
		UIManager.Instance().CoverScreen();
		MenuMatchOverMP.Instance().Populate(Teams(NetworkedPlayer.myTeam) + 1, Totalteams());
		yield return new WaitForSeconds(3f);
		EndMatch();
	}

	public List<AIPlayer> AITeammates(AIPlayer ai) {
		var mates = new List<AIPlayer>();
		foreach (var p in players) if (p is AIPlayer && p != ai && p.IsTeammate(ai)) mates.Add((AIPlayer)p);
		return mates;
	}

	public NetworkedPlayer GetNearestEnemy(AIPlayer ai) {
		NetworkedPlayer nearest = null;
		float best = float.MaxValue;
		foreach (var p in players) {
			if (p == null || p == ai || !p.IsAlive() || p.IsTeammate(ai)) continue;
			float sqrDistance = (p.transform.position - ai.transform.position).sqrMagnitude;
			if (sqrDistance < best) {
				best = sqrDistance;
				nearest = p;
			}
		}
		return nearest;
	}

	/// <summary>On the master, a bot given a team spawns beside its team's human.</summary>
	public void PlaceAINearHumanTeammate(NetworkedPlayer ai) {
		NetworkedPlayer human = players.Find(p => p.AiPhotonViewId() < 0 && p.IsTeammate(ai));
		if (human != null) PlaceNear(ai, human);
	}

	/// <summary>On the master, the bots of a human's team follow that human's chosen spawn.</summary>
	public void InformAIsOfSpawnChange(NetworkedPlayer human) {
		if (human == null) return;
		foreach (var p in players) if (p is AIPlayer && p.IsTeammate(human)) PlaceNear(p, human);
	}

	void PlaceNear(NetworkedPlayer ai, NetworkedPlayer human) {
		Vector3 pos = human.nextSpawnPosition;
		if (!PhotonNetwork.isMasterClient || ai.hasSpawned || pos == Vector3.zero) return;
		NavMeshHit hit;
		Vector3 near = pos + Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * Vector3.forward * 2f;
		ai.SetSpawnPosition(NavMeshHandler.SamplePosition(near, out hit, 5f, E_NAV_GROUP.SMALL) ? hit.position : pos);
	}

	ScoreboardEntry Entry(PhotonPlayer player, int aiPhotonViewId) {
		return scores.Find(e => aiPhotonViewId >= 0 ? e.aiPhotonViewId == aiPhotonViewId : e.aiPhotonViewId < 0 && e.player == player);
	}

	ScoreboardEntry EntryOf(NetworkedPlayer p) {
		return Entry(p.photonView.owner, p.AiPhotonViewId());
	}

	/// <summary>The lines of everyone still in the match, with the teams they have now.</summary>
	public List<ScoreboardEntry> ScoresList() {
		foreach (var p in players) {
			ScoreboardEntry e = EntryOf(p);
			if (e != null) e.team = p.teamId;
		}
		return scores.FindAll(e => e.deaths == 0);
	}

	public bool MyScore(out ScoreboardEntry score) {
		score = Entry(PhotonNetwork.player, -1);
		return score != null;
	}

	void Refresh() {
		if (!ended && UIManager.Instance() != null) UIManager.Instance().RefreshPlayerList(ScoresList());
	}

	string Name(PhotonPlayer player, int aiPhotonViewId) {
		PhotonView view = aiPhotonViewId >= 0 ? PhotonView.Find(aiPhotonViewId) : null;
		return view != null ? view.gameObject.name : player != null ? player.NickName : string.Empty;
	}

	NetworkedPlayer PlayerOf(int viewId) {
		PhotonView view = PhotonView.Find(viewId);
		return view != null ? view.GetComponent<NetworkedPlayer>() : null;
	}

	// The bots on "of"'s team hear who attacked it, or whom it attacks.
	void InformTeam(NetworkedPlayer of, NetworkedPlayer attacker, NetworkedPlayer target) {
		if (of == null) return;
		foreach (var p in players) {
			AIPlayer mate = p as AIPlayer;
			if (mate == null || mate == of || !mate.IsTeammate(of)) continue;
			if (attacker != null) mate.InformOfAttackedTeammate(attacker);
			if (target != null) mate.InformOfAttackingTeammate(target);
		}
	}

	/// <summary>Adds a line or overwrites its stats; the master sends every line to a newcomer.</summary>
	[PunRPC]
	void UpdateMatchScoreboard(int kills, PhotonPlayer player, int aiPhotonViewId, int team, int deaths, int placement) {
		ScoreboardEntry e = Entry(player, aiPhotonViewId);
		if (e == null) scores.Add(e = new ScoreboardEntry { player = player, aiPhotonViewId = aiPhotonViewId });
		e.kills = kills;
		e.team = team;
		e.deaths = deaths;
		e.placement = placement;
		Refresh();
	}

	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
		if (!PhotonNetwork.isMasterClient) return;
		foreach (var e in scores) photonView.RPC("UpdateMatchScoreboard", newPlayer, e.kills, e.player, e.aiPhotonViewId, e.team, e.deaths, e.placement);
	}

	[PunRPC]
	void ReportKill(PhotonPlayer victor, int victorAiViewId, PhotonPlayer victim, int victimAiViewId, int reason) {
		ScoreboardEntry e = Entry(victor, victorAiViewId);
		if (e != null && e != Entry(victim, victimAiViewId)) e.kills++;
		if (UIManager.Instance() != null) UIManager.Instance().ReportKill(Name(victor, victorAiViewId), Name(victim, victimAiViewId));
		Refresh();
	}

	[PunRPC]
	void ReportBoundsDeath(PhotonPlayer player, int aiViewId) {
		if (UIManager.Instance() != null) UIManager.Instance().ReportBoundsDeath(Name(player, aiViewId));
	}

	/// <summary>On the master: a player was hit; its bot teammates turn on the attacker, the attacker's on it.</summary>
	[PunRPC]
	void ReportHit(int viewId, int hittingPlayerId) {
		NetworkedPlayer victim = PlayerOf(viewId), attacker = PlayerOf(hittingPlayerId);
		InformTeam(victim, attacker, null);
		InformTeam(attacker, null, victim);
	}

	/// <summary>On the master: a bot picked a target; its bot teammates join in.</summary>
	[PunRPC]
	void ReportTarget(int aiViewId, int targetViewId) {
		InformTeam(PlayerOf(aiViewId), null, PlayerOf(targetViewId));
	}
}

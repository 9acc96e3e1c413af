/*
 * Runs the in-match HUD for a Photon-networked match. Awake stores the single instance that other
 * code reaches through Instance(). It switches the camera among living teammates after the local
 * player's death, colours teammate markers, and drives the pre-match countdown panel. It also
 * decides from scoreboard refreshes when the match is over, and forwards pickups, ammo and mount
 * state to their UI slots. Spectating keeps its state in spectateMates and curSpectateMate.
 * Spectate(List) must run before SpectateNext, SpectatePrev or Spectate(player), since each reads
 * spectateMates. Update polls that state once a second.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Photon;

/// <summary>
/// Deriving from PunBehaviour lets the PunRPC methods below be invoked by RPCs sent through this
/// object's PhotonView.
/// </summary>
public class UIManager : PunBehaviour
{
	//Spectating
	#region Spectating

	[SerializeField]
	private CanvasGroup spectateGroup;
	[SerializeField]
	private Text spectateText;

	[SerializeField]
	private GameObject[] spectateButtons;

	/// <summary>
	/// The teammate the camera follows now; when it is null or dead, SpectateNext and SpectatePrev
	/// step from the first living teammate instead.
	/// </summary>
	NetworkedPlayer curSpectateMate;

	/// <summary>
	/// Scratch list that SpectatePrev and SpectateNext clear and refill on every call with the
	/// non-null, alive members of spectateMates.
	/// </summary>
	List<NetworkedPlayer> livingTeammates = new List<NetworkedPlayer>();
	/// <summary>
	/// Steps back one place in the living list and wraps around. For living [A,B,C] with B current,
	/// index 1 gives (1-1+3)%3 = 0, so A; with A current it wraps to C. With no living teammates
	/// the second loop never runs and the target stays unchanged.
	/// </summary>
	public void SpectatePrev() 
	{
		livingTeammates.Clear();
		for( int i = 0; i < spectateMates.Count; ++i ) {
			if( spectateMates[i] != null && spectateMates[i].IsAlive() )
			{
				livingTeammates.Add(spectateMates[i]);
			}
		}

		for( int i = 0; i < livingTeammates.Count; ++i )
		{
			// When the current target is missing or dead, this matches on the first pass, so Prev
			// lands on the last living teammate and Next on the second one.
			if( curSpectateMate == null || !curSpectateMate.IsAlive() || livingTeammates[i] == curSpectateMate )
			{
				// Adding Count keeps the left operand non-negative, because C# % returns a
				// negative result for a negative dividend.
				Spectate(livingTeammates[( i - 1 + livingTeammates.Count ) % livingTeammates.Count]);
				break;
			}
		}
	}

	/// <summary>
	/// Same as SpectatePrev but one place forward. For living [A,B,C] with C current, index 2 gives
	/// (2+1)%3 = 0, so A. With one living teammate, (0+1)%1 = 0 re-selects that same player.
	/// </summary>
	public void SpectateNext()
	{
		livingTeammates.Clear();
		for( int i = 0; i < spectateMates.Count; ++i ) {
			if( spectateMates[i] != null && spectateMates[i].IsAlive() )
			{
				livingTeammates.Add(spectateMates[i]);
			}
		}

		for( int i = 0; i < livingTeammates.Count; ++i )
		{
			if( curSpectateMate == null || !curSpectateMate.IsAlive() || livingTeammates[i] == curSpectateMate )
			{
				Spectate(livingTeammates[( i + 1 ) % livingTeammates.Count]);
				break;
			}
		}
	}

	/// <summary>
	/// The full teammate list, which may hold nulls and dead players, set by Spectate(List); while
	/// it is null, Update skips its spectate polling.
	/// </summary>
	List<NetworkedPlayer> spectateMates;
	/// <summary>
	/// Time.time after which Update next recounts living teammates; starting at 0 means the first
	/// check runs on the first frame after spectating begins.
	/// </summary>
	float nextButtonCheck;
	/// <summary>
	/// Hides the gameplay HUD and keeps the list for later cycling, then follows the first non-null
	/// living teammate. If none is alive, no target is chosen and the spectate panel is not shown
	/// here, though Update keeps polling.
	/// </summary>
	public void Spectate(List<NetworkedPlayer> teammates) 
	{
		gameplayGroup.alpha = 0;
		gameplayGroup.gameObject.SetActive(false);

		spectateMates = teammates;
		for( int i = 0; i < teammates.Count; ++i )
		{
			//spectate the first missionmate that's alive
			if( teammates[i] != null && teammates[i].IsAlive() )
			{
				Spectate(teammates[i]);
				break;
			}
		}
	}

	/// <summary>
	/// Sets the camera target and observer to the given player. If that player is an AIPlayer with
	/// a view, it sends MarkSpectated to all clients. The cycle buttons are hidden when one or no
	/// teammate is alive; this method never re-shows them, which Update does later.
	/// </summary>
	public void Spectate(NetworkedPlayer player )
	{
		if( player == null ) return;

		if( player is AIPlayer && player.photonView != null )
		{
			player.photonView.RPC("MarkSpectated",PhotonTargets.All);
		}

		curSpectateMate = player;

		FollowPlayer.Instance().SetPlayer(player);
		NetworkedPlayer.SetObserver(player);

		spectateGroup.alpha = 1f;
		spectateGroup.gameObject.SetActive(true);

		// Counts living teammates to decide whether there is anyone else to cycle to.
		int count = 0;
		foreach (NetworkedPlayer p in spectateMates)
		{
			if(p != null && p.IsAlive())
			{
				count++;
			}
		}

		if(count <= 1)
		{
			foreach (GameObject b in spectateButtons)
			{
				b.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Once per second while spectating, this syncs the cycle buttons with the living count and
	/// moves off a target that has died.
	/// </summary>
	void Update()
	{
		// The inner if is the only statement of this outer if, so both conditions must hold for
		// the block to run.
		if(spectateMates != null)
		if( Time.time > nextButtonCheck )
		{
			int count = 0;
			foreach (NetworkedPlayer p in spectateMates)
			{
				if(p != null && p.IsAlive())
				{
					count++;
				}
			}

			if(count <= 1)
			{
				foreach (GameObject b in spectateButtons)
				{
					b.SetActive(false);
				}
			}
			else
			{
				foreach (GameObject b in spectateButtons)
				{
					b.SetActive(true);
				}
			}

			if(curSpectateMate == null || !curSpectateMate.IsAlive())
			{
				// With a dead current target, SpectateNext picks the second living teammate, or
				// the only one when count is 1; with count 0 the camera stays put.
				if(count > 0)
				SpectateNext();
			}

			// Throttles the recount to one per second of game time.
			nextButtonCheck = Time.time + 1;
		}
	}

	#endregion

	//Teammates
	#region Teammates

	[SerializeField]
	private Color[] teammateIconColors;
	[HideInInspector]
	private Color teammateNameColor = new Color32( 204, 255, 255, 255 );
	[HideInInspector]
	private Color teammateDeadColor = Color.grey;

	public void HideTeamSpawn( int index )
	{
		SpawnSelector.Instance.HideMarker(index);
	}

	public void ShowTeamSpawn( int index, Vector3 position, string playerName )
	{
		// Markers past the end of teammateIconColors fall back to grey, e.g. index 4 with four
		// colours.
		SpawnSelector.Instance.SetMarker( index, position, ( index < teammateIconColors.Length ) ? teammateIconColors[index] : Color.grey, playerName );
	}

	/// <summary>
	/// Does nothing in FFA. For each non-null teammate, index i selects the same colour, or grey
	/// past the array, for the health bar, the edge marker and, for the local player, the main
	/// spawn marker. The minimap then gets the whole list and colour array. Each teammate must
	/// carry a HealthBar in its children.
	/// </summary>
	public void PopulateTeammateUI( List<NetworkedPlayer> teammates )
	{
		if( MatchManager.Instance().gameType == GameType.FFA ) return;

		if( TeammateList.Instance != null )
		{
			TeammateList.Instance.Populate(teammates, teammateIconColors, teammateNameColor, teammateDeadColor);
		}

		for( int i = 0; i < teammates.Count; ++i )
		{
			if( teammates[i] != null )
			{
				// The displayed team number is 1-based: index 0 shows as 1.
				teammates[i].GetComponentInChildren<HealthBar>().MarkAsTeamMember(i + 1, ( i < teammateIconColors.Length ) ? teammateIconColors[i] : Color.grey);
				if( teammates[i] == NetworkedPlayer.myPlayer )
				{
					SpawnSelector.Instance.SetMainMarkerColor( ( i < teammateIconColors.Length ) ? teammateIconColors[i] : Color.grey, NetworkedPlayer.myPlayer.name );
				}

				EdgeMarkerController.Instance.SetUp(teammates[i], i, ( i < teammateIconColors.Length ) ? teammateIconColors[i] : Color.grey);
			}
		}
		MiniMap.Instance().SetTeammates( teammates, teammateIconColors );
	}


	#endregion

	#region Minimap

	/// <summary>
	/// Plays only the menu switch sound; no minimap state is touched here.
	/// </summary>
	public void ShowHideMiniMap()
	{
		SoundManager.PlaySound2D( GameSound.Menu_Switch, 1f );
	}

	#endregion

	#region Panels

	[SerializeField]
	private GameObject gameplayUI;

	public void ShowGameplayUI()
	{
		gameplayUI.SetActive(true);
	}

	public void HideGameplayUI()
	{
		gameplayUI.SetActive(false);
	}


	[SerializeField]
	private GameObject gameUI;

	public void ShowGameUI()
	{
		if(gameUI != null)
			gameUI.SetActive(true);
	}

	public void HideGameUI()
	{
		if(gameUI != null)
			gameUI.SetActive(false);
	}

	/// <summary>
	/// Shows the failure notice only outside tutorials, but ends the match after five seconds in
	/// every case.
	/// </summary>
	public void OnConnectionFail()
	{
		if(TutorialManager.Current() == null)
		{
			connectionFailureObj.SetActive(true);
		}

		StartCoroutine(WaitThenQuit(5f));
	}

	IEnumerator WaitThenQuit(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		MatchManager.Instance().EndMatch();
	}

	[SerializeField]
	private GameObject connectionFailureObj;
	[SerializeField]
	private GameObject badPingObj;

	/// <summary>
	/// Does nothing without a warning object or during a tutorial. Otherwise the warning shows only
	/// for a spawned local player with ping above 350: 351 shows it, while 350 or an unspawned
	/// player hides it.
	/// </summary>
	public void ShowHidePingWarning(int ping)
	{
		if(badPingObj == null || TutorialManager.Current() != null) return;

		if(NetworkedPlayer.myPlayer != null && NetworkedPlayer.myPlayer.hasSpawned && ping > 350)
		{
			badPingObj.SetActive(true);
		}
		else
		{
			badPingObj.SetActive(false);
		}
	}

	#endregion

	/// <summary>
	/// Reset in Awake and whenever the countdown value drops in UpdateCountdownTimer, so it records
	/// when the countdown last advanced.
	/// </summary>
	public static float lastMatchmakingChange = 0;
	[SerializeField]
	private Text playerCountRemaining;
	[SerializeField]
	private Image xpBarFill;
	[SerializeField]
	private Text nextLevelText;
	[SerializeField]
	private Animator xpBarAnimator;
	[SerializeField]
	private Text killReportProto;

	[SerializeField]
	private GameObject startPanel;
	[SerializeField]
	private Image startProgressBar;
	[SerializeField]
	private Text countDownTimer;

	[SerializeField]
	private GameObject countDown;

	[SerializeField]
	private RectTransform mapScale;

	[SerializeField]
	private RectTransform clouds;
	[SerializeField]
	private CanvasGroup whiteOut;

	[SerializeField]
	private GameObject battleHeader;
	[SerializeField]
	private AnimationCurve progressCurve;

	[SerializeField]
	private GameObject onlineLoadingMessage;
	[SerializeField]
	private GameObject offlineLoadingMessage;

	private int xpLevel;

	/// <summary>
	/// Assigned in Awake, so Instance() returns null before then, and the most recently awakened
	/// UIManager replaces any earlier one.
	/// </summary>
	private static UIManager instance;

	[SerializeField]
	private CanvasGroup screenCover;

	public static UIManager Instance()
	{
		return instance;
	}

	private const float killReportDuration = 2;
	private const float killReportSpacing = 40;
	private const float killReportSpeed = 10;

	[SerializeField]
	private WeaponSlot pistolSlot;
	[SerializeField]
	private WeaponSlot smgSlot;
	[SerializeField]
	private WeaponSlot shotgunSlot;
	[SerializeField]
	private WeaponSlot rifleSlot;
		
	[SerializeField]
	private ClothingSlot headSlot;
	[SerializeField]
	private ClothingSlot faceSlot;
	[SerializeField]
	private ClothingSlot bodySlot;
	[SerializeField]
	private ClothingSlot legSlot;
	[SerializeField]
	private ClothingSlot footSlot;
		
	[SerializeField]
	private HealthSlot healthSlot;

	[SerializeField]
	private GameObject pistolHighlight;
	[SerializeField]
	private GameObject smgHighlight;
	[SerializeField]
	private GameObject shotgunHighlight;
	[SerializeField]
	private GameObject rifleHighlight;

	[SerializeField]
	private ClothingSlot backpackSlot;

	void Awake()
	{
		lastMatchmakingChange = Time.time;
		instance = this;
		// Activated here so the pre-match countdown panel is visible until HideStartPanel runs.
		startPanel.SetActive(true);
	}

	void Start()
	{
		// Needs an object tagged UICamera with a Camera in its children, or this line throws.
		Camera uiCamera = GameObject.FindGameObjectWithTag("UICamera").GetComponentInChildren<Camera>();
		Canvas canvas = GetComponentInChildren<Canvas>();
		canvas.worldCamera = uiCamera;

		SoundManager.PlaySound2D( GameSound.Menu_TitleShotgun, 1f );

		xpLevel = 0;

		// Only the message that matches the network mode stays active.
		if(NetworkManagerTorrinex.IsInOfflineMode())
		{
			onlineLoadingMessage.SetActive(false);
		}
		else
		{
			offlineLoadingMessage.SetActive(false);
		}
	}

	public void ChangeLevelText()
	{
		nextLevelText.text = xpLevel.ToString();
	}

	public class TopDog
	{
		public PhotonPlayer photonPlayer;
		public int aiPhotonViewId;
	}

	/// <summary>
	/// Updates the remaining-player text and, once the match has started, ends it when one side is
	/// left. Before start, both counts equal the scoreboard size. After start, a scoreboard larger
	/// than TotalPlayers is capped, e.g. 22 entries against 20 shows 20. Populate gets 1 for a
	/// local win and 2 otherwise, the slot EndGameButtonClicked fills with the remaining count.
	/// </summary>
	public void RefreshPlayerList( List<ScoreboardEntry> scores )
	{
		int totalPlayers = MatchManager.Instance().TotalPlayers();
		int totalTeams = MatchManager.Instance().Totalteams();

		int curPlayers = scores.Count;

		if( curPlayers > totalPlayers )
		{
			curPlayers = totalPlayers;
		}

		if( !MatchManager.Instance().MatchStarted() )
		{
			totalPlayers = scores.Count;
			curPlayers = scores.Count;
		}

		playerCountRemaining.text = Localizer.String("gr_53", true, curPlayers.ToString());

		if( MatchManager.Instance().MatchStarted() )
		{
			if(MatchManager.Instance().gameType == GameType.FFA)
			{
				if(MatchManager.Instance().MatchStarted() && curPlayers <= 1)
				{
					// Rank 1 only when the lone entry is the local PhotonPlayer with a negative
					// aiPhotonViewId; any other lone survivor, or an empty list, gives 2.
					if(scores.Count == 1 && scores[0].player == PhotonNetwork.player && scores[0].aiPhotonViewId < 0 )
					{
						MenuMatchOverMP.Instance().Populate( 1, totalPlayers );
					}
					else
					{
						MenuMatchOverMP.Instance().Populate( 2, totalPlayers );
					}


					if( !MatchManager.Instance().GameHasEnded() )
					{
						// GameHasEnded guards against starting the end sequence after the match is
						// already over.
						StartCoroutine( WaitThenEndGame(3f) );
					}
				}
			}
			else
			{

				// Distinct non-negative team ids among the entries; entries with a negative team
				// never count as a surviving team.
				List<int> teams = new List<int>();

				foreach(ScoreboardEntry e in scores)
				{
					if(e.team >= 0)
					{
						if(!teams.Contains(e.team))
						teams.Add(e.team);
					}
				}

				// For entry teams [2,2,-1,2], only team 2 survives; if myTeam is 2 the result is
				// 1. An empty scoreboard also reaches this branch, with zero teams.
				if(teams.Count <= 1)
				{						
					if(NetworkedPlayer.myTeam >= 0 && teams.Contains(NetworkedPlayer.myTeam))
					{
						MenuMatchOverMP.Instance().Populate(1, totalTeams);
					}
					else
					{
						MenuMatchOverMP.Instance().Populate(2, totalTeams);
					}
					if( !MatchManager.Instance().GameHasEnded() )
					{
						StartCoroutine(WaitThenEndGame(3f));
					}
				}
			}
		}
	}

	IEnumerator WaitThenEndMatch(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		MatchManager.Instance().EndMatch();
	}

	/// <summary>
	/// Remote clients call these through RPCs to add a line to the kill feed.
	/// </summary>
	[PunRPC]
	public void ReportKill( string killerName, string killeeName )
	{
		deathMessageQueue.Enqueue( killerName, killeeName );
	}
	[PunRPC]
	public void ReportBoundsDeath( string playerName )
	{
		deathMessageQueue.EnqueueBoundsDeath( playerName );
	}

	/// <summary>
	/// Before the match starts, this just leaves early, and in a tutorial it quits the tutorial.
	/// Otherwise it covers the screen, shows results with the current remaining counts, and kills a
	/// living local player on all clients. It then ends the match after two seconds.
	/// </summary>
	public void EndGameButtonClicked()
	{
		if(!MatchManager.Instance().MatchStarted())
		{
			MatchManager.Instance().LeaveEarly();
		}
		else
		{
			if(TutorialManager.Current() != null)
			{
				TutorialManager.Current().QuitTutorial(false);
			}
			else
			{
				CoverScreen();
				if(MatchManager.Instance().gameType == GameType.FFA)
				{
					MenuMatchOverMP.Instance().Populate( MatchManager.Instance().RemainingPlayers(), MatchManager.Instance().TotalPlayers() );
				}
				else
				{
					MenuMatchOverMP.Instance().Populate( MatchManager.Instance().RemainingTeams(), MatchManager.Instance().Totalteams() );
				}

				//quitting should result in your death
				if(NetworkedPlayer.myPlayer != null && NetworkedPlayer.myPlayer.IsAlive())
					NetworkedPlayer.myPlayer.photonView.RPC("Die", PhotonTargets.All, Vector3.up, 0f);

				StartCoroutine( WaitThenEndGame(2f) );
			}
		}
	}

	/// <summary>
	/// The gameplay UI hides at once, before the wait, not after it.
	/// </summary>
	IEnumerator WaitThenEndGame(float waitTime)
	{
		Instance().HideGameplayUI();
		yield return new WaitForSeconds(waitTime);
		MatchManager.Instance().EndMatch();
	}

	[SerializeField]
	private DeathMessageQueue deathMessageQueue;

	[SerializeField]
	private Text healthText;
	[SerializeField]
	private Text grenadeText;

	[SerializeField]
	private MessageQueue messageQueue;

	[SerializeField]
	private Animator miniMapAnimator;
	[SerializeField]
	private CanvasGroup gameplayGroup;

	float lastTime;

	[PunRPC]
	protected void PostMessage( string messageId, string replacementText, float messageDuration )
	{
		// The replacement text is substituted into the localized string for messageId.
		messageQueue.Enqueue( Localizer.String(messageId, false, replacementText), messageDuration );
	}

	bool stoppedMusic;

	int lastSeconds = -1;
	bool first = true;
	/// <summary>
	/// The last whole second that beeped, so each second beeps once even though
	/// UpdateCountdownTimer runs many times within it.
	/// </summary>
	int lastTimeInt;
	
	List<int> remainingTeams = new List<int>();


	/// <summary>
	/// Takes the seconds left and the full countdown length. The progress bar fills along
	/// progressCurve and reaches full at 10 seconds left: with totalTime 60 and time 35, 1 - 25/50
	/// = 0.5 is fed to the curve. Clouds slide diagonally by up to 300 units, to (-150,150) at time
	/// 30 of 60.
	/// </summary>
	public void UpdateCountdownTimer( float time, float totalTime )
	{
		// The countdown time that passed since the previous call; the white fade is scaled by it.
		float updateTime = lastTime - time;
		if( time < lastTime )
		{
			lastMatchmakingChange = Time.time;
		}

		lastTime = time;

		//this can be null if tutorial unloaded
		if(startProgressBar == null)
		{			
			return;
		}
		
		if(clouds == null)
		{
			return;
		}

		// A non-positive total means there is no countdown, so the bar shows full and the clouds
		// jump to their end position.
		if(totalTime <= 0)
		{
			startProgressBar.fillAmount = 1;

			clouds.anchoredPosition = new Vector2(-550, 550);
		}
		else
		{
			startProgressBar.fillAmount = progressCurve.Evaluate( 1 - (time - 10) / (totalTime - 10) );
			float cloudPosition = Mathf.Lerp(0, 300, 1 - (time / totalTime));
			clouds.localPosition = new Vector2(-1 * cloudPosition, cloudPosition);
		}

		// CeilToInt rounds partial seconds up: 9.2 shows 10, and 10.01 gives 11, which keeps the
		// number hidden.
		int seconds = Mathf.CeilToInt(time);

		if(seconds <= 10)
		{
			startProgressBar.fillAmount = 1;

			countDown.SetActive(true);
			countDownTimer.text = seconds.ToString();

			// The first beep at 9 or below also stops the menu music, once per start panel; no
			// beep plays at 0.
			if(seconds != lastTimeInt && seconds != 0)
			{
				SoundManager.PlaySound2D( GameSound.Tutorial_LongBeep, 1f );
				lastTimeInt = seconds;
				if(!stoppedMusic && seconds <= 9)
				{
					SoundManager.StopMenuMusic();
					stoppedMusic = true;
				}
			}

			if(time <= 2.5f)
			whiteOut.alpha += updateTime * 0.45f;
		}
		else
		{
			countDown.SetActive(false);
		}
	}
	
	/// <summary>
	/// The activeSelf guard makes repeat calls no-ops. It re-arms the music stop and clears the
	/// fade, and puts the bar and clouds back to their starting state.
	/// </summary>
	public void HideStartPanel()
	{
		if(startPanel == null || !startPanel.gameObject.activeSelf) return;

		startPanel.gameObject.SetActive(false);

		stoppedMusic = false;
		whiteOut.alpha = 0;

		battleHeader.SetActive(true);

		SoundManager.PlaySound2D( GameSound.Gameplay_StartStinger, 0.05f );

		AnalyticsManager.CustomEvent("StartedMatch",null);
		if(startProgressBar != null)
		{
			startProgressBar.fillAmount = 0;
		}
		if(clouds != null)
		{
			clouds.anchoredPosition = new Vector2(0,0);
		}
	}

	NetworkedPlayer topDogPlayer;
	PhotonPlayer topDogOwner;
	int topDogAiPhotonViewId;

	/// <summary>
	/// Skipped in AR mode. The CameraShake on this object is fetched on first use and cached;
	/// without one, nothing happens.
	/// </summary>
	public void ShakeCamera( float strength, float duration)
	{
		if(GameController.arMode) return;

		if(cameraShake == null)
			cameraShake = GetComponent<CameraShake>();

		if(cameraShake != null)
		cameraShake.Shake(strength,duration);
	}

	CameraShake cameraShake;

	public void CoverScreen()
	{
		StartCoroutine(coverScreen());
	}

	/// <summary>
	/// Each frame closes 2×deltaTime of the remaining gap to full opacity, about 3.3% per frame at
	/// 60 fps. The loop stops only when alpha compares exactly equal to 1f.
	/// </summary>
	IEnumerator coverScreen()
	{
		screenCover.gameObject.SetActive(true);
		while( screenCover.alpha != 1f )
		{
			screenCover.alpha = Mathf.Lerp( screenCover.alpha, 1f, 2 * Time.deltaTime );
			yield return new WaitForEndOfFrame();
		}
	}

	public void UncoverScreen()
	{
		StartCoroutine(KeepScreenUncovered(1f));
	}

	/// <summary>
	/// For one second this deactivates the cover every frame, so anything that re-enables it within
	/// that window is undone. Alpha is left as it was.
	/// </summary>
	IEnumerator KeepScreenUncovered(float duration)
	{
		float endTime = Time.time + duration;
		while(Time.time < endTime)
		{
			if(screenCover.gameObject.activeSelf)
			{
				screenCover.gameObject.SetActive(false);
			}
			yield return new WaitForEndOfFrame();
		}
	}

	public void GunButtonPressed( int gunType )
	{
		if( NetworkedPlayer.myPlayer != null )
		{
			// The int from the UI button is cast straight to Weapon.Type, so buttons must pass
			// that enum's numeric values.
			NetworkedPlayer.myPlayer.SwitchToGun((Weapon.Type)gunType);
		}
	}

	public void EmoteButtonPressed()
	{
		if( NetworkedPlayer.myPlayer != null )
		{
			NetworkedPlayer.myPlayer.photonView.RPC("DoEmote", PhotonTargets.All, GameController.selectedEmoteType);
		}
	}

	/// <summary>
	/// Fills the slot that matches the weapon type. Mission credit is given only for a weapon not
	/// already carried that is not the default descriptor, so re-picking or the starting weapon
	/// earns nothing. A type with no case keeps the EQUIP_PISTOL goal and fills no slot.
	/// </summary>
	public void DidGetWeapon( Weapon.WeaponDescriptor withDescriptor, bool alreadyCarrying, bool equip )
	{
		MissionGoal goal = MissionGoal.EQUIP_PISTOL;
		switch( withDescriptor.type )
		{
		case Weapon.Type.MELEE:
			pistolSlot.Populate( withDescriptor, alreadyCarrying );
			goal = MissionGoal.EQUIP_PISTOL;
			break;
		case Weapon.Type.LIGHT:
			smgSlot.Populate( withDescriptor, alreadyCarrying);
			goal = MissionGoal.EQUIP_SMG;
			break;
		case Weapon.Type.MEDIUM:
			shotgunSlot.Populate( withDescriptor, alreadyCarrying );
			goal = MissionGoal.EQUIP_SHOTGUN;
			break;
		case Weapon.Type.HEAVY:
			rifleSlot.Populate( withDescriptor, alreadyCarrying );
			goal = MissionGoal.EQUIP_RIFLE;
			break;
		}

		if(!alreadyCarrying && withDescriptor != Weapon.defaultDescriptor)
		{
			MissionsManager.Instance().EquippedItem( goal, withDescriptor.rarity, withDescriptor.worldCounterpartId );
		}

		if(equip)
		{
			GunButtonPressed((int)withDescriptor.type);
		}
	}

	/// <summary>
	/// Unlike weapons, every clothing pickup reports to missions; a type with no case still reports
	/// with the EQUIP_FEET goal.
	/// </summary>
	public void DidGetClothing( Clothing.ClothingComboDescriptor withDescriptor )
	{
		MissionGoal goal = MissionGoal.EQUIP_FEET;
		switch( withDescriptor.type )
		{
		case Clothing.Type.HEAD_ARMOR:
			headSlot.Populate( withDescriptor );
			goal = MissionGoal.EQUIP_HEAD;
			break;
		case Clothing.Type.MASK:
			faceSlot.Populate( withDescriptor );
			goal = MissionGoal.EQUIP_FACE;
			break;
		case Clothing.Type.BODY_ARMOR:
			bodySlot.Populate( withDescriptor );
			goal = MissionGoal.EQUIP_CHEST;
			break;
		case Clothing.Type.LEG_ARMOR:
			legSlot.Populate( withDescriptor );
			goal = MissionGoal.EQUIP_LEGS;
			break;
		case Clothing.Type.SHOES:
			footSlot.Populate( withDescriptor );
			goal = MissionGoal.EQUIP_FEET;
			break;
		case Clothing.Type.BACKPACK:
			backpackSlot.Populate( withDescriptor );
			goal = MissionGoal.EQUIP_BACKPACK;
			break;
		}

		MissionsManager.Instance().EquippedItem(goal,withDescriptor.rarity,withDescriptor.worldCounterpartId);
	}

	public void DidChangeHealthPickups( int count )
	{
		healthSlot.Populate(count);
	}

	/// <summary>
	/// All four highlights are cleared first, so a type with no case leaves none lit.
	/// </summary>
	public void HighlightWeapon( Weapon.Type ofType )
	{
		pistolHighlight.SetActive(false);
		smgHighlight.SetActive(false);
		shotgunHighlight.SetActive(false);
		rifleHighlight.SetActive(false);

		switch( ofType )
		{
		case Weapon.Type.MELEE:
			pistolHighlight.SetActive(true);
			break;
		case Weapon.Type.LIGHT:
			smgHighlight.SetActive(true);
			break;
		case Weapon.Type.MEDIUM:
			shotgunHighlight.SetActive(true);
			break;
		case Weapon.Type.HEAVY:
			rifleHighlight.SetActive(true);
			break;
		}
	}

	#region Dino Eggs


	[SerializeField] Image dinoAttackButton;
	[SerializeField] Image attackOriginUI;

	[SerializeField] Animator dinoButtonAnimator;

	WorldDinosaur promptDino;
	/// <summary>
	/// Animator state 0 means no prompt, 1 means a dino can be mounted, and 2 means riding. Riding
	/// overrides the dino argument, and only while riding does the attack button replace the origin
	/// indicator.
	/// </summary>
	public void SetDinoPrompt(WorldDinosaur dino)
	{
		promptDino = dino;

		dinoAttackButton.enabled = false;
		attackOriginUI.enabled = true;

		if(NetworkedPlayer.myPlayer == null)
		{
			dinoButtonAnimator.SetInteger("state",0);
		}
		else if(NetworkedPlayer.myPlayer.currentDino != null)
		{
			dinoButtonAnimator.SetInteger("state",2);

			dinoAttackButton.enabled = true;
			attackOriginUI.enabled = false;
		}
		else if(dino == null)
		{
			dinoButtonAnimator.SetInteger("state",0);
		}
		else if(dino != null)
		{
			dinoButtonAnimator.SetInteger("state",1);
		}
	}

	/// <summary>
	/// Dismounts locally if riding; otherwise it asks the master client to mount the prompted dino
	/// on the local player's view id.
	/// </summary>
	public void OnDinoButtonPressed()
	{
		if(NetworkedPlayer.myPlayer == null) return;

		if(NetworkedPlayer.myPlayer.currentDino != null)
		{
			NetworkedPlayer.myPlayer.DoDinoDismount();
		}
		else if(promptDino != null && promptDino.photonView != null)
		{
			promptDino.photonView.RPC("Mount", PhotonTargets.MasterClient, NetworkedPlayer.myPlayer.photonView.viewID );
		}
	}

	#endregion

	#region UI callbacks

	public void ClearAllComparisons()
	{
		// Walks Clothing.Type values 0 to 11; values with no case in SetClothingComparison are
		// ignored, and null clears each slot's comparison.
		for( int i = 0; i < 12; ++i )
		{
			SetClothingComparison( (Clothing.Type)i, null );
		}

		SetWeaponComparison(Weapon.Type.MELEE, null);
		SetWeaponComparison(Weapon.Type.LIGHT, null);
		SetWeaponComparison(Weapon.Type.MEDIUM, null);
		SetWeaponComparison(Weapon.Type.HEAVY, null);

		SetHealthPickupComparison( null );
	}

	public void SetClothingComparison( Clothing.Type ofType, ClothingPickup forPickup )
	{
		switch( ofType )
		{
		case Clothing.Type.HEAD_ARMOR:
			headSlot.SetComparison( forPickup );
			break;
		case Clothing.Type.MASK:
			faceSlot.SetComparison( forPickup );
			break;
		case Clothing.Type.BODY_ARMOR:
			bodySlot.SetComparison( forPickup );
			break;
		case Clothing.Type.LEG_ARMOR:
			legSlot.SetComparison( forPickup );
			break;
		case Clothing.Type.SHOES:
			footSlot.SetComparison( forPickup );
			break;
		case Clothing.Type.BACKPACK:
			backpackSlot.SetComparison( forPickup );
			break;
		}
	}

	public void SetWeaponComparison( Weapon.Type ofType, WeaponPickup forPickup )
	{
		switch( ofType )
		{
		case Weapon.Type.MELEE:
			pistolSlot.SetComparison( forPickup );
			break;
		case Weapon.Type.LIGHT:
			smgSlot.SetComparison( forPickup );
			break;
		case Weapon.Type.MEDIUM:
			shotgunSlot.SetComparison( forPickup );
			break;
		case Weapon.Type.HEAVY:
			rifleSlot.SetComparison( forPickup );
			break;
		}
	}

	public void SetHealthPickupComparison( HealthPickup forPickup )
	{
		healthSlot.SetComparison( forPickup );
	}

	#endregion

	public void UpdateHealthPacks( int amount, int capacity )
	{
		// Shows, for example, 2 packs out of 5 as "2/5".
		healthText.text = string.Format( "{0}/{1}", amount, capacity );
	}

	/// <summary>
	/// MELEE has no ammo case, so pistol ammo updates are dropped.
	/// </summary>
	public void UpdateAmmo( Weapon.Type type, int ammo, int capacity, int bonusCapacity)
	{
		switch( type )
		{
		case Weapon.Type.LIGHT:
			smgSlot.UpdateAmmo( ammo, capacity, bonusCapacity );
			break;
		case Weapon.Type.MEDIUM:
			shotgunSlot.UpdateAmmo( ammo, capacity, bonusCapacity );
			break;
		case Weapon.Type.HEAVY:
			rifleSlot.UpdateAmmo( ammo, capacity, bonusCapacity );
			break;
		}
	}

	/// <summary>
	/// Only the three ammo-using weapon types respond here and in the deny and dry-fire handlers
	/// below; MELEE is ignored.
	/// </summary>
	public void DidGetAmmo( Weapon.Type ammoType )
	{
		switch( ammoType )
		{
		case Weapon.Type.LIGHT:
			SoundManager.PlaySound2D( GameSound.Gameplay_Pickup_SMG, 1f );
			smgSlot.GotAmmo();
			break;
		case Weapon.Type.MEDIUM:
			SoundManager.PlaySound2D( GameSound.Gameplay_Pickup_SHOTGUN, 1f );
			shotgunSlot.GotAmmo();
			break;
		case Weapon.Type.HEAVY:
			SoundManager.PlaySound2D( GameSound.Gameplay_Pickup_RIFLE, 1f );
			rifleSlot.GotAmmo();
			break;
		}
	}

	public void DidDenyAmmo( Weapon.Type ammoType )
	{
		switch( ammoType )
		{
		case Weapon.Type.LIGHT:
			smgSlot.DeniedAmmo();
			break;
		case Weapon.Type.MEDIUM:
			shotgunSlot.DeniedAmmo();
			break;
		case Weapon.Type.HEAVY:
			rifleSlot.DeniedAmmo();
			break;
		}
	}

	public void DidDenyAmmoNoWeapon( Weapon.Type ammoType )
	{
		switch( ammoType )
		{
		case Weapon.Type.LIGHT:
			smgSlot.DeniedAmmoNoWeapon();
			break;
		case Weapon.Type.MEDIUM:
			shotgunSlot.DeniedAmmoNoWeapon();
			break;
		case Weapon.Type.HEAVY:
			rifleSlot.DeniedAmmoNoWeapon();
			break;
		}
	}

	public void DidDryFire( Weapon.Type ammoType )
	{
		switch( ammoType )
		{
		case Weapon.Type.LIGHT:
			smgSlot.DryFired();
			break;
		case Weapon.Type.MEDIUM:
			shotgunSlot.DryFired();
			break;
		case Weapon.Type.HEAVY:
			rifleSlot.DryFired();
			break;
		}
	}

	public void ShowMiniMap()
	{
		// Tolerates a missing animator and only fires its Press trigger.
		if(miniMapAnimator != null)
			miniMapAnimator.SetTrigger("Press");
	}
}

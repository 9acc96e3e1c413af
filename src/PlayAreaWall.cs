/*
 * Runs a shrinking circular play zone. Each stage waits out a countdown, then moves the wall's
 * center and radius from the last values to the next ones over a shrink time. After that, the
 * owning client picks the next stage's radius and a random nearby center snapped to the navmesh.
 * The owner sends its state through the buffered SyncValues RPC so other clients follow the same
 * zone. The current zone is also kept in static fields, which the static ClosestInside, IsInArea
 * and DamageAndVolume queries read, and shader globals pass the zone center and squared radius to
 * materials.
 */
using UnityEngine;

using UnityEngine.AI;

[ExecuteInEditMode]
public class PlayAreaWall : Photon.MonoBehaviour
{
    [SerializeField]
    GameObject[] stages;
    [SerializeField]
    SafeAreaLine[] safeLines;
    [SerializeField]
    Transform safeZoneTransform;
    [SerializeField]
    Material wallMaterial;
    [SerializeField]
    public Vector3 lastPosition;
    [SerializeField]
    public Vector3 nextPosition;
    [SerializeField]
    public float lastRadius;
    [SerializeField]
    public float nextRadius;
    [SerializeField]
    public float interpolationParam;
    [SerializeField]
    public int stage;
    [SerializeField]
    public float remainingTimeToStart;
    [SerializeField]
    public float timeToShrink;
    [SerializeField]
    public float remainingTimeToShrink;
    [SerializeField]
    Color outerColor;
	[SerializeField]
	Color outerWaterColor;

	/// <summary>
	/// Set in Awake only when playing and returned by Instance(), so it stays null in edit mode.
	/// </summary>
	static PlayAreaWall _instance;
	/// <summary>
	/// ArMode() reads GameController.arMode once and caches the result in arMode.
	/// </summary>
	bool arModeResolved = false;
	bool arMode = false;

	/// <summary>
	/// Static zone state read by the static queries. Start clears the active flags because static
	/// fields outlive this object, and Update sets them when a stage begins shrinking.
	/// </summary>
	public static bool safeZoneActive = false;
	public static Vector3 safeZoneCenter = Vector3.zero;
	public static float safeZoneRadius = 0;
	public static bool playZoneActive = false;
	public static Vector3 playZoneCenter = Vector3.zero;
	public static float playZoneRadius = 0;
	/// <summary>
	/// Copy of stage taken when a new stage's visuals are picked; DamageAndVolume uses it to index
	/// the damage table.
	/// </summary>
	public static int stage_static = 0;

	bool timeShowing = false;

	/// <summary>
	/// The value interpolationParam had at the end of the previous Update. Zone geometry is
	/// recomputed only when the two differ, and a change away from 0 marks the first frame of a
	/// shrink.
	/// </summary>
	float lastInterpolationParam;
	float xzScale;
	float prevTime;

	int lastMinutes;
	int lastSeconds;

	/// <summary>
	/// Added to stage in the tutorial when picking stage objects and safe lines, so tutorial stage
	/// 0 uses the visuals at index 2.
	/// </summary>
	const int visualTutorialCorrection = 2;

	const float minRadialDiff = 10.0f;

	[SerializeField]
	float radiusMultiplier = 1.0f;

	/// <summary>
	/// Starts at -1 so the first stage always passes the stage != lastStage test.
	/// </summary>
	int lastStage = -1;
	/// <summary>
	/// SetMaterialProperties is called with w of 1 or 0, so this start value never matches and the
	/// first center is always sent.
	/// </summary>
	Vector4 lastSetCenter = Vector4.one * 100.0f;
	float lastSetSqrRadius = -1;

	[SerializeField]
	Transform arFrameTransform;
	[SerializeField]
	Transform arPhysicalTransform;

	float arViewSize = 1.0f;
	float arViewSizeTarget = 1.0f;
	Vector4 arViewCenter = Vector4.zero;

	void Awake()
	{
		// In the editor outside play mode, shaders get the origin and a squared radius of 1e6 so
		// materials draw as if inside a huge zone, and no instance is registered.
		if ( Application.isEditor && !Application.isPlaying )
		{
			SetMaterialProperties( Vector3.zero, 1e6f );
			return;
		}
		_instance = this;

		if( !ArMode())
		{
			if( arFrameTransform != null )
			{
					DestroyImmediate( arFrameTransform.gameObject );
			}

			if ( arPhysicalTransform != null)
			{
					DestroyImmediate( arPhysicalTransform.gameObject );
			}
		}


		// The outer colors are pushed once as global shader vectors.
		Shader.SetGlobalVector("_GlobalOuterColor", new Vector4( outerColor.r, outerColor.g, outerColor.b, outerColor.a ) );
		Shader.SetGlobalVector("_GlobalOuterWaterColor", new Vector4( outerWaterColor.r, outerWaterColor.g, outerWaterColor.b, outerWaterColor.a ) );
	}

	public static PlayAreaWall Instance()
	{
		return _instance;
	}

	bool ArMode()
	{
		if( !arModeResolved )
		{
			arMode = GameController.arMode;
			arModeResolved = true;
		}

		return arMode;
	}

	void Start()
    {
		// Tinting is enabled before the edit-mode return, so it also applies outside play mode.
		Shader.SetGlobalInt( "_GlobalAllowTinting", 1 );

		if ( Application.isEditor && !Application.isPlaying )
			return;

		playZoneActive = false;
		safeZoneActive = false;

		stage = 0;
        if (MatchManager.isInTutorial)
        {
            remainingTimeToStart = TimeToStart(stage);
        }
        else
        {
            // Outside the tutorial, the first countdown also covers the match start timer.
            remainingTimeToStart = TimeToStart(stage) + MatchManager.StartTimerLength();
        }
        interpolationParam = 0;
		lastPosition = transform.position + Vector3.forward * 20f;
		lastRadius = 175.0f;

        if (MatchManager.isInTutorial)
        {
            lastRadius = 80.0f;
        }

		nextRadius = Radius( stage );

		// The next center lies at most radiusDrop from the last one, so the next circle fits
		// inside the current one. With the fallback radii, 175 - 120 = 55, so the center moves
		// 13.75 to 55 units in a random horizontal direction.
		float radiusDrop = lastRadius - nextRadius;

        if (MatchManager.isInTutorial)
        {
            lastPosition = TutorialManager.Current().zoneStartPosition.position;
        }

        if (MatchManager.isInTutorial)
        {
            nextPosition = TutorialManager.Current().zoneStartPosition.position;
        }
        else
        {
            nextPosition = lastPosition + Quaternion.Euler(0, Random.Range(0f, 360f), 0) * Vector3.forward * Random.Range(radiusDrop / 4, radiusDrop);
        }

		timeToShrink = TimeToShrink( stage );
		remainingTimeToShrink = timeToShrink;

		xzScale = lastRadius;

		// The first shader radius is 175 scaled by radiusMultiplier, squared.
		SetMaterialProperties( new Vector4( lastPosition.x, 0, lastPosition.z, 1 ), 175.0f * radiusMultiplier * ( 175.0f * radiusMultiplier) );

		HideTime();
	}

	/// <summary>
	/// Returns the position unchanged when it is inside the zone. Otherwise it projects the
	/// position horizontally onto a circle 1 unit inside the edge and keeps its y. With center
	/// (0,0,0), radius 10 and position (20,5,0), the result is (9,5,0). The safe zone is used only
	/// when it is requested and also active.
	/// </summary>
	public static Vector3 ClosestInside( Vector3 position, bool safeZoneOnly )
	{
		if ( safeZoneOnly && safeZoneActive )
		{
			// closest inside if outside
			if ( safeZoneRadius <= 0.0f) return position;
			Vector3 offset = new Vector3( position.x - safeZoneCenter.x, 0, position.z - safeZoneCenter.z );

			if ( offset.magnitude <= safeZoneRadius)
				return position;
			else
			{
				Vector3 moveInside = safeZoneCenter + offset.normalized * ( safeZoneRadius - 1 );
				moveInside.y = position.y;
				return moveInside;
			}
		}
		else
		{
			// closest inside if outside
			if ( playZoneActive == false )
				return position;

			if ( playZoneRadius <= 0.0f)
				return position;

			Vector3 offset = new Vector3( position.x - playZoneCenter.x, 0, position.z - playZoneCenter.z );

			if ( offset.magnitude <= playZoneRadius)
				return position;
			else
			{
				Vector3 moveInside = playZoneCenter + offset.normalized * ( playZoneRadius - 1 );
				moveInside.y = position.y;
				return moveInside;
			}
		}
	}

	/// <summary>
	/// The comparison is strict, so a point exactly on the edge counts as outside. When the safe
	/// zone is inactive the play zone is tested instead, and an inactive play zone counts
	/// everywhere as inside.
	/// </summary>
	public static bool IsInArea( Vector3 position, bool safeZoneOnly = false )
	{
		if ( safeZoneOnly && safeZoneActive )
		{
			return Vector2.Distance( new Vector2( position.x, position.z ), new Vector2( safeZoneCenter.x, safeZoneCenter.z ) ) < safeZoneRadius;
		}
		else
		{
			if ( playZoneActive == false )
				return true;
			return Vector2.Distance( new Vector2( position.x, position.z ), new Vector2( playZoneCenter.x, playZoneCenter.z ) ) < playZoneRadius;
		}
	}

	/// <summary>
	/// Outside an active play zone, damage is the stage's entry in the table, and stages past the
	/// end use the last entry. Volume is 1 outside the zone. Inside, it rises quadratically over
	/// the last 15 units before the edge: with radius 50 and distance 42.5, InverseLerp gives 0.5,
	/// which squares to 0.25.
	/// </summary>
	public static void DamageAndVolume(Vector3 position, out float damage, out float volume )
	{
		damage = 0;
		volume = 0;

		float dist = Vector2.Distance( new Vector2( position.x, position.z ), new Vector2( playZoneCenter.x, playZoneCenter.z ) );

		if ( playZoneActive == false || dist <= playZoneRadius )
		{
			// nothing
		}
		else
		{
			float[] serversideDamages = ServerSideSettings.CurrentSettings().zoneDamages;
			if (serversideDamages == null || serversideDamages.Length == 0)
				serversideDamages = new float[] { 0.01f, 0.018f, 0.025f, 0.04f, 0.08f, 0.12f, 0.20f };

			if ( stage_static >= 0 && stage_static < serversideDamages.Length)
				damage = serversideDamages[stage_static];
			else
        damage = serversideDamages[serversideDamages.Length - 1];
    }

    if (playZoneActive)
		{
			if ( dist > playZoneRadius )
				volume = 1;
			else
			{
				volume = Mathf.Clamp01( Mathf.InverseLerp( playZoneRadius - 15, playZoneRadius, dist ) );
                volume *= volume;
			}
		}
		else
		{
			volume = 0;
		}
	}

	/// <summary>
	/// True only on the frame the countdown drops from at or above value to below it, for example
	/// from 120.01 to 119.99 across 120.
	/// </summary>
	bool DidCrossTime( float previous, float next, float value )
	{
		if (previous >= value && next < value)
			return true;
		return false;
	}

	void ShowTime()
	{
		// The timeShowing guard calls MiniMap only when visibility changes.
		if ( timeShowing == false )
			MiniMap.Instance().ShowTime();
		timeShowing = true;
	}

	void HideTime()
	{
		if ( timeShowing == true )
			MiniMap.Instance().HideTime();
		timeShowing = false;
	}

	[PunRPC]
	protected void PlayShrinkSound()
	{
		SoundManager.PlaySound2D(GameSound.Gameplay_Gas_Alarm, 0.5f);
	}

	void Update()
    {
		if ( Application.isEditor && !Application.isPlaying )
			return;

		// Shrinking phase. interpolationParam is computed before the decrement, so it reaches 1
		// one frame after remainingTimeToShrink hits 0. With timeToShrink 15 and 7.5 remaining, it
		// is 0.5.
		if ( remainingTimeToStart <= 0.0f && ( nextPosition != lastPosition || nextRadius != lastRadius ) )
		{
			interpolationParam = Mathf.InverseLerp( timeToShrink, 0, remainingTimeToShrink );
			prevTime = remainingTimeToShrink;
			remainingTimeToShrink -= Time.deltaTime;

			if (remainingTimeToShrink < 0) 
			{
				remainingTimeToShrink = 0;
			}

			// Rotates at 175 / nextRadius degrees per second, so smaller circles spin faster. The
			// rotation is skipped at radius 0 to avoid dividing by zero.
			if ( nextRadius > 0 )
				safeZoneTransform.Rotate( Vector3.up * Time.deltaTime * 175 / nextRadius );
		}
		else
		{
            // In the tutorial, the countdown pauses until the tutorial allows the play zone.
            if (MatchManager.isInTutorial)
            {
                if (!TutorialManager.Current().ShouldDoPlayZone())
                    return;
            }

			prevTime = remainingTimeToStart;
			remainingTimeToStart -= Time.deltaTime;
		
			// Warnings go out only while the countdown is still positive and only on the owner.
			if( remainingTimeToStart < 0 )
				remainingTimeToStart = 0;
			else if( lastRadius > 0 && photonView.isMine )
			{
				bool rpcMessaged = false;

				// The else-if chain sends at most one warning per frame.
				if (DidCrossTime(prevTime, remainingTimeToStart, 120))
				{
					UIManager.Instance().photonView.RPC("PostMessage", PhotonTargets.All, "gr_186", "2", 5.0f );
					rpcMessaged = true;
				} else if (DidCrossTime(prevTime, remainingTimeToStart, 90))
				{
					UIManager.Instance().photonView.RPC("PostMessage", PhotonTargets.All, "gr_74", "90", 5.0f );
					rpcMessaged = true;
				}
				else if (DidCrossTime(prevTime, remainingTimeToStart, 60))
				{
					UIManager.Instance().photonView.RPC("PostMessage", PhotonTargets.All, "gr_186", "1", 5.0f );
					rpcMessaged = true;
				}
				else if (DidCrossTime(prevTime, remainingTimeToStart, 30))
				{
					UIManager.Instance().photonView.RPC("PostMessage", PhotonTargets.All, "gr_74", "30", 5.0f );
					rpcMessaged = true;
				}
				else if (DidCrossTime(prevTime, remainingTimeToStart, 10))
				{
					UIManager.Instance().photonView.RPC("PostMessage", PhotonTargets.All, "gr_74", "10", 3.0f );
					rpcMessaged = true;
				}
				else if (DidCrossTime(prevTime, remainingTimeToStart, 5))
				{
					UIManager.Instance().photonView.RPC("PostMessage", PhotonTargets.All, "gr_74", "5", 3.0f );
					rpcMessaged = true;
				}

				if (rpcMessaged)
				{
					// Re-syncing whenever a warning goes out, with the call buffered, lets clients
					// that join late pick up the current state.
					photonView.RPC("SyncValues", PhotonTargets.OthersBuffered, interpolationParam, lastPosition, nextPosition, lastRadius, nextRadius, stage, remainingTimeToStart, timeToShrink, remainingTimeToShrink);	
				}
			}
		}
				
		if ( remainingTimeToStart > 0 )
		{
			ShowTime();

			// For example, 125.7 seconds gives 2 min 5 s. MiniMap is updated only when the
			// displayed values change.
			int min = Mathf.FloorToInt( remainingTimeToStart ) / 60;
			int sec = Mathf.FloorToInt( remainingTimeToStart % 60 );

			if ( lastSeconds != sec || lastMinutes != min )
			{
				MiniMap.Instance().UpdateTime( min, sec );
				lastMinutes = min;
				lastSeconds = sec;
			}
		}
		else
		{
			HideTime();
		}

		// While the countdown runs, interpolationParam stays fixed, so the wall does not move.
		if( interpolationParam != lastInterpolationParam )
		{
			if( lastInterpolationParam == 0 )
			{
				// On the first frame of a shrink, the owner posts a message to every client, plays
				// the alarm everywhere and syncs. The message lasts min(timeToShrink - 2, 5)
				// seconds.
				if ( photonView.isMine && lastRadius > 0 )
				{
					UIManager.Instance().photonView.RPC("PostMessage", PhotonTargets.All, ( nextRadius > 0 ) ? "gr_75" : "gr_187", string.Empty, Mathf.Min( timeToShrink - 2, 5.0f ) );
					photonView.RPC("PlayShrinkSound", PhotonTargets.All);
					photonView.RPC("SyncValues", PhotonTargets.OthersBuffered, interpolationParam, lastPosition, nextPosition, lastRadius, nextRadius, stage, remainingTimeToStart, timeToShrink, remainingTimeToShrink);
				}

				if ( stage != lastStage || (stage == 0 && MatchManager.isInTutorial) )
				{
					stage_static = stage;
					int useStage = stage;

					if (MatchManager.isInTutorial)
						useStage += visualTutorialCorrection;

					// The stage index is clamped into the array. For example, stage 10 with 5
					// entries uses index 4.
					if (useStage < 0)
						useStage = 0;
					else if (useStage >= stages.Length)
						useStage = stages.Length - 1;

					for( int i = 0; i < stages.Length; i++ )
					{
						if( i == useStage )
							stages[i].SetActive( true );
						else
							stages[i].SetActive( false );
					}
					
					int lookingFor = stage;

					if (MatchManager.isInTutorial)
						lookingFor += visualTutorialCorrection;

					if (lookingFor < 0)
						lookingFor = 0;
					else if (lookingFor >= safeLines.Length)
						lookingFor = safeLines.Length - 1;

					// The safe zone becomes active only if a safe line exists to show it.
					playZoneActive = true;
					safeZoneActive = false;

					SafeAreaLine setup = null;

					for( int i = 0; i < safeLines.Length; i++ )
					{
						if ( i == lookingFor )
						{
							setup = safeLines[i];
							safeLines[i].gameObject.SetActive( true );
							safeZoneActive = true;

							MiniMap.Instance().ShowSafeZone();
						}
						else
							safeLines[i].gameObject.SetActive( false );
					}

					// The safe zone marks where this shrink will end: the next center and the next
					// radius.
					safeZoneTransform.position = new Vector3( nextPosition.x, safeZoneTransform.position.y, nextPosition.z );
					if (setup != null)
						setup.SetRadius( nextRadius );

					safeZoneCenter = safeZoneTransform.position;
					safeZoneRadius = nextRadius;

					MiniMap.Instance().UpdateSafeZone( safeZoneCenter, safeZoneRadius );
				}
			}

			// When the shrink completes, the safe zone is hidden on every client.
			if( interpolationParam == 1 )
			{
				for( int i = 0; i < safeLines.Length; i++ )
				{
					safeLines[i].gameObject.SetActive( false );
				}

				MiniMap.Instance().HideSafeZone();

				safeZoneActive = false;
			}

			// Only the owner advances the stage; other clients receive the new values through
			// SyncValues.
			if( interpolationParam == 1 && photonView.isMine )
			{
				lastStage = stage;
				stage ++;
				
				lastRadius = nextRadius;
				nextRadius = Radius( stage );
				
				float radiusDrop = lastRadius - nextRadius;
				
				lastPosition = nextPosition;

				nextPosition = lastPosition + Quaternion.Euler(0, Random.Range(0f, 360f), 0) * Vector3.forward * Random.Range(radiusDrop / 4, radiusDrop);
				NavMeshHit hit;
				// Snaps the new center to the navmesh within 5 units, trying up to six random
				// picks. If every pick fails, the center stays where it was. y is kept from
				// lastPosition.
				for( int sampleRetry = 0; sampleRetry <= 5; sampleRetry++ )
				{
					if ( NavMeshHandler.SamplePosition( nextPosition, out hit, 5, E_NAV_GROUP.SMALL ) )
					{
						nextPosition = new Vector3( hit.position.x, lastPosition.y, hit.position.z );
						break;
					}
					else
					{
						if ( sampleRetry == 5 )
						{
							nextPosition = lastPosition;
						}
						else
						{
							nextPosition = lastPosition + Quaternion.Euler(0, Random.Range(0f, 360f), 0) * Vector3.forward * Random.Range(radiusDrop / 4, radiusDrop);
						}
					}
				}
				
				interpolationParam = 0;
				remainingTimeToStart = TimeToStart( stage );
				timeToShrink = TimeToShrink( stage );
				remainingTimeToShrink = timeToShrink;

				photonView.RPC("SyncValues", PhotonTargets.OthersBuffered, interpolationParam, lastPosition, nextPosition, lastRadius, nextRadius, stage, remainingTimeToStart, timeToShrink, remainingTimeToShrink);
			}

			// The scale's x and z are the diameter, radius * 2.
			transform.position = Vector3.Lerp( lastPosition, nextPosition, interpolationParam );
			xzScale = Mathf.Lerp( lastRadius, nextRadius, interpolationParam );
			transform.localScale = new Vector3( xzScale * 2, transform.localScale.y, xzScale * 2 );

			playZoneCenter = transform.position;
			playZoneRadius = xzScale;

			MiniMap.Instance().UpdatePlayWall( playZoneCenter, playZoneRadius );

			SetMaterialProperties( new Vector4( transform.position.x, 0, transform.position.z, 1 ), xzScale * xzScale );

			// Texture tiling follows the size of the circle; an xzScale of 44 gives 5 repeats.
			if (xzScale > 0.0f)
				wallMaterial.SetTextureScale( "_MainTex", new Vector2( 5.0f * xzScale / 44.0f, 0.9f ) );
		}

		lastInterpolationParam = interpolationParam;
	}

	[PunRPC]
	protected void SyncValues( float interpolationParam, Vector3 lastPosition, Vector3 nextPosition, float lastRadius, float nextRadius, int stage, float remainingTimeToStart, float timeToShrink, float remainingTimeToShrink )
    {
		this.interpolationParam = interpolationParam;
		this.lastPosition = lastPosition;
		this.nextPosition = nextPosition;
		this.lastRadius = lastRadius;
		this.nextRadius = nextRadius;
		this.stage = stage;
		this.remainingTimeToStart = remainingTimeToStart;
		this.timeToShrink = timeToShrink;
		this.remainingTimeToShrink = remainingTimeToShrink;

		// Safe lines are hidden while a countdown is still running, since they appear only when a
		// shrink starts. lastInterpolationParam is not overwritten, so the next Update compares
		// the received value with the local one.
		if( remainingTimeToStart > 0 || timeToShrink == 0 )
		{
			for( int i = 0; i < safeLines.Length; i++ )
			{
                safeLines[i].gameObject.SetActive (false);
			}

			MiniMap.Instance().HideSafeZone();
			safeZoneActive = false;
		}
	}
	
	/// <summary>
	/// Server settings come first, then the built-in table if they are missing. The tutorial
	/// replaces both. Stages past the end reuse the last entry; with the fallback table, stage 8
	/// gives 10.
	/// </summary>
	float TimeToStart( int forStage)
	{
		float[] serversideStartTimes = ServerSideSettings.CurrentSettings().zoneStartTimes;
		if (serversideStartTimes == null || serversideStartTimes.Length == 0)
        {
			serversideStartTimes = new float[] { 90.0f, 60.0f, 45.0f, 30.0f, 25.0f, 10.0f };
        }

        if (MatchManager.isInTutorial)
        {
            serversideStartTimes = new float[]{ 1.0f, 20.0f, 10.0f };
        }
            

        if (forStage >= 0 && forStage < serversideStartTimes.Length)
			return serversideStartTimes[forStage];
		else
		{
			return serversideStartTimes[serversideStartTimes.Length - 1]; 
		}
	}

	/// <summary>
	/// Uses the same lookup as TimeToStart, applied to shrink durations.
	/// </summary>
	float TimeToShrink( int forStage )
	{
		float[] serversideShrinkTimes = ServerSideSettings.CurrentSettings().zoneShrinkTimes;
		if (serversideShrinkTimes == null || serversideShrinkTimes.Length == 0)
        {
			serversideShrinkTimes = new float[] { 15.0f, 12.0f, 12.0f, 10.0f, 10.0f };
        }

        if (MatchManager.isInTutorial)
        {
            serversideShrinkTimes = new float[] { 22.0f, 18.0f, 12.0f };
        }

        if (forStage >= 0 && forStage < serversideShrinkTimes.Length)
			return serversideShrinkTimes[forStage];
		else
			return serversideShrinkTimes[serversideShrinkTimes.Length - 1];
	}

	/// <summary>
	/// The result is scaled by radiusMultiplier. For example, fallback stage 3 with a multiplier of
	/// 1.5 gives 48. Both fallback tables end at 0, so late stages shrink the zone to nothing.
	/// </summary>
	float Radius( int forStage )
	{
		float[] serversideRadii = ServerSideSettings.CurrentSettings().zoneRadii;
		if (serversideRadii == null || serversideRadii.Length == 0)
        {
			serversideRadii = new float[] { 120.0f, 80.0f, 60.0f, 32.0f, 12.0f, 6.0f, 3.0f, 0.0f };
		}

        if (MatchManager.isInTutorial)
        {
            serversideRadii = new float[] { 50.0f, 32.0f, 12.0f, 6.0f, 3.0f, 0.0f };
        }

        if (forStage >= 0 && forStage < serversideRadii.Length)
			return serversideRadii[forStage] * radiusMultiplier;
		else
			return serversideRadii[serversideRadii.Length - 1] * radiusMultiplier;
	}

	float SafeZoneTextureScale( int forStage )
	{
		if (MatchManager.isInTutorial)
			forStage += visualTutorialCorrection;

		switch( forStage )
		{
		case 0:
			return 12.0f;
		case 1:
			return 8.0f;
		case 2:
			return 6.0f;
		case 3:
			return 3.0f;
		case 4:
			return 1.0f;
		case 5:
			return 0.5f;
		case 6:
			return 0.25f;
		}

		return 0.25f;
	}

	void OnDestroy()
	{
		// Resets the shader globals to the origin with a squared radius of 0.
		SetMaterialProperties( Vector3.zero, 0 );
	}

	void SetMaterialProperties( Vector4 center, float sqrRadius )
	{
		if( center != lastSetCenter )
		{
			Shader.SetGlobalVector( "_GlobalCenter", center );
			lastSetCenter = center;
		}
		
		// The squared radius is pushed to shaders only after it changes by at least minRadialDiff,
		// which saves global updates during a slow shrink; below minRadialDiff every change goes out,
		// so the last stages and the final 0 are shown. lastSetSqrRadius starts at -1 so the
		// first value always goes out.
		if( Mathf.Abs( sqrRadius - lastSetSqrRadius ) >= minRadialDiff || ( sqrRadius < minRadialDiff && sqrRadius != lastSetSqrRadius ) )
		{
			Shader.SetGlobalFloat( "_GlobalSqrRadius", sqrRadius );
			lastSetSqrRadius = sqrRadius;
		}
	}

	public static bool ArCullTest( Vector3 point )
	{
		return true;
	}

	void LateUpdate()
	{
	}
}

/*
 * Runs a computer-controlled player in a Photon match, with movement and shooting simulated on the
 * client that owns its view. Create, on the master client only, builds the bot as a room scene
 * object, sends its setup and scoreboard RPCs, and places it on a random walkable spot. Start then
 * sets aim strength, heal threshold and fire delay from the difficulty. On the owning client,
 * Update calls AIMovement each frame, which picks a weapon, follows the NavMeshAgent's simulated
 * position, eases an aim point toward the AIController's target, and starts or stops the fire
 * effect by RPC. Violent decides whether the bot may shoot at all, and OnMasterClientSwitched
 * hands the agent and controller to whichever client becomes master.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.AI;
using Photon;
using Vector3 = UnityEngine.Vector3;

public class AIPlayer : NetworkedPlayer
{
    /// <summary>
    /// Resource path that PhotonNetwork.InstantiateSceneObject loads in Create.
    /// </summary>
    private const string prefabPath = "Prefabs/AIPlayer";
    /// <summary>
    /// Text set by SetStateString; SerializeField makes it visible in the Unity Inspector.
    /// </summary>
    [SerializeField]
    private string state;

    [SerializeField]
    private LineRenderer destLR;
    [SerializeField]
    private AIController aiController;
    [SerializeField]
    private LayerMask playerMask;
    [HideInInspector]
    public NavMeshAgent navAgent;
    /// <summary>
    /// Seconds a firing direction must be held before StartFireEffect is sent. Start overwrites it
    /// per difficulty, and EasyPauseCycle also uses it as part of its wait.
    /// </summary>
    private float fireDelay = 2f;
    [SerializeField]
    private float maxAimOffset = 30f;
    [SerializeField]
    private float aimOffsetChangeSpeed = 1f;
    [SerializeField]
    private float behaviour = .5f;
    /// <summary>
    /// Name resent to players who join later, in OnPhotonPlayerConnected.
    /// </summary>
    public string fakeName = string.Empty;
    /// <summary>
    /// Both masks are built in Awake: pickupsNavMask allows every area and regularNavMask allows
    /// every area except the one named "Pickups".
    /// </summary>
    private int regularNavMask;
    private int pickupsNavMask;
    /// <summary>
    /// Start replaces this with Random.value. ViolentOffScreen compares it against a ramp that
    /// rises from 0.5 to 1 over the match.
    /// </summary>
    private float violentOffScreenThreshold = .5f;
    [SerializeField]
    private bool violentOffScreen = false;
    private float violentOffScreenStart;
    private float fullViolenceTime;
    /// <summary>
    /// This is 20 units squared, so CheckForRealPeople can compare squared distances without a
    /// square root.
    /// </summary>
    private float realPeopleSqrDist = 400f;
    /// <summary>
    /// Refreshed every 1 to 2 seconds by CheckForRealPeople on the owning client.
    /// </summary>
    public bool nearRealPeople = false;
    /// <summary>
    /// Toggled by EasyPauseCycle. While true on EASY difficulty, Violent returns false against a
    /// target with a negative AiPhotonViewId.
    /// </summary>
    private bool easyPause = false;
    public bool spectated = false;

    /// <summary>
    /// Created lazily by Violent, the first time the easy-mode pause applies.
    /// </summary>
    private Job easyPauseJob;
    /// <summary>
    /// Time the bot first had a firing direction; -1 means no firing intent is pending.
    /// </summary>
    private float fireIntentStart = -1f;
    private float surfaceCheckCadence = .7f;
    private float nextSurfaceCheck = .25f;
    /// <summary>
    /// Cached by ViolentOffScreen on its first call, so MatchManager's game type is read only once.
    /// </summary>
    private bool inTeamMode = false;
    private bool checkedTeamMode = false;
    [SerializeField]
    private Material unlitMaterial;

    public void SetStateString(string str)
    {
        state = str;
    }
    /// <summary>
    /// Applies the radius to the agent when one exists, and always stores it in navRadius and
    /// passes it to UpdateRadius, so clients without an agent keep the value too.
    /// </summary>
    protected override void SetNavRadius(float radius)
    {
        if (navAgent != null)
        {
            navAgent.radius = radius;
        }
        navRadius = radius;

        UpdateRadius(radius);
    }
    /// <summary>
    /// The base call runs first so that navGroup already holds the new group when the agent's area
    /// mask is computed from it.
    /// </summary>
    protected override void SetNavGroup(E_NAV_GROUP grp)
    {
        base.SetNavGroup(grp);

        if (navAgent != null)
        {
            navAgent.areaMask = NavMeshHandler.AreaMask(navGroup);
        }
    }

    /// <summary>
    /// Remote call that only raises the spectated flag on each client that receives it.
    /// </summary>
    [PunRPC]
    private void MarkSpectated()
    {
        spectated = true;
    }

    public NetworkedPlayer GetNearestEnemy()
    {
        return MatchManager.Instance().GetNearestEnemy(this);
    }

    /// <summary>
    /// Melee attacks start with no wind-up. Every other weapon waits the difficulty-based
    /// fireDelay.
    /// </summary>
    private float FireDelay()
    {
        if (currentWeaponDescriptor == meleeDescriptor)
        {
            return 0;
        }

        return fireDelay;
    }

    /// <summary>
    /// Spawns a new bot; on any client other than the master this returns null and does nothing.
    /// The bot is a scene object owned by the room. Its agent only simulates movement, so
    /// AIMovement moves the transform itself.
    /// </summary>
    public static NetworkedPlayer Create(bool start = false)
    {
        if (!PhotonNetwork.isMasterClient)
            return null;

        var position = Vector3.zero;
        NavMeshHit hit;
        // Finds the nearest SMALL-group navmesh point to the world origin, with no distance limit,
        // as the instantiate position. If sampling fails the bot is created at the origin.
        if (NavMeshHandler.SamplePosition(position, out hit, float.PositiveInfinity, E_NAV_GROUP.SMALL))
        {
            position = hit.position;
        }

        var botObject = PhotonNetwork.InstantiateSceneObject(prefabPath, position, Quaternion.identity, 0, new object[0]);
        var aiPlayer = botObject.GetComponent<AIPlayer>();
        // The bot starts unspawned. CleanupLoop kills bots that are still unspawned after the
        // match starts.
        aiPlayer.hasSpawned = false;
        aiPlayer.fireEffect.isAuthority = true;
        aiPlayer.navAgent = botObject.GetComponent<NavMeshAgent>();
        if (aiPlayer.navAgent != null)
        {
            aiPlayer.navAgent.enabled = true;
            // With updatePosition and updateRotation off, the agent only advances nextPosition.
            // AIMovement lerps the transform toward it and turns the body by hand.
            aiPlayer.navAgent.updatePosition = aiPlayer.navAgent.updateRotation = false;
        }
        aiPlayer.aiController.enabled = true;

        var netPlayer = botObject.GetComponent<NetworkedPlayer>();
        // A random point in the unit square is mapped onto a walkable position for the SMALL nav
        // group. This becomes the spawn point.
        if (netPlayer.photonView.isMine)
        {
            Vector2 normalizedPosition = new Vector2(Random.Range(0f, 1f), Random.Range(0f, 1f));
            netPlayer.SetSpawnPosition(Arena.Current().NormalizedPositionToWalkablePosition(normalizedPosition, out normalizedPosition, E_NAV_GROUP.SMALL));
        }

        // Random head prefab id and random name, serialized to JSON for the SetUpPlayer RPC.
        var setupJson = JsonUtility.ToJson(new PlayerSetupInfo
        {
            headId = PrefabFactory.Instance.RandomHeadPrefabId(),
            name = GameController.RandomName(true)
        });

        // Sent to every client with false as the second argument. Late joiners receive IsAlive()
        // there instead, in OnPhotonPlayerConnected.
        netPlayer.photonView.RPC("SetUpPlayer", PhotonTargets.All, new object[] { setupJson, false });
        // Flushes the queued RPC right away, before the scoreboard RPC is queued, instead of
        // waiting for the next send tick.
        PhotonNetwork.SendOutgoingCommands();
        // Registers the bot on each client's scoreboard, keyed by this client's PhotonPlayer and
        // the bot's AiPhotonViewId.
        MatchManager.Instance().photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, new object[] { 0, PhotonNetwork.player, aiPlayer.AiPhotonViewId(), 0, 0, 0 });

        netPlayer.MakeCrate();

        return netPlayer;
    }
    /// <summary>
    /// Only the owner of the bot's view sends the setup to a joining player, so the newcomer
    /// receives it once. It gets the stored headId and fakeName plus the current alive state.
    /// </summary>
    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if (photonView.isMine)
        {
            var setupJson = JsonUtility.ToJson(new PlayerSetupInfo
            {
                headId = headId,
                name = fakeName
            });

            photonView.RPC("SetUpPlayer", newPlayer, new object[] { setupJson, IsAlive() });
        }
        base.OnPhotonPlayerConnected(newPlayer);
    }
    /// <summary>
    /// The new master enables the agent and controller and takes fire-effect authority. Every other
    /// client disables them. Afterwards the current dino is reapplied through SetDino for the
    /// changed authority.
    /// </summary>
    public override void OnMasterClientSwitched(PhotonPlayer newMaster)
    {
        if (PhotonNetwork.player == newMaster)
        {
            fireEffect.isAuthority = true;
            // Looked up again because navAgent is only assigned in Create on the creating master.
            // On other clients the field can still be null.
            navAgent = GetComponent<NavMeshAgent>();
            if (navAgent != null)
            {
                navAgent.enabled = true;
                navAgent.updatePosition = navAgent.updateRotation = false;
            }
            if (aiController != null)
            {
                aiController.enabled = true;
            }
        }
        else
        {
            fireEffect.isAuthority = false;
            navAgent = GetComponent<NavMeshAgent>();
            if (navAgent != null)
            {
                navAgent.enabled = false;
            }
            if (aiController != null)
            {
                aiController.enabled = false;
            }
        }
        SetDino(currentDino);
    }

    /// <summary>
    /// Polls once per frame until this client both owns the view and is master, then destroys the
    /// bot over the network. The Unity null checks end the wait quietly if the object was destroyed
    /// meanwhile.
    /// </summary>
    private IEnumerator WaitThenDestroyOnceMaster()
    {
        while (this != null && gameObject != null && photonView != null && (!photonView.isMine || !PhotonNetwork.isMasterClient))
        {
            yield return new WaitForEndOfFrame();
        }
        if (this != null && gameObject != null && photonView != null)
        {
            PhotonNetwork.Destroy(gameObject);
        }
    }

    /// <summary>
    /// Destroys the object over the network after waitTime seconds of scaled game time.
    /// </summary>
    public void WaitThenDestroy(float waitTime)
    {
        StartCoroutine(WaitThenDestroyCR(waitTime));
    }

    private IEnumerator WaitThenDestroyCR(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        PhotonNetwork.Destroy(gameObject);
    }

    /// <summary>
    /// Returns false when there is no fire effect, rather than throwing.
    /// </summary>
    public bool IsFiring()
    {
        if (fireEffect == null)
        {
            return false;
        }
        return fireEffect.IsPlaying();
    }

    /// <summary>
    /// Lets the base class apply the hit first. If the bot survives, the shooter is resolved from
    /// the view id and passed to the controller so it can react.
    /// </summary>
    [PunRPC]
    protected override void HitCheck(float damage, Vector3 hitPosition, Vector3 hitDirection, int shooterId, int shooterAiPhotonViewId, Weapon.Effect weaponEffect)
    {
        base.HitCheck(damage, hitPosition, hitDirection, shooterId, shooterAiPhotonViewId, weaponEffect);

        if (isDead)
        {
            return;
        }

        if (aiController != null)
        {
            var shooterView = PhotonView.Find(shooterId);
            if (shooterView != null)
            {
                NetworkedPlayer shooterNetworkedPlayer;
                if (NetworkedPlayer.TryGetFromPhotonView(shooterView, out shooterNetworkedPlayer))
                {
                    if (shooterNetworkedPlayer != null)
                    {
                        aiController.Hit(shooterNetworkedPlayer);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same flow as HitCheck, for melee hits: base damage first, then the controller is told who
    /// struck, unless the bot is now dead.
    /// </summary>
    [PunRPC]
    protected override void MeleeHitCheck(float damage, Vector3 hitPosition, Vector3 hitDirection, int shooterId, int shooterAiPhotonViewId, int effectType, Weapon.Effect weaponEffect)
    {
        base.MeleeHitCheck(damage, hitPosition, hitDirection, shooterId, shooterAiPhotonViewId, effectType, weaponEffect);

        if (isDead)
        {
            return;
        }

        if (aiController != null)
        {
            var shooterView = PhotonView.Find(shooterId);
            if (shooterView != null)
            {
                NetworkedPlayer shooterNetworkedPlayer;
                if (NetworkedPlayer.TryGetFromPhotonView(shooterView, out shooterNetworkedPlayer))
                {
                    if (shooterNetworkedPlayer != null)
                    {
                        aiController.Hit(shooterNetworkedPlayer);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keeps the bot across scene loads and starts it hidden. ~0 sets every area bit. XOR clears
    /// only the Pickups bit, so with Pickups as area 3, regularNavMask equals ~0 with bit 3 (value
    /// 8) cleared.
    /// </summary>
    protected override void Awake()
    {
        modifiedRunSpeed = runSpeed;
        DontDestroyOnLoad(gameObject);
        Hide();

        pickupsNavMask = ~0;
        regularNavMask = pickupsNavMask ^ (1 << NavMesh.GetAreaFromName("Pickups"));
    }
    /// <summary>
    /// On EASY, against a target with a negative AiPhotonViewId (the test CheckForRealPeople uses),
    /// the bot holds fire during EasyPauseCycle's pauses. Otherwise it shoots when a live player
    /// with a negative id is near, when its own off-screen ramp has fired, or when its AIPlayer
    /// target's ramp has.
    /// </summary>
    private bool Violent()
    {
        if (GameController.difficulty == Difficulty.EASY)
        {
            if (aiController != null && aiController.target != null && aiController.target.AiPhotonViewId() < 0)
            {
                if (easyPauseJob == null)
                {
                    easyPauseJob = new Job(EasyPauseCycle(), true);
                }
                if (easyPause)
                {
                    return false;
                }
            }
        }

        if (nearRealPeople || ViolentOffScreen() || (aiController != null && aiController.target != null && aiController.target is AIPlayer && ((AIPlayer)aiController.target).ViolentOffScreen()))
            return true;

        return false;
    }

    /// <summary>
    /// Endless loop of unpaused and paused windows. With EASY's fireDelay of 2, the bot is unpaused
    /// for 2.5 to 4 seconds, then paused for 0 to 2 seconds.
    /// </summary>
    private IEnumerator EasyPauseCycle()
    {
        while (true)
        {
            yield return new WaitForSeconds(fireDelay + Random.Range(.5f, 2f));
            easyPause = true;
            yield return new WaitForSeconds(Random.Range(0f, 2f));
            easyPause = false;
        }
    }

    /// <summary>
    /// Always true in DUO and SQUAD matches. Otherwise it latches: once the ramp passes the bot's
    /// threshold, the flag stays true for the bot's lifetime.
    /// </summary>
    private bool ViolentOffScreen()
    {
        if (!checkedTeamMode)
        {
            inTeamMode = MatchManager.Instance().gameType == GameType.DUO || MatchManager.Instance().gameType == GameType.SQUAD;
            checkedTeamMode = true;
        }
        if (inTeamMode)
        {
            return true;
        }
        if (!violentOffScreen)
        {
            // The ramp is 0.5 at start and 1 after 210 seconds. A threshold of 0.75 is crossed
            // after 105 seconds, and any threshold under 0.5 is crossed on the first check.
            violentOffScreen = violentOffScreenThreshold < Mathf.Lerp(.5f, 1f, Mathf.InverseLerp(violentOffScreenStart, fullViolenceTime, Time.time));
        }
        return violentOffScreen;
    }
    private void Start()
    {
        if (navAgent != null)
        {
            navAgent.areaMask = NavMeshHandler.AreaMask(navGroup);
        }
        // Dictionary.Add throws on a duplicate key, so the view is added only when it is not
        // already mapped to a player.
        if (!photonViewDictionary.ContainsKey(photonView))
        {
            photonViewDictionary.Add(photonView, this);
        }
        MatchManager.Instance().AddNetworkedPlayer(this);
        // Runs the death path without destroy, which disables the nav agent. Spawn re-enables it
        // on the master.
        DieStuff();
        surfaceCheckCadence = Random.Range(.25f, .3f);
        // Difficulty table: a higher aimStrength makes the aim point snap to the target more
        // often, and a lower fireDelay fires sooner. PRO has no case here, so it falls into
        // default with aimStrength 12 and no delay.
        switch (GameController.difficulty)
        {
            case Difficulty.EASY:
                aimStrength = .9f;
                healThreshold = .3f;
                fireDelay = 2f;
                break;
            case Difficulty.MEDIUM:
                aimStrength = 1f;
                healThreshold = .6f;
                fireDelay = 1f;
                break;
            case Difficulty.HARD:
                aimStrength = 2f;
                healThreshold = .8f;
                fireDelay = .5f;
                break;
            default:
                aimStrength = 12f;
                healThreshold = .8f;
                fireDelay = 0f;
                break;
        }
        violentOffScreenThreshold = Random.value;
        violentOffScreenStart = Time.time;
        // The off-screen violence ramp reaches its full value 210 seconds after Start.
        fullViolenceTime = violentOffScreenStart + 210;
        // Tutorial bots are never auto-killed by CleanupLoop.
        if (!MatchManager.isInTutorial)
        {
            StartCoroutine(CleanupLoop());
        }
    }
    /// <summary>
    /// Runs on the owner only; other clients recheck ownership every 5 seconds, so it takes over if
    /// ownership moves. It checks every 5 seconds whether the match has started. After that it
    /// sends Die to all clients every 5 seconds while the bot is neither spawned nor dead, and it
    /// ends once either holds.
    /// </summary>
    private IEnumerator CleanupLoop()
    {
        bool matchHasStarted = false;
        while (true)
        {
            if (photonView == null || !photonView.isMine)
            {
                yield return new WaitForSeconds(5f);
                continue;
            }
            if (!matchHasStarted)
            {
                // Even when this finds the match started, the bot waits 5 more seconds before its
                // spawn state is checked.
                matchHasStarted = MatchManager.Instance() != null && MatchManager.Instance().MatchStarted();
                yield return new WaitForSeconds(5f);
            }
            else if (matchHasStarted)
            {
                if (!hasSpawned && !isDead)
                {
                    photonView.RPC("Die", PhotonTargets.All, new object[] { Vector3.down, 0f });
                    yield return new WaitForSeconds(5f);
                }
                else
                {
                    yield break;
                }
            }
        }
    }

    /// <summary>
    /// Scales the nav speed. AIMovement eases it back to 1 at one unit per second, so 0.5 returns
    /// to 1 after half a second.
    /// </summary>
    [HideInInspector]
    public float stutterStepMultiplier = 1f;
    /// <summary>
    /// The team registration and spawn calls run even while the bot is dead. Once alive, the owner
    /// drives the AI and other clients call SyncedMovement, and every client poses and aims the
    /// model.
    /// </summary>
    protected override void Update()
    {
        TryRegisterAsMyTeammate();
        TryShowTeamSpawn();
        if (!IsAlive())
        {
            return;
        }

        UpdateFootstepSurface();

        if (photonView.isMine)
        {
            // Damage average decays toward zero at dmgFalloff per second.
            avgDmg = Mathf.MoveTowards(avgDmg, 0f, dmgFalloff * Time.deltaTime);
            UpdateRunSpeed();
            CheckForRealPeople();
            ProcessPlayArea();
            AIMovement();
            ProcessHealth();
        }
        else
        {
            SyncedMovement();
        }
        PosePlayer();

        AimUpOrDown();
    }
    private float nextCheckForRealPeople;
    private Collider[] realPeopleColliders;
    /// <summary>
    /// The flag is cleared before each scan, so it drops once no qualifying player remains. A
    /// qualifying player is alive, has a negative AiPhotonViewId and is within 20 units. The random
    /// 1 to 2 second interval staggers scans across bots.
    /// </summary>
    void CheckForRealPeople()
    {
        if (Time.time >= nextCheckForRealPeople)
        {
            nearRealPeople = false;
            foreach (var player in MatchManager.Instance().NetworkedPlayers())
            {
                if (player != null && player.AiPhotonViewId() < 0 && player.IsAlive() && Vector3.SqrMagnitude(player.transform.position - transform.position) < realPeopleSqrDist)
                {
                    nearRealPeople = true;
                    break;
                }
            }
            nextCheckForRealPeople = Time.time + Random.Range(1f, 2f);
        }
    }
    /// <summary>
    /// On the master, the agent that DieStuff disabled is turned back on and warped to the spawned
    /// transform. Its internal position would otherwise still be the old one.
    /// </summary>
    protected override void Spawn()
    {
        base.Spawn();
        if (PhotonNetwork.isMasterClient)
        {
            if (navAgent != null)
            {
                navAgent.enabled = true;
                navAgent.Warp(transform.position);
            }
        }
    }

    private NetworkedPlayer realPerson;
    private float nextMoveTime = 0;
    private bool isStopped;

    /// <summary>
    /// While movement is locked, the path is cleared instead. A destination is set only on an
    /// active agent standing on the navmesh; on an off-mesh link, cancelOffMeshLink is raised
    /// first.
    /// </summary>
    public void SetDestination(Vector3 destination)
    {
        if (MovementLocked())
        {
            if (navAgent != null)
            {
                navAgent.ResetPath();
            }
            return;
        }

        if (navAgent != null && navAgent.isActiveAndEnabled && navAgent.isOnNavMesh)
        {
            if (navAgent.isOnOffMeshLink)
            {
                cancelOffMeshLink = true;
            }

            navAgent.destination = destination;
        }
    }
    private bool cancelOffMeshLink;
    /// <summary>
    /// Last time AIMovement saw the fire effect already playing. HavingTroublePathing reads it.
    /// </summary>
    private float lastFiring;
    /// <summary>
    /// Per-frame travel, averaged with weight 0.5 in AIMovement.
    /// </summary>
    [SerializeField]
    private float avgTravel;
    private float nextBestWeaponCheck;
    private float sqrMag;
    private float pauseFiringUntil;
    /// <summary>
    /// True when the agent's path is partial or invalid. Also true when the bot has not fired for
    /// over 5 seconds and averages under 0.01 units per frame; a bot pressed against a wall with
    /// avgTravel 0.002 and no shots for 6 seconds qualifies.
    /// </summary>
    public bool HavingTroublePathing()
    {
        if (navAgent != null && navAgent.isActiveAndEnabled && navAgent.isOnNavMesh)
        {
            if (navAgent.pathStatus != NavMeshPathStatus.PathComplete || (Time.time > lastFiring + 5f && avgTravel < .01f))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Remote removal request; only the master client destroys the bot.
    /// </summary>
    [PunRPC]
    protected void Remove()
    {
        if (PhotonNetwork.isMasterClient && this != null && photonView != null)
            PhotonNetwork.Destroy(gameObject);
    }
    public void DoDie()
    {
        if (aiController != null)
        {
            aiController.Die();
        }
    }
    /// <summary>
    /// Besides the base death handling, the agent is disabled so it stops steering a dead bot. With
    /// destroy set, the master removes the object 3 seconds later.
    /// </summary>
    protected override void DieStuff(bool destroy = false)
    {
        base.DieStuff(destroy);
        if (navAgent != null)
        {
            navAgent.enabled = false;
        }
        if (destroy)
        {
            StartCoroutine(WaitThenDestroy());
        }
    }
    private IEnumerator WaitThenDestroy()
    {
        yield return new WaitForSeconds(3f);
        if (PhotonNetwork.isMasterClient && this != null && photonView != null)
            PhotonNetwork.Destroy(gameObject);
    }
    private Vector3 lastOffMeshEndPos = Vector3.zero;
    /// <summary>
    /// Resets the eased aim point to 6 units ahead of the body pivot, or 6 units in a random
    /// horizontal direction when there is no body. Later aiming then starts from there instead of
    /// an old target.
    /// </summary>
    public void ZeroSmoothedTarget()
    {
        if (body != null && body.bodyPivot != null)
        {
            smoothedTarget = transform.position + body.bodyPivot.forward.normalized * 6;
        }
        else
        {
            smoothedTarget = transform.position + Quaternion.Euler(0f, Random.Range(0f, 360f), 0.0f) * Vector3.forward * 6;
        }
    }
    /// <summary>
    /// Re-evaluated every 0.5 to 1 seconds. Guns are preferred in the order heavy, medium, light,
    /// using the first with a descriptor and ammo, and melee is the fallback. A target closer than
    /// 2 units forces melee. A switch happens only when the chosen weapon is not already current.
    /// </summary>
    private void SelectBestWeapon()
    {
        if (Time.time >= nextBestWeaponCheck)
        {
            if (aiController.target != null)
            {
                sqrMag = Vector3.SqrMagnitude(transform.position - aiController.target.transform.position);
                // 4 is 2 units squared: a target 1.5 units away gives 2.25, which picks melee.
                if (sqrMag >= 4)
                {
                    if (heavyDescriptor != null && heavyAmmo > 0)
                    {
                        if (currentWeaponDescriptor != heavyDescriptor)
                        {
                            SwitchToGun(Weapon.Type.HEAVY);
                        }
                    }
                    else if (mediumDescriptor != null && mediumAmmo > 0)
                    {
                        if (currentWeaponDescriptor != mediumDescriptor)
                        {
                            SwitchToGun(Weapon.Type.MEDIUM);
                        }
                    }
                    else if (lightDescriptor != null && lightAmmo > 0)
                    {
                        if (currentWeaponDescriptor != lightDescriptor)
                        {
                            SwitchToGun(Weapon.Type.LIGHT);
                        }
                    }
                    else
                    {
                        if (currentWeaponDescriptor != meleeDescriptor)
                        {
                            SwitchToGun(Weapon.Type.MELEE);
                        }
                    }
                }
                else
                {
                    if (currentWeaponDescriptor != meleeDescriptor)
                    {
                        SwitchToGun(Weapon.Type.MELEE);
                    }
                }
            }
            else
            {
                if (heavyDescriptor != null && heavyAmmo > 0)
                {
                    if (currentWeaponDescriptor != heavyDescriptor)
                    {
                        SwitchToGun(Weapon.Type.HEAVY);
                    }
                }
                else if (mediumDescriptor != null && mediumAmmo > 0)
                {
                    if (currentWeaponDescriptor != mediumDescriptor)
                    {
                        SwitchToGun(Weapon.Type.MEDIUM);
                    }
                }
                else if (lightDescriptor != null && lightAmmo > 0)
                {
                    if (currentWeaponDescriptor != lightDescriptor)
                    {
                        SwitchToGun(Weapon.Type.LIGHT);
                    }
                }
                else if (currentWeaponDescriptor != meleeDescriptor)
                {
                    SwitchToGun(Weapon.Type.MELEE);
                }
            }
            nextBestWeaponCheck = Time.time + Random.Range(.5f, 1f);
        }
    }

    /// <summary>
    /// For 0.1 to 0.3 seconds, AIMovement clears the firing direction unless the bot is in melee.
    /// </summary>
    public void PauseFiring()
    {
        pauseFiringUntil = Time.time + Random.Range(.1f, .3f);
    }

    /// <summary>
    /// Per-frame bot step on the owning client. The transform trails the agent's simulated
    /// position. The aim point eases toward the target. A line-of-sight ray decides whether a
    /// firing direction exists, and that direction plus Violent and FireDelay drives the fire
    /// effect RPCs.
    /// </summary>
    private void AIMovement()
    {
        // While movement is locked, the agent is pinned to the transform with zero velocity and
        // speed. The destination is written only when it differs, so no repath is requested each
        // frame.
        if (navAgent != null && MovementLocked())
        {
            navAgent.nextPosition = transform.position;
            navAgent.velocity = Vector3.zero;
            if (navAgent.destination != transform.position)
            {
                navAgent.destination = transform.position;
            }
            navAgent.speed = 0f;
            return;
        }

        SelectBestWeapon();

        if (aiController == null || navAgent == null)
        {
            return;
        }

        lastAiPosition = transform.position;
        // Zero means not yet chosen. Random offsets make each bot sample a different part of the
        // Perlin noise, so bots do not aim in step.
        if (smoothTimeOffset == 0f)
        {
            smoothTimeOffset = Random.Range(0f, 100f);
        }

        if (smoothPerlinOffset == 0f)
        {
            smoothPerlinOffset = Random.Range(0f, 100f);
        }

        // nextPosition is where the agent simulated the bot to be. The flattened delta is how far
        // the transform lags behind it.
        Vector3 targetPos = navAgent.nextPosition;
        Vector3 positionDelta = targetPos - transform.position;
        positionDelta.y = 0;


        if (firstNavOp && positionDelta == Vector3.zero)
        {
            Debug.LogFormat("First nav op PositionDelta is zero");
        }
        // Halves toward each frame's travel: from 0.1 with no movement it goes 0.05, 0.025,
        // 0.0125, then 0.00625, dropping below the 0.01 stuck limit on the fourth frame.
        avgTravel = Mathf.Lerp(avgTravel, positionDelta.magnitude, .5f);
        // Turn rate in degrees per second for RotateTowards. It is 240, doubled on HARD,
        // quadrupled on PRO, and lowered to 200 while aiming or intending to fire.
        float currentSpeed = 240f;
        switch (GameController.difficulty)
        {
            case Difficulty.HARD:
                currentSpeed *= 2f;
                break;
            case Difficulty.PRO:
                currentSpeed *= 4f;
                break;
        }

        var lookAtQuat = positionDelta == Vector3.zero ? bodyRotation : Quaternion.LookRotation(positionDelta.normalized, Vector3.up);

        noAimRotation = lookAtQuat;
        bool aiming = false;

        navAgent.speed = SpeedMultiplier() * RunSpeed() * stutterStepMultiplier;
        if (stutterStepMultiplier != 1)
        {
            stutterStepMultiplier = Mathf.MoveTowards(stutterStepMultiplier, 1f, Time.deltaTime);
        }

        Vector2 direction = Vector2.zero;
        if (aiController.target != null && aiController.target.IsAlive())
        {
            // Perlin noise clamped to 0 to 1 is scaled to 0 to 10, then by aimStrength. At 6 or
            // more the aim point snaps to the target: noise 0.4 gives 3.6 on EASY, which eases,
            // and 8 on HARD, which snaps.
            smoothSpeed = Mathf.Lerp(0f, 10f, Mathf.InverseLerp(0f, 1f, Mathf.PerlinNoise(smoothPerlinOffset, Time.time + smoothTimeOffset)));
            smoothSpeed *= aimStrength;

            if (smoothSpeed >= 6f)
            {
                smoothedTarget = aiController.target.transform.position;
            }
            else
            {
                smoothedTarget = Vector3.Lerp(smoothedTarget, aiController.target.transform.position, smoothSpeed * Time.deltaTime);
            }

            // realDir holds the actual target for range and sight checks, and dir the eased aim
            // point the bot faces. realDistance is taken before y is zeroed, so range is 3D while
            // the ray is flat.
            Vector3 realDir = (aiController.target.transform.position - transform.position);
            Vector3 dir = (smoothedTarget - transform.position);
            var realDistance = realDir.magnitude;
            realDir.y = 0f;


            // Melee range from MeleeDistance is tripled for this check. Otherwise the weapon's
            // range is used.
            isMelee = MeleeDistance(out actualRange);

            if (!isMelee)
            {
                actualRange = range;
            }
            else
            {
                actualRange *= 3;
            }

            if (realDistance < actualRange)
            {
                // The ray starts half a unit up and tests only layer 10. A hit there means the
                // target counts as not visible.
                if (!Physics.Raycast(transform.position + (Vector3.up * .5f), realDir.normalized, realDistance, 1 << 10))
                {
                    lookAtQuat = dir == Vector3.zero ? bodyRotation : Quaternion.LookRotation(dir.normalized, Vector3.up);
                    noAimRotation = lookAtQuat;
                    // On a dino the body turns at the dino's rate, so a firing direction is given
                    // only when the target is within 20 degrees of the body's forward.
                    if (IsOnDino() && body != null && body.bodyPivot != null)
                    {
                        if (Vector3.Angle(realDir, body.bodyPivot.forward) <= 20f)
                        {
                            direction = new Vector2(dir.x, dir.z).normalized;
                            // With a shot lined up, the bot slows to walk speed and turns at 200
                            // degrees per second.
                            navAgent.speed = WalkSpeed();
                            currentSpeed = 200f;

                            aimIsBroken = false;
                            if (aiController != null)
                            {
                                lastAimBreakTarget = aiController.target;
                            }
                        }
                        else
                        {
                            direction = Vector3.zero;
                        }
                    }
                    else
                    {
                        direction = new Vector2(dir.x, dir.z).normalized;
                        navAgent.speed = WalkSpeed();
                        currentSpeed = 200f;

                        aimIsBroken = false;
                        if (aiController != null)
                        {
                            lastAimBreakTarget = aiController.target;
                        }
                    }
                }
                else if (aiController != null) // Cant see the target
                {
                    // Counts line-of-sight breaks against one target with a negative
                    // AiPhotonViewId. Each switch from visible to blocked adds one, staying
                    // blocked adds none, and the third break calls Berzerk and resets the count. A
                    // new target restarts tracking, and other targets clear it.
                    if (aiController.target != null && aiController.target.AiPhotonViewId() < 0)
                    {
                        if (aiController.target == lastAimBreakTarget)
                        {
                            if (!aimIsBroken)
                            {
                                numAimBreaks++;

                                if (numAimBreaks >= 3)
                                {
                                    if (aiController != null)
                                    {
                                        aiController.Berzerk();
                                    }
                                    numAimBreaks = 0;
                                }
                            }
                        }
                        else
                        {
                            lastAimBreakTarget = aiController.target;
                        }
                        aimIsBroken = true;
                    }
                    else
                    {
                        lastAimBreakTarget = null;
                        numAimBreaks = 0;
                    }
                }
            }

            aiming = true;
        }
        else
        {
            // Without a live target the aim point moves along with the bot, keeping its offset.
            smoothedTarget += positionDelta;
        }

        if (Time.time < pauseFiringUntil && !isMelee)
        {
            direction = Vector2.zero;
        }
        // Firing needs a direction and Violent. The shot starts after FireDelay: on MEDIUM, a
        // target lined up at 10 s gets StartFireEffect on the first frame after 11 s. Losing
        // either stops the effect and clears the intent.
        if (direction != Vector2.zero && Violent())
        {
            if (fireIntentStart == -1)
            {
                fireIntentStart = Time.time;
            }

            if (Time.time > fireIntentStart + FireDelay())
            {
                // StartFireEffect is sent once; while the effect plays, lastFiring is refreshed
                // instead.
                if (!fireEffect.IsPlaying())
                {
                    photonView.RPC("StartFireEffect", PhotonTargets.All);
                }
                else
                {
                    lastFiring = Time.time;
                }
            }
            lastAim = Time.time;
        }
        else
        {
            if (fireEffect.IsPlaying())
            {
                fireIntentStart = -1;
                photonView.RPC("StopFireEffect", PhotonTargets.All);
            }
            else if (fireIntentStart != -1)
            {
                fireIntentStart = -1;
            }
        }

        // Any pending fire intent also slows turning to 200 degrees per second.
        if (fireIntentStart != -1)
        {
            currentSpeed = 200f;
        }

        // Moves a fixed fraction of the gap each frame; at 60 fps that is about 11.7 percent. On a
        // dino, turning uses the dino's turnRate instead of currentSpeed.
        transform.position = Vector3.Lerp(transform.position, targetPos, 7f * Time.deltaTime);
        bodyRotation = Quaternion.RotateTowards(bodyRotation, IsOnDino() ? noAimRotation : lookAtQuat, Time.deltaTime * (IsOnDino() ? baseDinoObj.turnRate : currentSpeed));
        // Velocity comes from the transform's actual change this frame, not from the agent.
        moveVelocity = (transform.position - lastAiPosition) / (Time.deltaTime);

        return;
    }

    /// <summary>
    /// Frame-to-frame movement under 0.01 units counts as standing still, so small jitter does not
    /// walk the legs. moveDirection eases 20 percent per frame toward the latest displacement.
    /// </summary>
    protected override void PosePlayer()
    {
        Vector3 displacement = transform.position - lastPos;
        displacement.y = 0;
        if (displacement.magnitude < .01f)
        {
            displacement = Vector3.zero;
        }

        moveDirection = Vector3.Lerp(moveDirection, displacement, .2f);

        // While mounting, the pose is held idle. lastPos is still updated so the next frame's
        // displacement does not include the skipped motion.
        if (_mounting)
        {
            AnimTransition(AnimationState.IDLE);
            lastPos = transform.position;
            return;
        }
        // Only the owner writes bodyRotation to the model here.
        if (photonView.isMine && body != null && body.bodyPivot != null)
        {
            body.bodyPivot.rotation = bodyRotation;
        }
        if (body != null && body.headPivot != null)
        {
            body.headPivot.localRotation = Quaternion.identity;
        }
        // Moving legs face the direction ComputeLegDirection derives. Standing legs face the body
        // and play idle or idle-shoot, depending on the fire effect.
        if (displacement != Vector3.zero)
        {
            if (body != null && body.bodyPivot != null)
            {
                targetLegDirection = ComputeLegDirection(moveDirection, body.bodyPivot.forward);
            }
        }
        else
        {
            if (fireEffect.IsPlaying())
            {
                AnimTransition(AnimationState.IDLE_SHOOT);
            }
            else
            {
                AnimTransition(AnimationState.IDLE);
            }
            if (body != null && body.bodyPivot != null)
            {
                targetLegDirection = body.bodyPivot.forward;
            }
        }

        if (body != null && body.legsPivot != null)
        {
            if (_mounting || IsOnDino())
            {
                body.legsPivot.forward = body.bodyPivot.forward;
            }
            else
            {
                // Legs turn toward the target direction by at most 40 units of vector change per
                // second, rather than snapping.
                body.legsPivot.forward = Vector3.MoveTowards(body.legsPivot.forward, targetLegDirection, 40f * Time.deltaTime);
            }
        }

        if (baseDinoObj != null && body != null && body.bodyPivot != null)
        {
            baseDinoObj.transform.rotation = body.bodyPivot.rotation;
        }

        lastPos = transform.position;
    }
    /// <summary>
    /// MatchManager is told the bot left only when an instance is available.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (MatchManager.Instance() != null)
        {
            MatchManager.Instance().OnAILeft(this);
        }
    }
    /// <summary>
    /// True when healthTarget is at or below the difficulty threshold and a pack is carried. On
    /// MEDIUM, 0.5 with one pack heals.
    /// </summary>
    public bool ShouldHeal()
    {
        if (healthTarget <= healThreshold && healthPacks > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A bot on a dino never needs a gun. Otherwise any gun with ammo, or a melee weapon above
    /// COMMON rarity, is enough; a gun with zero ammo does not count.
    /// </summary>
    public bool NeedsGun()
    {
        if (IsOnDino())
        {
            return false;
        }
        if (heavyDescriptor != null && heavyAmmo > 0)
        {
            return false;
        }
        if (mediumDescriptor != null && mediumAmmo > 0)
        {
            return false;
        }
        if (lightDescriptor != null && lightAmmo > 0)
        {
            return false;
        }
        if (meleeDescriptor != null && meleeDescriptor.rarity != Rarity.COMMON)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only an empty slot counts as a need, and for melee also a COMMON weapon. Ammo is not
    /// considered here.
    /// </summary>
    public bool NeedsGunType(Weapon.Type gunType)
    {
        switch (gunType)
        {
            case Weapon.Type.LIGHT:
                if (lightDescriptor == null)
                {
                    return true;
                }
                break;

            case Weapon.Type.MEDIUM:
                if (mediumDescriptor == null)
                {
                    return true;
                }
                break;

            case Weapon.Type.HEAVY:
                if (heavyDescriptor == null)
                {
                    return true;
                }
                break;

            case Weapon.Type.MELEE:
                if (meleeDescriptor == null || meleeDescriptor.rarity == Rarity.COMMON)
                {
                    return true;
                }
                break;
        }

        return false;
    }

    /// <summary>
    /// A null crate needs nothing. Only weapon pickups are checked, and the first one of a needed
    /// type answers true.
    /// </summary>
    public bool NeedsGunFromCrate(CratePickup crate)
    {
        if (crate == null)
            return false;

        foreach (var c in crate.contents)
        {
            WeaponPickup wp = c as WeaponPickup;
            if (wp != null && NeedsGunType(wp.GetGunType()))
            {
                return true;
            }
        }

        return false;
    }

    public override void InformOfAttackedTeammate(NetworkedPlayer attacker)
    {
        if (aiController != null)
        {
            aiController.TeammateHit(attacker);
        }
    }

    public virtual void InformOfAttackingTeammate(NetworkedPlayer target)
    {
        if (aiController != null)
        {
            aiController.TeammateAttacking(target);
        }
    }

    public bool TargetingDino()
    {
        if (aiController == null)
        {
            return false;
        }

        return aiController.TargetingDino();
    }

    /// <summary>
    /// Eased aim point: it lags behind the target, and smoothSpeed controls how fast it catches up.
    /// </summary>
    private Vector3 smoothedTarget;
    private float smoothSpeed;
    private float smoothTimeOffset;
    private float smoothPerlinOffset;
    /// <summary>
    /// Set per difficulty in Start; multiplies the Perlin-based aim speed.
    /// </summary>
    private float aimStrength;
    private NavMeshHit surfaceHit;
    private Vector3 lastAiPosition;
    private bool isMelee;
    /// <summary>
    /// Range used this frame: weapon range, or tripled melee range.
    /// </summary>
    private float actualRange = 0f;
    /// <summary>
    /// Facing the body turns toward while on a dino.
    /// </summary>
    private Quaternion noAimRotation;

    /// <summary>
    /// Default value, replaced per difficulty in Start; ShouldHeal compares healthTarget against
    /// it.
    /// </summary>
    private float healThreshold = .6f;

    private bool firstNavOp = false;

    /// <summary>
    /// State for the line-of-sight break count that can trigger Berzerk in AIMovement.
    /// </summary>
    private NetworkedPlayer lastAimBreakTarget;
    private int numAimBreaks;
    private bool aimIsBroken;
}

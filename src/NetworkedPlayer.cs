/*
 * Runs one networked player, local human, remote copy or AI subclass, on Photon PUN: body
 * building, spawning, movement, damage and death, dino riding, and the carried weapons, clothing,
 * ammo and health packs. Create instantiates the object and sends a buffered SetUpPlayer RPC that
 * builds the body on every client; DoSpawn or DoSpawnWithPosition then make the owner run Spawn,
 * which tells the other clients through SpawnRPC. Each Update the owner runs input, zone damage
 * and healing, while copies interpolate toward the state that OnPhotonSerializeView streams in a
 * fixed order. Hit RPCs reach every copy, but only the owner lowers health and broadcasts Die,
 * which fills the death crate. Static fields hold state shared by all instances: the local player,
 * the observer, the view-to-player lookup and the avoidance radii of every non-local player.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AI;

public class NetworkedPlayer : Photon.PunBehaviour {
    public static PhotonPlayer leaderPhotonPlayer = null;
    public static int leaderAiPhotonViewId = -2;

    protected PhotonPlayer leaderPhotonPlayer_last = null;
    /// <summary>
    /// Set in SetUpPlayer only on the local human's own instance, so other code can read the chosen
    /// head id without holding a player reference.
    /// </summary>
    public static string staticHeadId = string.Empty;

    public Weapon.Type weaponType;

    /// <summary>
    /// -1 means no team; HasTeam counts any value of 0 or more as assigned. It changes only through
    /// AssignTeam, called either as an RPC or from OnPhotonSerializeView when the streamed team id
    /// differs.
    /// </summary>
    public int teamId = -1;
    /// <summary>
    /// Copy of myPlayer's teamId, written only inside AssignTeam when the instance being assigned
    /// is myPlayer.
    /// </summary>
    public static int myTeam = -1;
    protected int leaderAiPhotonViewId_last = -2;
    /// <summary>
    /// Written on every owner-side hit in HitCheck and MeleeHitCheck.
    /// </summary>
    private float lastHitTime;

    /// <summary>
    /// Health as a fraction of full: 1 is full and 0 causes death. The owner lowers it directly on
    /// damage and moves it toward healthTarget in ProcessHealth; remote copies get it from the
    /// stream, sent as health × 100.
    /// </summary>
    public float health = 1;
    /// <summary>
    /// Value that health drifts toward. Damage lowers both by the same amount, while a health pack
    /// raises only this one, so health climbs over time instead of jumping.
    /// </summary>
    public float healthTarget = 1;
    public float maxHealth = 1;
    private float initialRegenWait = 4;
    [HideInInspector]
    public float closestSqDistToRealPlayer;

    /// <summary>
    /// Speed WalkSpeed returns while aiming with a melee weapon. The Range attribute keeps
    /// inspector values between 1 and 20.
    /// </summary>
    [SerializeField]
    [Range(1, 20)]
    protected float walkSpeed_melee = 6;
    
    /// <summary>
    /// Speed while aiming with a ranged weapon. By default it is slower than the melee walk (4
    /// against 6).
    /// </summary>
    [SerializeField]
    [Range(1, 20)]
    protected float walkSpeed_range = 4;
    
    /// <summary>
    /// Base speed when not aiming. Awake copies it into modifiedRunSpeed, hit slowdowns recover
    /// back to it, and SyncedMovement derives its chase speeds from it.
    /// </summary>
    [SerializeField]
    [Range(1, 20)]
    protected float runSpeed = 10;

    /// <summary>
    /// Layers that the aim-assist overlap sphere in InputMovement searches for candidate targets.
    /// </summary>
    [SerializeField]
    private LayerMask grenadeTargetMask = 0;

    /// <summary>
    /// Layers whose geometry, when a raycast from 2 units up meets it within the distance to a
    /// candidate, stops that candidate from becoming the aim-assist target.
    /// </summary>
    [SerializeField]
    private LayerMask aimAssistBlockMask = 0;

    [SerializeField]
    private GameObject spawnEffect;
    /// <summary>
    /// Run speed after hit slowdowns. SlowRunSpeed lowers it, and UpdateRunSpeed eases it back to
    /// runSpeed once any stun has ended.
    /// </summary>
    protected float modifiedRunSpeed;

    [SerializeField]
    protected SphereCollider sphereCollider = null;

    [SerializeField]
    protected FireEffect fireEffect;

    [SerializeField]
    private HealthBar healthBar;
    
    [SerializeField]
    private Animator HealthUI;
    
    [SerializeField]
    protected EmoteEffect[] emoteEffects;

    /// <summary>
    /// Starts as the shared default descriptor. Die compares by reference against
    /// Weapon.defaultDescriptor, so the default melee weapon is never put into the death crate.
    /// </summary>
    protected Weapon.WeaponDescriptor meleeDescriptor = Weapon.defaultDescriptor;
    /// <summary>
    /// Rounds carried per weapon class. The owner changes them, and copies are overwritten on every
    /// stream update. Die first raises any count below one pickup's worth up to that worth, then
    /// turns whole pickups' worth into crate items.
    /// </summary>
    protected int lightAmmo = 30;
    protected int mediumAmmo = 30;
    protected int heavyAmmo = 30;
    /// <summary>
    /// Descriptor of the weapon actually rigged on the body. It is null until the first equip
    /// coroutine finishes; speed, aim quad, melee reach and gun switching all read it.
    /// </summary>
    protected Weapon.WeaponDescriptor currentWeaponDescriptor = null;

    // These are the descriptors whose actual item objects are currently carried:
    protected Weapon.WeaponDescriptor lightDescriptor = null;
    protected Weapon.WeaponDescriptor mediumDescriptor = null;
    protected Weapon.WeaponDescriptor heavyDescriptor = null;

    // These are the descriptors whose actual item objects are currently carried:
    private Clothing.ClothingComboDescriptor headDescriptor = null;
    private Clothing.ClothingComboDescriptor faceDescriptor = null;
    private Clothing.ClothingComboDescriptor bodyDescriptor = null;
    private Clothing.ClothingComboDescriptor legsDescriptor = null;
    private Clothing.ClothingComboDescriptor feetDescriptor = null;
    /// <summary>
    /// The backpack is left out of ClothingDescriptors and UpdateClothingStats, but it still goes
    /// into the death crate and is compared in IsPickupWorthwhile.
    /// </summary>
    private Clothing.ClothingComboDescriptor backpackDescriptor = null;

    /// <summary>
    /// Looping sound whose volume follows zoneDamageVolumeTarget in ProcessPlayArea; it is only
    /// driven on the local human's instance.
    /// </summary>
    [SerializeField]
    private AudioSource zoneDamageSource = null;
    /// <summary>
    /// Light ammo limit before any bonus; UpdateAmmoCapacities replaces it with the carried light
    /// descriptor's capacity.
    /// </summary>
    private int smgCapacity = 90;
    /// <summary>
    /// Photon view ids of light ammo pickups this player has absorbed, oldest first. Dropping ammo,
    /// in Die or DropExtraAmmo, releases these same ids instead of making new pickups, so a drop
    /// can only happen while an id is left.
    /// </summary>
    private List<int> smgAmmoPickupIds = new List<int>();
    /// <summary>
    /// Three out-of-zone particle tiers, 0, 1 and 2; PlayOutOfZoneEffect plays at most one of them
    /// and stops the others.
    /// </summary>
    [SerializeField]
    private ParticleSystem zoneDamage0 = null;
    [SerializeField]
    private ParticleSystem zoneDamage1 = null;
    [SerializeField]
    private ParticleSystem zoneDamage2 = null;
    /// <summary>
    /// Ambient out-of-zone sound; ProcessPlayArea eases its volume toward zoneAudioTargetVolume and
    /// starts or stops it at zero.
    /// </summary>
    [SerializeField]
    private AudioSource zoneAudio = null;
    private int shotgunCapacity = 12;
    /// <summary>
    /// Added on top of the base capacity wherever ammo limits are checked or clamped.
    /// </summary>
    private int smgBonusCapacity = 0;
    private List<int> shotgunAmmoPickupIds = new List<int>();
    private int shotgunBonusCapacity = 0;
    private int rifleCapacity = 45;
    private List<int> rifleAmmoPickupIds = new List<int>();
    private int rifleBonusCapacity = 0;
    /// <summary>
    /// Carried health packs. UseHealth spends one, and GiveHealthPickup adds one only while below
    /// healthPackCapacity.
    /// </summary>
    protected int healthPacks = 0;
    private int healthPackCapacity = 2;
    /// <summary>
    /// View ids of absorbed health pickups, released in order when the player is over capacity or
    /// dies.
    /// </summary>
    private List<int> healthPickupIds = new List<int>();
    protected int grenades = 0;
    private int grenadeCapacity = 1;
    private List<int> grenadePickupIds = new List<int>();

    /// <summary>
    /// Movement scale from clothing, set in UpdateClothingStats. SpeedMultiplier returns the dino's
    /// value instead while a riding model exists.
    /// </summary>
    protected float speedMultiplier = 1f;
    /// <summary>
    /// Fraction of incoming damage removed: hit processing multiplies damage by 1 minus this, so
    /// 0.25 turns 0.4 damage into 0.3.
    /// </summary>
    protected float damageResistance = 0;
    /// <summary>
    /// Scales the camera field of view through ChangeCameraFov for the local human.
    /// </summary>
    public float visibilityMultiplier = 1f;

    /// <summary>
    /// Field of view chosen in Start from the screen aspect; clothing visibility scales from this
    /// value, not from the camera's current one.
    /// </summary>
    private float baseFov;
    /// <summary>
    /// IsAlive needs hasSpawned true and isDead false. Spawn refuses to run once either flag is
    /// set, so one object spawns once per life.
    /// </summary>
    public bool hasSpawned = false;
    public bool isDead = false;

    /// <summary>
    /// Created in SetUpPlayer. Several coroutines wait for it to be non-null because equip and
    /// spawn RPCs can arrive before the setup RPC has built it.
    /// </summary>
    protected Body body;
    protected Weapon weapon;
    protected Head head;

    /// <summary>
    /// Local human's instance, set only in Create for a locally owned view. Many branches compare
    /// against it to tell the local player apart from remote copies and AIs.
    /// </summary>
    public static NetworkedPlayer myPlayer = null;
    /// <summary>
    /// Cleared in Create and filled in Die from the local player's worn and carried gear.
    /// </summary>
    public static Clothing.ClothingComboDescriptor[] myClothingDescriptors = null;
    public static Weapon.WeaponDescriptor[] myGunDescriptors = null;
    /// <summary>
    /// Static lookup from Photon view to player. Start fills it and OnDestroy empties it;
    /// TryGetFromPhotonView reads it.
    /// </summary>
    protected static Dictionary<PhotonView, NetworkedPlayer> photonViewDictionary = new Dictionary<PhotonView, NetworkedPlayer>();
    /// <summary>
    /// Head id from the setup JSON; SetUpPlayer builds the head and body from it.
    /// </summary>
    public string HeadId() { return headId; } protected string headId = string.Empty;
    private Vector3 defaultLocalScale = Vector3.zero;
    /// <summary>
    /// Crate that receives this player's items on death. crateId arrives through RegisterCrate or
    /// the stream, and Crate() resolves the view lazily because the crate object may not exist yet
    /// when the id is known.
    /// </summary>
    private CratePickup crate = null;
    private int crateId = -1;
    /// <summary>
    /// Displacement per second: InputMovement writes it for the owner and SyncedMovement for remote
    /// copies.
    /// </summary>
    public Vector3 moveVelocity;
    /// <summary>
    /// Picks which navmesh area mask movement and lunges sample; it switches to the dino's group
    /// while riding.
    /// </summary>
    public E_NAV_GROUP navGroup = E_NAV_GROUP.HUMAN;

    /// <summary>
    /// Filled with the VisVolume layer bit on the first UpdateVisRadius call.
    /// </summary>
    private LayerMask visCastMask = 0;
    /// <summary>
    /// This player's radius for player-to-player avoidance; 0.6 on foot, the dino's value while
    /// riding.
    /// </summary>
    protected float navRadius = 0.6f;
    [SerializeField]
    private GameObject aimLine;

    /// <summary>
    /// Player the roof triggers currently track; only SetObserver changes it.
    /// </summary>
    public static NetworkedPlayer observerPlayer = null;
    public static Transform observerTransform = null;
    private float xpMultiplier = 1f;

    protected float range = 10f;

    [HideInInspector]
    public WorldDinosaur currentDino = null;

    [SerializeField]
    private Material aimVisualMat;
    private EmoteEffect emoteEffect;

    /// <summary>
    /// Eased radius that grows toward fullVisRadius while the VisVolume ray hits and shrinks to 0
    /// otherwise; SqrVisRadius squares it.
    /// </summary>
    private float visRadius = 0;
    private float visRadiusTarget = 0;
    private const float fullVisRadius = 0.25f;
    /// <summary>
    /// Time of the next visibility raycast. Casts are limited to one per visCastPeriod (0.1 s),
    /// while the easing of visRadius runs every frame.
    /// </summary>
    private float nextVisCast;
    private const float visCastPeriod = 0.1f;
    private Vector3 visCastVector;

    /// <summary>
    /// Spawn point used by Spawn for everyone except the local human. It is streamed, so teammates
    /// can draw each other's spawn markers and AIs can react to it.
    /// </summary>
    [HideInInspector]
    public Vector3 nextSpawnPosition = Vector3.zero;
    /// <summary>
    /// Set by DoSpawn to a random yaw or by DoSpawnWithPosition to face the world origin; Spawn
    /// applies it to the leg, body and head pivots.
    /// </summary>
    private Quaternion spawnRotation = Quaternion.identity;
    /// <summary>
    /// Last hit direction; Die uses it as the ragdoll impulse direction.
    /// </summary>
    private Vector3 lastHitDirection = Vector3.zero;


    /// <summary>
    /// Together with lastHitReportTime, makes ReportHit skip repeats from the same shooter within 2
    /// seconds.
    /// </summary>
    private int lastReportedHittingPlayerId = -1;
    /// <summary>
    /// Sorted list kept on myPlayer; an entry's index also picks its spawn marker slot in
    /// ShowTeamSpawns.
    /// </summary>
    private List<NetworkedPlayer> teammates = new List<NetworkedPlayer>();
    /// <summary>
    /// Last spawn point already drawn on the map. It starts 1000 units up so that the first real
    /// spawn point always counts as new.
    /// </summary>
    private Vector3 shownSpawn = Vector3.up * 1000;
    protected CapsuleCollider _capsuleCollider;
    private Collider[] _colliders;

    /// <summary>
    /// avgDmg falls toward 0 by 0.2 per second, so hits close together add up into a stronger
    /// ragdoll impulse.
    /// </summary>
    protected float dmgFalloff = 0.2f;
    /// <summary>
    /// Spawn point of the local human; SetMySpawnPosition is its only writer.
    /// </summary>
    private static Vector3 mySpawnPosition;
    private const string prefabPath = "Prefabs/NetworkedPlayer";
    /// <summary>
    /// Quad drawn under the local player while attacking. Update eases its alpha and auto-aim
    /// amounts and pushes them as global shader floats only when they change, avoiding a shader
    /// call each frame.
    /// </summary>
    private GameObject aimVisual;
    private MeshFilter aimVisualMeshFilter;
    private float lastAimVisualAlpha = -1;
    private float lastAimVisualAutoAim = -1;
    private float aimVisualAlpha = 0;
    private float aimVisualAutoAim = 0;
    /// <summary>
    /// Half-width and length of the ranged aim quad, in the player's local units.
    /// </summary>
    const float shootAimWidth = 0.2f;
    const float shootAimLength = 6;
    /// <summary>
    /// Set once a reward weapon is freshly equipped; it ends GuaranteeBonusGun's retry loop and
    /// lets the saved bonus key be deleted.
    /// </summary>
    private bool receivedBonusGun = false;

    private Vector3 delayedFire = Vector3.zero;

    private TutorialManager tutorialManager = null;

    /// <summary>
    /// Running field-of-view tween. UpdateClothingStats kills it before starting a new one so two
    /// tweens never fight over the camera.
    /// </summary>
    private Job wideViewJob;
    protected int lastArea = -1;

    private float lastHitReportTime = 0;
    /// <summary>
    /// Reusable buffer for the non-allocating overlap query; at most 20 colliders are looked at per
    /// aim-assist refresh.
    /// </summary>
    private Collider[] aimAssistTargets = new Collider[20];
    /// <summary>
    /// Rate for turning the body while aiming. It drops to 0 when the aim-assist target changes and
    /// eases back up, so the body turns slowly toward a new target before speeding up.
    /// </summary>
    private float aimSpeed = 15;

    private int selectedEmote = -1;

    /// <summary>
    /// Reused NavMeshHit results for movement sampling and edge raycasts in InputMovement.
    /// </summary>
    private UnityEngine.AI.NavMeshHit navSampleHit;
    private UnityEngine.AI.NavMeshHit navRaycastHit;
    /// <summary>
    /// Distance this frame's input would move. After building the step it is scaled by 1.5 and
    /// becomes the tolerance for jumping straight to the sampled navmesh point.
    /// </summary>
    private float intendedDist;
    private const float cheatDist = 1f;
    /// <summary>
    /// Unit-length move and aim directions; CameraOffset blends them to lead the camera.
    /// </summary>
    private Vector3 moveOffset = Vector3.zero;
    private Vector3 attackOffset = Vector3.zero;
    
    private float nextHurtSound = 0;

    /// <summary>
    /// Values filled by fireEffect.GetOneOffAttackParameters before they are sent in the
    /// DoOneOffAttack RPC.
    /// </summary>
    private Vector3 oneOff_origin;
    private Vector3 oneOff_direction;
    private int numOneOffBursts;
    /// <summary>
    /// Counts failed attack attempts in a row; the third one may switch guns and resets it.
    /// </summary>
    private int numFailedOneOffAttacks = 0;
    
    /// <summary>
    /// Three candidate exit points, left, right and behind, refilled by each SelectDismountPosition
    /// call.
    /// </summary>
    private Vector3[] dismountAttemptPositions = new Vector3[3];

    // Used for lerping:
    private Vector3 syncedPosition = Vector3.zero;
    protected Quaternion syncedBodyRotation = Quaternion.identity;
    /// <summary>
    /// Rotation target shared by InputMovement and the mount and dismount coroutines.
    /// </summary>
    protected Quaternion bodyRotation = Quaternion.identity;
    
    /// <summary>
    /// The first received stream update snaps the position instead of interpolating from the
    /// creation point 100 units below the origin.
    /// </summary>
    private bool isInitialized = false;

    // Used to determine if we should check spawn positions for the AI players:
    private Vector3 lastSpawnPosition = Vector3.zero;
    /// <summary>
    /// Team id read from the stream, so AssignTeam runs only when it changes to a real team.
    /// </summary>
    private int newTeamId = -1;
    /// <summary>
    /// Makes TryRegisterAsMyTeammate act once, after both this player and myPlayer have teams.
    /// </summary>
    private bool triedRegisterAsMyTeammate = false;

    /// <summary>
    /// Buffer of 6 for TryGrabAmmo's overlap; further nearby pickups are not seen in that call.
    /// </summary>
    private Collider[] ammoColliders = new Collider[6];
    private List<AmmoPickup> grabbedAmmoPickups = new List<AmmoPickup>();
    /// <summary>
    /// Nearby items reported by trigger callbacks. Each list is sorted by distance on every change,
    /// so element 0 is the one the prompt or comparison UI shows.
    /// </summary>
    private List<WorldDinosaur> proximalDinos = new List<WorldDinosaur>();
    private Dictionary<Clothing.Type, List<ClothingPickup>> proximalClothingPickups = new Dictionary<Clothing.Type, List<ClothingPickup>>();
    private Dictionary<Weapon.Type, List<WeaponPickup>> proximalWeaponPickups = new Dictionary<Weapon.Type, List<WeaponPickup>>();
    private List<HealthPickup> proximalHealthPickups = new List<HealthPickup>();
    // SYNCRONIZED ANIMATIION VARIABLES
    private AnimationState animationState = AnimationState.IDLE;
    // ----------------------------------
    protected Vector3 lastPos = Vector3.zero;
    /// <summary>
    /// Direction the legs turn toward in PosePlayer.
    /// </summary>
    protected Vector3 targetLegDirection = Vector3.zero;
    /// <summary>
    /// Damage taken recently, falling off at dmgFalloff per second; Die gets it to scale the
    /// ragdoll impulse.
    /// </summary>
    protected float avgDmg;
        
    /// <summary>
    /// AnimTransition ignores non-forced changes within tickRate (0.1 s) of this time.
    /// </summary>
    private float lastStateChange = 0;
    protected Animator _animator;
    /// <summary>
    /// Found lazily in the body's children, because the body is created after Awake; it stays null
    /// until SetUpPlayer has run.
    /// </summary>
    protected Animator animator {
        get {
            if (_animator == null && body != null) {
                _animator = body.GetComponentInChildren<Animator>();
            }
            return _animator;
        }
    }
    /// <summary>
    /// Limits the aim bookkeeping in InputMovement to once per 0.15 s.
    /// </summary>
    protected float nextFire = 0;
    protected const double inputDelay = 0.2;
    /// <summary>
    /// Minimum seconds between non-forced animation state changes.
    /// </summary>
    protected const double tickRate = 0.1;
    protected float lastUpdate = 0;
    /// <summary>
    /// For aimSmoothTime (0.5 s) after lastAim, InputMovement's body rotation keeps 90% of the
    /// current facing, so walking does not immediately turn the player away from where they aimed.
    /// </summary>
    protected float lastAim = 0;
    protected const float aimSmoothTime = 0.5f;


    public bool HasTeam() {
        return teamId >= 0;
    }

    /// <summary>
    /// RPC, also called locally from OnPhotonSerializeView when the streamed team differs. Every
    /// time a team is set on an AI, the match manager places it near a human teammate.
    /// </summary>
    [PunRPC]
    protected void AssignTeam(int teamId) {
        Debug.LogErrorFormat("Assigning {0} to team {1}", name, teamId);
        this.teamId = teamId;
        if (this is AIPlayer) {
            MatchManager.Instance().PlaceAINearHumanTeammate(this);
        }
        if (this == myPlayer) {
            myTeam = teamId;
        }
    }

    public float SqrVisRadius() {
        return visRadius * visRadius;
    }

    /// <summary>
    /// Only myPlayer calls this, from Update. A ray from the main camera to a point 1 unit above
    /// this player is tested against VisVolume triggers; a hit while alive targets fullVisRadius
    /// (0.25), otherwise 0. The easing factor is 3 × deltaTime, so at 60 fps each frame covers 5%
    /// of the remaining gap.
    /// </summary>
    private void UpdateVisRadius() {
        if (visCastMask == 0) {
            visCastMask = 1 << LayerMask.NameToLayer("VisVolume");
        }
        if (Time.time >= nextVisCast) {
            
            // Camera-to-player vector; its length limits the ray, so only volumes between the
            // camera and the player count.
            visCastVector = transform.position + Vector3.up - UnityEngine.Camera.main.transform.position;
            if (IsAlive() && Physics.Raycast(UnityEngine.Camera.main.transform.position, visCastVector.normalized, visCastVector.magnitude, visCastMask, QueryTriggerInteraction.Collide)) {
                visRadiusTarget = fullVisRadius;
            } else {
                visRadiusTarget = 0;
            }
            nextVisCast = Time.time + visCastPeriod;
        }
        if (visRadius != visRadiusTarget) {
            visRadius = Mathf.Lerp(visRadius, visRadiusTarget, 3 * Time.deltaTime);
        }
    }

    /// <summary>
    /// Switches nav group, avoidance radius and hitbox between the dino prefab's values and the
    /// on-foot defaults (0.6 nav radius, 0.63 hitbox), then reshapes the aim quad for the new
    /// attack. null means dismounted.
    /// </summary>
    protected void SetDino(WorldDinosaur dino) {
        currentDino = dino;
        if (dino != null) {
            if (this == myPlayer) {
                // The local player's pickup comparisons are cleared on mounting; while riding, the
                // comparison callbacks pass null to the UI.
                UIManager.Instance().ClearAllComparisons();
            }
            SetNavGroup(dino.basePrefab.navGroup);
            SetNavRadius(dino.basePrefab.navRadius);
            SetHitboxRadius(dino.basePrefab.hitboxRadius);
        } else {
            SetNavGroup(E_NAV_GROUP.HUMAN);
            SetNavRadius(0.6f);
            SetHitboxRadius(0.63f);
        }
        ConfigureAimVisual();
    }

    /// <summary>
    /// Needs both the world dino and the instantiated riding model; while mounting or dismounting
    /// one can exist without the other.
    /// </summary>
    public bool IsOnDino() {
        return currentDino != null && baseDinoObj != null;
    }

    protected float NavRadius() {
        return navRadius;
    }

    protected CapsuleCollider capsuleCollider {
        get {
            if (_capsuleCollider == null) {
                _capsuleCollider = GetComponent<CapsuleCollider>();
            }
            return _capsuleCollider;
        }
    }

    protected void SetHitboxRadius(float radius) {
        capsuleCollider.radius = radius;
    }

    /// <summary>
    /// Updates the NavMeshObstacle, the field and the shared radii table used by InputMovement;
    /// UpdateRadius skips the table for myPlayer.
    /// </summary>
    protected virtual void SetNavRadius(float radius) {
        GetComponent<NavMeshObstacle>().radius = radius;

        this.navRadius = radius;
        UpdateRadius(radius);
    }

    protected virtual void SetNavGroup(E_NAV_GROUP grp) {
        this.navGroup = grp;
    }

    [HideInInspector]
    public BaseDinosaur baseDinoObj = null;

    /// <summary>
    /// While a riding model exists, its movement multiplier replaces clothing speed rather than
    /// combining with it.
    /// </summary>
    protected float SpeedMultiplier() {
        if (baseDinoObj != null) {
            return baseDinoObj.movementMultiplier;
        } else {
            return speedMultiplier;
        }
    }

    /// <summary>
    /// Roof triggers are driven by hand: a downward sphere cast finds RoofTrigger volumes around
    /// the old observer, which get an exit call, then the new observer's volumes get an enter call.
    /// Passing null runs only the exit half and keeps the old observer fields.
    /// </summary>
    public static void SetObserver(NetworkedPlayer player) {
        if (observerPlayer != null) {
            var oldCap = observerPlayer.GetComponent<CapsuleCollider>();
            // Starts 5 units above the capsule and travels 10 down with the capsule's radius,
            // covering from 5 above to 5 below its position; trigger colliders are included.
            var oldHits = Physics.SphereCastAll(oldCap.transform.position + Vector3.up * 5, oldCap.radius, Vector3.down, 10, 1 << LayerMask.NameToLayer("RoofTrigger"), QueryTriggerInteraction.Collide);
            foreach (RaycastHit oldHit in oldHits) {
                var trigger = oldHit.collider.GetComponent<RoofTrigger>();
                if (trigger != null) {
                    trigger.OnTriggerExit(oldCap);
                }
            }
        }
        if (player == null) {
            return;
        }
        observerPlayer = player;
        observerTransform = player.transform;
        var cap = player.GetComponent<CapsuleCollider>();
        var hits = Physics.SphereCastAll(cap.transform.position + Vector3.up * 5, cap.radius, Vector3.down, 10, 1 << LayerMask.NameToLayer("RoofTrigger"), QueryTriggerInteraction.Collide);
        foreach (RaycastHit hit in hits) {
            var trigger = hit.collider.GetComponent<RoofTrigger>();
            if (trigger != null) {
                trigger.OnTriggerEnter(cap);
            }
        }
    }

    /// <summary>
    /// Finds only players whose Start has already run, since Start fills the table.
    /// </summary>
    public static bool TryGetFromPhotonView(PhotonView view, out NetworkedPlayer player) {
        return photonViewDictionary.TryGetValue(view, out player);
    }

    #region NAV RADIUS
    /// <summary>
    /// Overwrites this player's entry in the shared table; the local player never has an entry, so
    /// it never avoids itself.
    /// </summary>
    protected void UpdateRadius(float radius) {
        if (this != myPlayer) {
            radii[this] = radius;
        }
    }

    /// <summary>
    /// Maps every child collider to this player, and for AI instances also under AIPlayer, so hit
    /// and aim-assist code can go from a collider to its owner. It runs at the end of SetUpPlayer,
    /// after the body's colliders exist, and adds the current radius to the avoidance table for
    /// non-local players.
    /// </summary>
    protected void RegisterColliders() {
        var dictMan = ColliderDictionaryManager.Instance;
        foreach (Collider collider in colliders) {
            dictMan.Register<NetworkedPlayer>(collider, this);
            if (this is AIPlayer) {
                dictMan.Register<AIPlayer>(collider, (AIPlayer)this);
            }
        }
        if (this != myPlayer) {
            if (!radii.ContainsKey(this)) {
                radii.Add(this, NavRadius());
            }
        }
    }

    /// <summary>
    /// Reverse of RegisterColliders, called from OnDestroy. In the editor, a missing manager or
    /// collider during teardown is skipped instead of raising an error.
    /// </summary>
    protected void DeregisterColliders() {
        var dictMan = ColliderDictionaryManager.Instance;
        foreach (Collider collider in colliders) {
            if (Application.isEditor && (dictMan == null || collider == null)) {
                continue;
            }
            dictMan.Deregister<NetworkedPlayer>(collider);
            if (this is AIPlayer) {
                dictMan.Deregister<AIPlayer>(collider);
            }
        }
        radii.Remove(this);
    }

    /// <summary>
    /// Avoidance radius of every non-local player, keyed by instance; InputMovement walks through
    /// it every frame.
    /// </summary>
    private static Dictionary<NetworkedPlayer, float> radii = new Dictionary<NetworkedPlayer, float>();
    #endregion

    /// <summary>
    /// Filled once, including inactive children; colliders added to the children later are not in
    /// the array, so the first read has to come after SetUpPlayer has parented the body.
    /// </summary>
    public Collider[] colliders {
        get {
            if (_colliders == null) {
                _colliders = GetComponentsInChildren<Collider>(true);
            }
            return _colliders;
        }
    }

    // We should only call this (and not set mySpawnPosition directly), ever
    public static void SetMySpawnPosition(Vector3 pos) {
        mySpawnPosition = pos;

        // Also copied into nextSpawnPosition, which is streamed to others, and AIs are told of the
        // change. myPlayer must already exist when this is called.
        myPlayer.nextSpawnPosition = pos;
        MatchManager.Instance().InformAIsOfSpawnChange(myPlayer);
    }

    public void SetSpawnPosition(Vector3 pos) {
        nextSpawnPosition = pos;
    }

    // Creates a networked instance of a player of the local user:
    public static NetworkedPlayer Create() {
        // Starts 100 units below the origin; Spawn later moves it to the real spawn point.
        NetworkedPlayer player = PhotonNetwork.Instantiate(prefabPath, new Vector3(0f, -100f, 0f), Quaternion.identity, 0).GetComponent<NetworkedPlayer>();
        player.hasSpawned = false;
        player.isDead = false;
        player.fireEffect.isAuthority = true;

        // Only the locally owned instance becomes myPlayer, the visibility controller's main
        // player, and gets an aim quad.
        if (player.photonView.isMine) {
            myPlayer = player;
            VisibilityController.SetMainPlayer(player);
            player.CreateAimVisual();
        }

        string jsonSetup = JsonUtility.ToJson(new PlayerSetupInfo {
            headId = Head.SelectedHeadId(),
            emoteType = GameController.selectedEmoteType,
            name = string.Empty
        });
        // Sent AllBuffered so clients joining later also build this player's body. show is false,
        // so the body stays hidden until a spawn RPC shows it; SendOutgoingCommands pushes it out
        // right away instead of waiting for the next send.
        player.photonView.RPC("SetUpPlayer", PhotonTargets.AllBuffered, jsonSetup, false);
        PhotonNetwork.SendOutgoingCommands();

        PlayerIndicators.myPlayer = player;

        // Clothes are to be picked up in-game
        myClothingDescriptors = null;

        // Guns are to be picked up in-game
        myGunDescriptors = null;
        
        SetObserver(player);

        // A saved bonus weapon is requested from the master client; GuaranteeBonusGun repeats the
        // request until equipping a reward weapon sets receivedBonusGun.
        if (PlayerPrefs.HasKey("StartBonusDescriptor")) {
            var bonusDescriptorJson = PlayerPrefs.GetString("StartBonusDescriptor");
            if (!string.IsNullOrEmpty(bonusDescriptorJson)) {
                Arena.Current().photonView.RPC("GiveBonusGun", PhotonTargets.MasterClient, bonusDescriptorJson, player.photonView.viewID);
                // Keep asking until the bonus gun is confirmed.
                player.StartCoroutine(player.GuaranteeBonusGun());
            }
        }
        // Asks the master client to make this player's death crate; its id comes back through
        // RegisterCrate.
        player.MakeCrate();

        return player;
    }

    /// <summary>
    /// Builds a flat quad 0.8 above the feet whose four vertices ConfigureAimVisual later moves to
    /// the shape of the current attack. ConfigureAimVisual edits this sharedMesh in place, so the
    /// mesh must stay owned by this one object.
    /// </summary>
    private void CreateAimVisual() {
        aimVisual = new GameObject("AimVisual", typeof(MeshFilter), typeof(MeshRenderer));
        aimVisual.transform.parent = transform;
        aimVisual.transform.localPosition = Vector3.up * 0.8f;
        aimVisual.transform.localScale = Vector3.one;
        aimVisual.transform.localRotation = Quaternion.identity;
        aimVisualMeshFilter = aimVisual.GetComponent<MeshFilter>();
        Mesh mesh = new Mesh();
        // Vertex order is near-left, far-left, far-right, near-right; the triangles 0-1-2 and
        // 0-2-3 depend on it, and every ConfigureAimVisual branch keeps that order.
        mesh.vertices = new Vector3[] {
            Vector3.left,
            Vector3.left + Vector3.forward,
            Vector3.right + Vector3.forward,
            Vector3.right
        };
        mesh.normals = new Vector3[] {
            Vector3.up,
            Vector3.up,
            Vector3.up,
            Vector3.up
        };
        mesh.uv = new Vector2[] {
            Vector2.zero,
            Vector2.up,
            Vector2.right + Vector2.up,
            Vector2.right
        };
        mesh.triangles = new int[] {
            0, 1, 2, 0, 2, 3
        };
        aimVisualMeshFilter.sharedMesh = mesh;
        aimVisual.GetComponent<MeshRenderer>().sharedMaterial = aimVisualMat;
    }

    /// <summary>
    /// Shapes the quad for the attack in use: a trapezoid from reach and breadths for a dino or
    /// melee weapon, a widening cone for spread or burst weapons, a straight strip otherwise. It
    /// returns early before CreateAimVisual has run, so only the local player gets a shape.
    /// </summary>
    private void ConfigureAimVisual() {
        if (aimVisual == null || aimVisualMeshFilter == null) {
            return;
        }
        if (IsOnDino()) {
            float reach = baseDinoObj.attackReach;
            float closeBreadth = baseDinoObj.attackCloseBreadth;
            float farBreadth = baseDinoObj.attackFarBreadth;

            // The dino attack area starts one unit ahead. Reach 3, close breadth 1 and far breadth
            // 2 give near corners at x = ±0.5, z = 1 and far corners at x = ±1, z = 4.
            Vector3 origin = Vector3.forward;
            Vector3 offsetCloseLeft = origin - (Vector3.right * closeBreadth / 2);
            Vector3 offsetCloseRight = origin + (Vector3.right * closeBreadth / 2);
            Vector3 offsetFarLeft = origin + (Vector3.forward * reach) - (Vector3.right * farBreadth / 2);
            Vector3 offsetFarRight = origin + (Vector3.forward * reach) + (Vector3.right * farBreadth / 2);

            aimVisualMeshFilter.sharedMesh.vertices = new Vector3[] {
                offsetCloseLeft,
                offsetFarLeft,
                offsetFarRight,
                offsetCloseRight
            };
        } else if (currentWeaponDescriptor != null) {
            // This is an unfortunately duplicated piece of code:
            if (currentWeaponDescriptor.type == Weapon.Type.MELEE) {
                float reach = currentWeaponDescriptor._actualMeleeReach;
                float closeBreadth = currentWeaponDescriptor._actualMeleeCloseBreadth;
                float farBreadth = currentWeaponDescriptor._actualMeleeFarBreadth;

                // Same trapezoid as the dino case, but starting half a unit ahead.
                Vector3 origin = Vector3.forward * 0.5f;
                Vector3 offsetCloseLeft = origin - (Vector3.right * closeBreadth / 2);
                Vector3 offsetCloseRight = origin + (Vector3.right * closeBreadth / 2);
                Vector3 offsetFarLeft = origin + (Vector3.forward * reach) - (Vector3.right * farBreadth / 2);
                Vector3 offsetFarRight = origin + (Vector3.forward * reach) + (Vector3.right * farBreadth / 2);

                aimVisualMeshFilter.sharedMesh.vertices = new Vector3[] {
                    offsetCloseLeft,
                    offsetFarLeft,
                    offsetFarRight,
                    offsetCloseRight
                };
            } else if (currentWeaponDescriptor.spreadShots > 1 || (currentWeaponDescriptor.bursts > 1 && currentWeaponDescriptor.projectileType != E_EFFECTTYPE.PROJECTILE_LASERSHORT)) {
                // Spread weapons, and burst weapons other than the short laser, get a cone: the
                // far corners turn outward by ±_actualAngle, and the half-width doubles to 0.4.
                // The origin sits one unit ahead and 0.4 to the right.
                Vector3 origin = Vector3.forward * 1 + Vector3.right * 0.4f;
                Vector3 offsetCloseLeft = origin - (Vector3.right * shootAimWidth * 2);
                Vector3 offsetCloseRight = origin + (Vector3.right * shootAimWidth * 2);
                Vector3 offsetFarLeft = origin + (Quaternion.Euler(0, -currentWeaponDescriptor._actualAngle, 0) * Vector3.forward * shootAimLength) - (Vector3.right * shootAimWidth * 2);
                Vector3 offsetFarRight = origin + (Quaternion.Euler(0, currentWeaponDescriptor._actualAngle, 0) * Vector3.forward * shootAimLength) + (Vector3.right * shootAimWidth * 2);

                aimVisualMeshFilter.sharedMesh.vertices = new Vector3[] {
                    offsetCloseLeft,
                    offsetFarLeft,
                    offsetFarRight,
                    offsetCloseRight
                };
            } else {
                // Single-shot weapons get a straight strip 0.4 wide (±0.2) and 6 long from the
                // same offset origin.
                Vector3 origin = Vector3.forward * 1 + Vector3.right * 0.4f;
                Vector3 offsetCloseLeft = origin - (Vector3.right * shootAimWidth);
                Vector3 offsetCloseRight = origin + (Vector3.right * shootAimWidth);
                Vector3 offsetFarLeft = origin + (Vector3.forward * shootAimLength) - (Vector3.right * shootAimWidth);
                Vector3 offsetFarRight = origin + (Vector3.forward * shootAimLength) + (Vector3.right * shootAimWidth);

                aimVisualMeshFilter.sharedMesh.vertices = new Vector3[] {
                    offsetCloseLeft,
                    offsetFarLeft,
                    offsetFarRight,
                    offsetCloseRight
                };
            }
        }
    }

    /// <summary>
    /// Waits 5 s after the first request made in Create, then re-sends every 3 s until
    /// receivedBonusGun is set; while the saved JSON is empty it sends nothing that round.
    /// </summary>
    private IEnumerator GuaranteeBonusGun() {
        yield return new WaitForSeconds(5f);
        while (!receivedBonusGun) {
            var bonusDescriptorJson = PlayerPrefs.GetString("StartBonusDescriptor");
            if (!string.IsNullOrEmpty(bonusDescriptorJson)) {
                Arena.Current().photonView.RPC("GiveBonusGun", PhotonTargets.MasterClient, bonusDescriptorJson, photonView.viewID);
            }
            yield return new WaitForSeconds(3f);
        }
    }

    protected Vector3 moveDirection = Vector3.zero;

    public void MakeCrate() {
        Arena.Current().photonView.RPC("MakeCrate", PhotonTargets.MasterClient, photonView.viewID);
    }

    /// <summary>
    /// Sent back once the crate exists. The id is stored even if the view cannot be found yet, and
    /// Crate() retries the lookup later.
    /// </summary>
    [PunRPC]
    protected void RegisterCrate(int crateId) {
        this.crateId = crateId;
        PhotonView foundView = PhotonView.Find(crateId);
        if (foundView != null) {
            CratePickup foundCrate = foundView.GetComponent<CratePickup>();
            if (foundCrate != null) {
                crate = foundCrate;
            }
        }
    }

    /// <summary>
    /// Returns the cached crate or resolves crateId on demand; null when neither works, which makes
    /// GuaranteeCrate ask again.
    /// </summary>
    protected CratePickup Crate() {
        if (crate != null) {
            return crate;
        }
        if (crateId != -1) {
            PhotonView foundView = PhotonView.Find(crateId);
            if (foundView != null) {
                CratePickup foundCrate = foundView.GetComponent<CratePickup>();
                if (foundCrate != null) {
                    crate = foundCrate;
                }
            }
        }
        return crate;
    }

    public float XpMultiplier() {
        return xpMultiplier;
    }

    /// <summary>
    /// View id for AIs and -1 for humans; across this class, AiPhotonViewId() &lt; 0 is the test
    /// for a human. Kill reports pass it so a kill by or of an AI is credited to the master client
    /// together with the AI's id.
    /// </summary>
    public int AiPhotonViewId() {
        return ((this is AIPlayer) ? photonView.viewID : -1);
    }

    public bool IsAlive()
    {
        return hasSpawned && !isDead;
    }

    /// <summary>
    /// Returns false when no Head component is found, so players without one use the male sounds.
    /// </summary>
    public bool IsFemale() {
        if (head == null) {
            head = GetComponentInChildren<Head>();
        }
        if (head != null) {
            return !head.male;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Registers the player in the view table and the match manager and starts orphan checking on
    /// every copy. Only the local human sets the camera field of view, updates the health pack UI
    /// and starts the spawn timeout.
    /// </summary>
    void Start() {
        if (!photonViewDictionary.ContainsKey(photonView)) {
            photonViewDictionary.Add(photonView, this);
        }
        MatchManager.Instance().AddNetworkedPlayer(this);

        StartCoroutine(OrphanCheck());

        tutorialManager = TutorialManager.Current();
        if (photonView.isMine) {
            if (AiPhotonViewId() < 0) {
                UIManager.Instance().UpdateHealthPacks(healthPacks, healthPackCapacity);
            }
            if (AiPhotonViewId() < 0) {
                float widthOverHeight = (float)Screen.width / Screen.height;
                // Field of view from aspect ratio: 16:9 gives 35 and 4:3 gives 39, linear in
                // between. InverseLerp clamps, so wider screens stay at 35 and narrower ones at
                // 39.
                baseFov = Mathf.Lerp(35f, 39f, Mathf.InverseLerp(16f/9f, 4f/3f, widthOverHeight));
                UnityEngine.Camera.main.fieldOfView = baseFov;
            }
            if (AiPhotonViewId() < 0) {
                StartCoroutine(SpawnOrLeave());
            }
        }
        if (aimLine != null) {
            // The aim line starts with zero length along z and is hidden.
            aimLine.transform.localScale = new Vector3(1f, 1f, 0);
            aimLine.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Spawn timeout for the local human. The window shrinks with performance rating, from 10 s at
    /// 4500 to 5 s at 12500 (clamped), and is added to the start timer; waiting also continues
    /// until 7 s after the last matchmaking change. If the player still has not spawned, the room
    /// is closed and the match ends with FailedToSpawn. AR mode ends it at any point.
    /// </summary>
    private IEnumerator SpawnOrLeave() {
        if (ArMatchManager.inArMode) {
            yield break;
        }
        float timeoutWindow = UnityEngine.Mathf.Lerp(10f, 5f, UnityEngine.Mathf.InverseLerp(4500f, 12500f, GameController.performanceRating));
        float shouldHaveSpawnedBy = Time.time + MatchManager.StartTimerLength() + timeoutWindow;
        float shouldLeaveIfNotSpawnedBy = shouldHaveSpawnedBy;

        // Both loops share one deadline, so the second one only waits further if matchmaking
        // changed again; each re-checks AR mode every frame.
        while (Time.time < shouldHaveSpawnedBy || Time.time < UIManager.lastMatchmakingChange + 7) {
            yield return new WaitForEndOfFrame();
            if (ArMatchManager.inArMode) {
                yield break;
            }
        }
        while (Time.time < shouldLeaveIfNotSpawnedBy || Time.time < UIManager.lastMatchmakingChange + 7) {
            yield return new WaitForEndOfFrame();
            if (ArMatchManager.inArMode) {
                yield break;
            }
        }

        if (!hasSpawned) {
            if (ArMatchManager.inArMode) {
                yield break;
            }
            if (MatchManager.Instance() != null) {
                MatchManager.Instance().CloseRoom();
            }

            UIManager.Instance().CoverScreen();
            if (MatchManager.Instance().gameType == GameType.FFA) {
                MenuMatchOverMP.Instance().Populate(MatchManager.Instance().RemainingPlayers(), MatchManager.Instance().TotalPlayers());
            } else {
                MenuMatchOverMP.Instance().Populate(MatchManager.Instance().RemainingTeams(), MatchManager.Instance().Totalteams());
            }

            Analytics.CustomEvent("didNotSpawn");
            StartCoroutine(WaitThenEndGame(1f, (int)JoinFail.FailedToSpawn));
        }
    }

    /// <summary>
    /// Every 3 s checks that the view's owner is still in the room's player list. Once the owner or
    /// view is gone the loop ends and the player is hidden; the object itself is not destroyed
    /// here.
    /// </summary>
    private IEnumerator OrphanCheck() {
        while (true) {
            if (photonView == null || photonView.owner == null) {
                break;
            }
            bool playerExists = false;
            foreach (var pp in PhotonNetwork.playerList) {
                if (pp == photonView.owner) {
                    playerExists = true;
                    break;
                }
            }
            if (!playerExists) {
                break;
            }
            yield return new WaitForSeconds(3);
        }
        Hide();
    }

    /// <summary>
    /// Eases the main camera toward baseFov × multiplier by 3 × deltaTime per frame; a multiplier
    /// of 1.1 with baseFov 35 targets 38.5. The loop runs until the value equals the target or the
    /// camera is gone, and UpdateClothingStats kills an older tween before starting a new one.
    /// </summary>
    private IEnumerator ChangeCameraFov(float multiplier) {
        var cam = UnityEngine.Camera.main;
        if (cam == null) {
            yield break;
        }
        float targetFov = baseFov * multiplier;
        while (cam != null && cam.fieldOfView != targetFov) {
            cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, targetFov, 3f * Time.deltaTime);
            // The arrow's screen position depends on the field of view, so it is refreshed each
            // step.
            if (Arrow.Instance() != null) {
                Arrow.Instance().FixScreenPositioning();
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// JSON payload of SetUpPlayer; emoteType -1 means no emote.
    /// </summary>
    [System.Serializable]
    public class PlayerSetupInfo {
        public string headId;
        public string name;
        public int emoteType = -1;
    }

    /// <summary>
    /// Buffered RPC that builds the visual body from the head id on every client, names the player
    /// (setup name for AIs, Photon nickname for humans), rigs the chosen emote and equips the
    /// current melee descriptor. Colliders are registered last, once the body's colliders exist.
    /// With show false the new body stays hidden until a spawn calls Show.
    /// </summary>
    [PunRPC]
    protected void SetUpPlayer(string jsonSetup, bool show) {
        var setup = JsonUtility.FromJson<PlayerSetupInfo>(jsonSetup);
        if (setup != null) {
            headId = setup.headId;
            if (photonView.isMine && AiPhotonViewId() < 0) {
                staticHeadId = headId;
            }
            if (this is AIPlayer) {
                ((AIPlayer)this).fakeName = setup.name;
                name = setup.name;
            } else {
                name = photonView.owner.NickName;
            }
        }
        // Head first, then a body rigged to it; the fire effect and arm pivot are attached to the
        // new body so they follow its rotation.
        Head newHead = Head.Create(headId);
        body = newHead.CreateBody();
        body.RigHead(newHead);
        body.transform.position = transform.position;
        body.transform.parent = transform;
        fireEffect.transform.parent = body.bodyPivot;
        rightArmTransform = body.RightArmPivot();

        // The emote index must fall inside emoteEffects; otherwise no emote is rigged and
        // emoteEffect stays null, which _doEmote treats as a 1 s emote.
        if (setup.emoteType >= 0 && setup.emoteType < emoteEffects.Length) {
            selectedEmote = setup.emoteType;
            emoteEffect = body.RigEmoteEffect(emoteEffects[setup.emoteType]);
        }

        // The health bar gets its target one frame later in LockHealthBar.
        StartCoroutine(LockHealthBar(newHead.transform));
        body.RigAimUpPivot();
        // Melee is equipped with alreadyCarrying true, so nothing is dropped.
        equipGunWithDescriptor(meleeDescriptor, true);

        if (!show) {
            Hide();
        }

        if (UIManager.Instance() != null) {
            UIManager.Instance().RefreshPlayerList(MatchManager.Instance().ScoresList());
        }
        if (body != null) {
            fireEffect.SetAttackOrigin(body.attackTransform);
        }
        RegisterColliders();
    }

    /// <summary>
    /// Waits one frame before looking up the HealthBar child.
    /// </summary>
    private IEnumerator LockHealthBar(Transform target) {
        yield return null;
        GetComponentInChildren<HealthBar>().SetTarget(target);
    }

    public Body GetBody() {
        return body;
    }

    /// <summary>
    /// Late joiners get a direct SpawnRPC with the current position and facing plus the weapon
    /// type, because the SpawnRPC sent by Spawn was not buffered. This runs on every instance that
    /// is alive when the connect arrives.
    /// </summary>
    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
        if (hasSpawned && !isDead)
        {
            photonView.RPC("SpawnRPC", newPlayer, transform.position, body == null || body.bodyPivot == null ? Quaternion.identity : body.bodyPivot.rotation);
            photonView.RPC("SetWeaponType", newPlayer, (int)weaponType);
            PhotonNetwork.SendOutgoingCommands();
        }
    }

    /// <summary>
    /// Fades volume by 1 per second, so a source at full volume is silent after about one second,
    /// then stops it.
    /// </summary>
    private IEnumerator StopAudioSource(AudioSource source) {
        if (source == null || !source.isPlaying) {
            yield break;
        }
        while (source != null && source.volume > 0) {
            source.volume = Mathf.MoveTowards(source.volume, 0, 1f * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }
        if (source != null) {
            source.Stop();
        }
    }

    /// <summary>
    /// Picks a random yaw on every client; only the owner actually spawns, and the others hear of
    /// it through SpawnRPC.
    /// </summary>
    [PunRPC]
    protected void DoSpawn()
    {
        spawnRotation = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0);
        if (photonView != null && photonView.isMine) {
            Spawn();
        }
    }

    /// <summary>
    /// Owner only. The player faces the world origin: spawning at (10, 0, 0) gives a look direction
    /// of (-10, 0, 0). For myPlayer the point goes through SetMySpawnPosition, which also tells the
    /// AIs.
    /// </summary>
    [PunRPC]
    protected void DoSpawnWithPosition(Vector3 pos) {
        if (photonView != null && photonView.isMine) {
            if (this == myPlayer) {
                SetMySpawnPosition(pos);
            } else {
                SetSpawnPosition(pos);
            }
            spawnRotation = Quaternion.LookRotation(new Vector3(-pos.x, 0, -pos.z));
            Spawn();
        }
    }

    /// <summary>
    /// Every 3 s, while owned here and the crate is still unknown, asks the master client again; it
    /// keeps running for the object's lifetime.
    /// </summary>
    private IEnumerator GuaranteeCrate() {
        while (true) {
            yield return new WaitForSeconds(3);
            if (photonView.isMine && Crate() == null) {
                MakeCrate();
            }
        }
    }

    /// <summary>
    /// Owner-side spawn. The local human goes to mySpawnPosition and forces the match to start; AIs
    /// go to nextSpawnPosition. The spawn is announced to the others, and move, sync and pose state
    /// are reset to the new point so nothing slides from the old position before the body is shown.
    /// </summary>
    protected virtual void Spawn()
    {
        if (hasSpawned || isDead)
        {
            return;
        }
        if (hasSpawned && !isDead) {
            return;
        }

        if (photonView.isMine && crate == null) {
            StartCoroutine(GuaranteeCrate());
        }

        // Local human only: a bonus gun equipped before spawning can now have its saved key
        // removed; waitThenEquipGunWithDescriptor leaves the key while hasSpawned is false.
        if (photonView.isMine && AiPhotonViewId() < 0) {
            MatchManager.Instance().ForceMatchStarted();
            if (receivedBonusGun) {
                PlayerPrefs.DeleteKey("StartBonusDescriptor");
            }
            transform.position = mySpawnPosition;
            UIManager.Instance().ShowMiniMap();
        } else {
            transform.position = nextSpawnPosition;
        }
        if (body != null && body.legsPivot != null && body.bodyPivot != null && body.headPivot != null) {
            body.legsPivot.rotation = body.bodyPivot.rotation = body.headPivot.rotation = spawnRotation;
        }
        if (body != null && body.legsPivot != null) {
            targetLegDirection = body.legsPivot.forward;
        }

        if (photonView != null) {
            // Others receive nextSpawnPosition with identity rotation; for the local human this is
            // the same point, because SetMySpawnPosition writes both fields.
            photonView.RPC("SpawnRPC", PhotonTargets.Others, nextSpawnPosition, Quaternion.identity);
            PhotonNetwork.SendOutgoingCommands();
        }

        hasSpawned = true;
        isDead = false;

        PhotonNetwork.FetchServerTimestamp();

        // Clearing the offsets and lastPos keeps the camera lead and leg direction from reacting
        // to the jump to the spawn point.
        moveOffset = attackOffset = Vector3.zero;
        moveDirection = Vector3.zero;
        lastPos = transform.position;

        if (UIManager.Instance() != null && this == myPlayer) {
            UIManager.Instance().HideStartPanel();
        }
        Show();
        if (!(this is AIPlayer))
        {
            StartCoroutine(WaitThenCapture(1));
        }

        if (photonView != null)
        {
            PhotonNetwork.SendOutgoingCommands();
        }

        // Sync targets are set to the spawn so the next stream write and any interpolation start
        // from here.
        syncedPosition = transform.position;
        if (body != null && body.bodyPivot != null) {
            syncedBodyRotation = body.bodyPivot.rotation;
        } else {
            syncedBodyRotation = Quaternion.identity;
        }

        AnimTransition(AnimationState.IDLE, false);
        HealthUI.SetTrigger("FadeIn");
    }

    private IEnumerator WaitThenCapture(float waitTime) {
        yield break;
    }

    [PunRPC]
    protected void SetWeaponType(int wt)
    {
    }

    /// <summary>
    /// Replays a SpawnRPC that arrived before SetUpPlayer built the body, checking every frame up
    /// to timeout seconds; if the body never appears, the spawn is dropped.
    /// </summary>
    private IEnumerator WaitThenSpawnRPC(Vector3 position, Quaternion rotation, float timeout) {
        float timeoutTime = Time.time + timeout;
        while (body == null && Time.time < timeoutTime) {
            yield return new WaitForEndOfFrame();
        }
        if (body != null) {
            SpawnRPC(position, rotation);
        }
    }

    /// <summary>
    /// Remote copies take the announced position and rotation for all pivots and sync targets and
    /// mark themselves alive; the owner already did this in Spawn and only shows the body here.
    /// </summary>
    [PunRPC]
    protected void SpawnRPC(Vector3 position, Quaternion rotation) {
        if (body == null) {
            StartCoroutine(WaitThenSpawnRPC(position, rotation, 5f));
            return;
        }
        if (!photonView.isMine) {
            transform.position = position;

            syncedPosition = position;
            if (body.bodyPivot != null) {
                body.bodyPivot.rotation = rotation;
            }
            syncedBodyRotation = rotation;

            if (body.legsPivot != null && body.bodyPivot != null && body.headPivot != null)
            {
                body.legsPivot.rotation = body.bodyPivot.rotation = body.headPivot.rotation = rotation;
            }
            if (body.legsPivot != null) {
                targetLegDirection = body.legsPivot.forward;
            }

            hasSpawned = true;
            isDead = false;
            moveDirection = Vector3.zero;
            lastPos = transform.position;

            AnimTransition(AnimationState.IDLE, false);
            HealthUI.SetTrigger("FadeIn");
        }
        Show();
    }
    
    /// <summary>
    /// RPC run on every client. Each copy stops zone effects, dismounts instantly if riding (sent
    /// by the owner), disables the animator and recycles weapons. Only the first call, guarded by
    /// isDead, plays the death sound, drops the ragdoll and, on the owner, fills and drops the
    /// crate. The player is then hidden and removed from the match manager.
    /// </summary>
    [PunRPC]
    public void Die(Vector3 direction, float damage)
    {
        PlayOutOfZoneEffect(-1);
        zoneDamage0.gameObject.SetActive(false);
        zoneDamage1.gameObject.SetActive(false);
        zoneDamage2.gameObject.SetActive(false);

        // The instant dismount passes the dino's health, or 1 without a riding model, so the
        // master client can restore the world dino.
        if (photonView.isMine && photonView != null && IsOnDino() && currentDino.photonView != null) {
            photonView.RPC("DismountDino", PhotonTargets.All, transform.position, body == null || body.bodyPivot == null ? Quaternion.identity : body.bodyPivot.rotation, transform.position, Quaternion.identity, baseDinoObj != null ? baseDinoObj.health : 1f, true);
        }

        if (animator != null) {
            animator.enabled = false;
        }
        if (body != null) {
            // Recycles only weapons that have no descriptor or that have a world counterpart; the
            // loop over all weapons below runs only on the first Die.
            foreach (Weapon w in body.GetComponentsInChildren<Weapon>()) {
                if (w.descriptor == null || w.descriptor.worldCounterpartId >= 0) {
                    w.Recycle();
                }
            }
        }
        if (!isDead)
        {
            isDead = true;
            // Local human: free-for-all ends the match after 3 s, while team modes switch to
            // spectating teammates after 3 s and the match manager watches for the whole team
            // dying.
            if ((photonView != null && photonView.isMine && AiPhotonViewId() < 0) || (myPlayer != null && this == myPlayer)) {
                if (MatchManager.Instance().gameType == GameType.FFA) {
                    UIManager.Instance().CoverScreen();
                    MenuMatchOverMP.Instance().Populate(MatchManager.Instance().RemainingPlayers(), MatchManager.Instance().TotalPlayers());
                    StartCoroutine(WaitThenEndGame(3f, -1));
                } else {
                    StartCoroutine(WaitThenSpectate(3f));
                    MatchManager.Instance().WaitForTeamToDie(teammates);
                }
            }
            
            if (IsFemale()) {
                SoundManager.PlaySoundAt(GameSound.Gameplay_Player_DieFemale, transform.position, 1);
            } else {
                SoundManager.PlaySoundAt(GameSound.Gameplay_Player_Die, transform.position, 1);
            }

            // The ragdoll speed grows with recent damage: avgDmg 0.4 gives InverseLerp 0.5 and a
            // speed of 5.25. The clamp keeps the fraction between 0.1 and 1, so speeds run from
            // 1.45 to 10; out-of-zone deaths pass 0 and get 1.45.
            DropRagdoll(direction.normalized * Mathf.Lerp(0.5f, 10f, Mathf.Clamp(Mathf.InverseLerp(0, 0.8f, damage), 0.1f, 1f)));
            foreach (Weapon w in GetComponentsInChildren<Weapon>()) {
                w.Recycle();
            }
            DieStuff(true);

            if (this is AIPlayer) {
                ((AIPlayer)this).DoDie();
            }
            if (this == myPlayer) {
                // The local gear is saved before the crate code below hands it away.
                myClothingDescriptors = ClothingDescriptors();
                myGunDescriptors = GunDescriptors();
            }
            if (photonView.isMine && hasSpawned) {
                // Drop crate with a pickup for each item you're currently holding:
                CratePickup crate = Crate();
                if (crate != null) {
                    // The default melee weapon never goes into the crate.
                    if (meleeDescriptor != null && meleeDescriptor != Weapon.defaultDescriptor) {
                        crate.photonView.RPC("AddPickup", PhotonTargets.All, meleeDescriptor.worldCounterpartId);
                    }
                    if (lightDescriptor != null) {
                        crate.photonView.RPC("AddPickup", PhotonTargets.All, lightDescriptor.worldCounterpartId);
                    }
                    // Ammo below one pickup's worth is raised to that worth, then one saved pickup
                    // id moves into the crate per whole pickup's worth. If one pickup held 30, 25
                    // rounds with two ids become 30, one id goes and 0 remain, so one pickup is
                    // dropped.
                    if (lightAmmo < AmmoPickup.AmmoAmount(Weapon.Type.LIGHT)) {
                        lightAmmo = AmmoPickup.AmmoAmount(Weapon.Type.LIGHT);
                    }
                    while (lightAmmo >= AmmoPickup.AmmoAmount(Weapon.Type.LIGHT) && smgAmmoPickupIds.Count > 0) {
                        // drop light ammo:
                        var smgPickupId = smgAmmoPickupIds[0];
                        Arena.Current().photonView.RPC("CrateAmmoPickup", PhotonTargets.MasterClient, smgPickupId, crate.photonView.viewID, transform.position);
                        smgAmmoPickupIds.Remove(smgPickupId);
                        lightAmmo -= AmmoPickup.AmmoAmount(Weapon.Type.LIGHT);
                    }
                    if (mediumDescriptor != null) {
                        crate.photonView.RPC("AddPickup", PhotonTargets.All, mediumDescriptor.worldCounterpartId);
                    }
                    if (mediumAmmo < AmmoPickup.AmmoAmount(Weapon.Type.MEDIUM)) {
                        mediumAmmo = AmmoPickup.AmmoAmount(Weapon.Type.MEDIUM);
                    }
                    while (mediumAmmo >= AmmoPickup.AmmoAmount(Weapon.Type.MEDIUM) && shotgunAmmoPickupIds.Count > 0) {
                        // drop medium ammo:
                        var shotgunPickupId = shotgunAmmoPickupIds[0];
                        Arena.Current().photonView.RPC("CrateAmmoPickup", PhotonTargets.MasterClient, shotgunPickupId, crate.photonView.viewID, transform.position);
                        shotgunAmmoPickupIds.Remove(shotgunPickupId);
                        mediumAmmo -= AmmoPickup.AmmoAmount(Weapon.Type.MEDIUM);
                    }
                    if (heavyDescriptor != null) {
                        crate.photonView.RPC("AddPickup", PhotonTargets.All, heavyDescriptor.worldCounterpartId);
                    }
                    if (heavyAmmo < AmmoPickup.AmmoAmount(Weapon.Type.HEAVY)) {
                        heavyAmmo = AmmoPickup.AmmoAmount(Weapon.Type.HEAVY);
                    }
                    while (heavyAmmo >= AmmoPickup.AmmoAmount(Weapon.Type.HEAVY) && rifleAmmoPickupIds.Count > 0) {
                        // drop heavy ammo:
                        var riflePickupId = rifleAmmoPickupIds[0];
                        Arena.Current().photonView.RPC("CrateAmmoPickup", PhotonTargets.MasterClient, riflePickupId, crate.photonView.viewID, transform.position);
                        rifleAmmoPickupIds.Remove(riflePickupId);
                        heavyAmmo -= AmmoPickup.AmmoAmount(Weapon.Type.HEAVY);
                    }
                    if (headDescriptor != null) {
                        crate.photonView.RPC("AddPickup", PhotonTargets.All, headDescriptor.worldCounterpartId);
                    }
                    if (faceDescriptor != null) {
                        crate.photonView.RPC("AddPickup", PhotonTargets.All, faceDescriptor.worldCounterpartId);
                    }
                    if (bodyDescriptor != null) {
                        crate.photonView.RPC("AddPickup", PhotonTargets.All, bodyDescriptor.worldCounterpartId);
                    }
                    if (legsDescriptor != null) {
                        crate.photonView.RPC("AddPickup", PhotonTargets.All, legsDescriptor.worldCounterpartId);
                    }
                    if (feetDescriptor != null) {
                        crate.photonView.RPC("AddPickup", PhotonTargets.All, feetDescriptor.worldCounterpartId);
                    }
                    if (backpackDescriptor != null) {
                        crate.photonView.RPC("AddPickup", PhotonTargets.All, backpackDescriptor.worldCounterpartId);
                    }
                    // Health packs and grenades move one id per item, stopping when either the
                    // count or the saved ids run out.
                    while (healthPacks > 0 && healthPickupIds.Count > 0) {
                        // drop a health pickup:
                        var healthPickupId = healthPickupIds[0];
                        crate.photonView.RPC("AddPickup", PhotonTargets.All, healthPickupId);
                        healthPacks--;
                        healthPickupIds.Remove(healthPickupId);
                    }
                    while (grenades > 0 && grenadePickupIds.Count > 0) {
                        // drop a grenade:
                        var grenadePickupId = grenadePickupIds[0];
                        crate.photonView.RPC("AddPickup", PhotonTargets.All, grenadePickupId);
                        grenades--;
                        grenadePickupIds.Remove(grenadePickupId);
                    }
                    // The crate is placed half a unit above the player with a random yaw, through
                    // an RPC to all clients.
                    Arena.Current().photonView.RPC("DropCratePickup", PhotonTargets.All, this.transform.position + Vector3.up * 0.5f, Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0), crate.photonView.viewID);
                }
            }
        }
        
        if (fireEffect != null) {
            fireEffect.StopEffect();
            fireEffect.enabled = false;
        }
        Hide();

        MatchManager.Instance().RemoveNetworkedPlayer(this);
    }

    /// <summary>
    /// After the wait the view follows teammates and this player's object is destroyed, which runs
    /// the OnDestroy cleanup.
    /// </summary>
    private IEnumerator WaitThenSpectate(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        UIManager.Instance().Spectate(teammates);
        Destroy(gameObject);
    }

    /// <summary>
    /// withError of 0 or more shows the join-fail prompt for that code before waiting; -1 ends
    /// normally.
    /// </summary>
    private IEnumerator WaitThenEndGame(float waitTime, int withError = -1) {
        if (!MatchManager.isInTutorial) {
            SoundManager.PlaySound2D(GameSound.Gameplay_MatchEnd, 1);
        }
        if (hasSpawned) {
            UIManager.Instance().HideGameplayUI();
        }
        if (withError >= 0) {
            ConnectionOverlay.Instance().ShowJoinFailPrompt(withError);
        }
        yield return new WaitForSeconds(waitTime);
        MatchManager.Instance().EndMatch();
    }

    /// <summary>
    /// Eases timeScale toward 0 with unscaled time, because scaled deltaTime shrinks as the time
    /// scale drops.
    /// </summary>
    private IEnumerator SlowTimeScaleThenEnd() {
        UIManager.Instance().HideGameplayUI();
        while (Time.timeScale != 0) {
            Time.timeScale = Mathf.Lerp(Time.timeScale, 0, 5f * Time.unscaledDeltaTime);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Virtual hook for subclasses; the base version returns to idle and stops the fire effect's
    /// coroutines.
    /// </summary>
    protected virtual void DieStuff(bool destroy = false)
    {
        AnimTransition(AnimationState.IDLE, false);
        if (fireEffect != null) {
            fireEffect.StopAllCoroutines();
        }
    }
    
    /// <summary>
    /// Repeats Stop, and Clear when asked, every frame until the system reports it is no longer
    /// playing.
    /// </summary>
    private IEnumerator StopParticleSystem(ParticleSystem particles, bool clearParticles)
    {
        particles.Stop();
        if (clearParticles)
        {
            particles.Clear();
        }
        while (particles.isPlaying)
        {
            particles.Stop();
            if (clearParticles)
            {
                particles.Clear();
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Adds one to the collected coin count per call, only on the local human's own instance.
    /// </summary>
    [PunRPC]
    protected void GiveCoins(int numCoins) {
        if (photonView.isMine && AiPhotonViewId() < 0) {
            MenuMatchOverMP.coinsCollected++;
        }
    }

    /// <summary>
    /// Ignores dead players and non-positive amounts. Clamping with the current health as the lower
    /// bound means this never lowers health, and the upper bound is maxHealth.
    /// </summary>
    public void AddHealth(float amount) {
        if (!isDead && amount > 0) {
            health = Mathf.Clamp(health + amount, health, maxHealth);
        }
    }

    // returns the amount of damage after dino health has been taken into account:
    protected float DoDinoDamage(float baseDamage) {
        // Damage goes to the dino first. If it survives, only realDamage reaches the rider; if the
        // hit is enough to dismount, a non-instant dismount with zero dino health is broadcast and
        // the rider takes nothing from this hit.
        if (!IsOnDino() || baseDinoObj.health <= 0) {
            return baseDamage;
        }
        float realDamage = 0f;
        if (baseDinoObj.Damage(baseDamage, out realDamage)) {
            // ouch, I just took enough damage that I should get off my dino
            photonView.RPC("DismountDino", PhotonTargets.All, transform.position, body == null || body.bodyPivot == null ? Quaternion.identity : body.bodyPivot.rotation, transform.position, body == null || body.bodyPivot == null ? Quaternion.identity : body.bodyPivot.rotation, 0f, false);
            // also no more dinosaur damage today
            return 0f;
        } else {
            return realDamage;
        }
    }

    /// <summary>
    /// Ranged hit RPC. Every client plays the hit reaction, and all but the hit local player show a
    /// flash. Only the owner applies damage: dino absorption, slowdown, weapon effect, boosts
    /// against AIs, armor, then health. At 0 health the owner broadcasts Die and reports the kill;
    /// otherwise team modes report the hit to the master client.
    /// </summary>
    [PunRPC]
    protected virtual void HitCheck(float damage, Vector3 hitPosition, Vector3 hitDirection, int shooterId, int shooterAiPhotonViewId, Weapon.Effect weaponEffect)
    {
        if (isDead) {
            return;
        }

        // Show a hit effect just for clients other than me:
        if (body != null) {
            body.TakeDamage(100, hitDirection);
        }
        if (this != myPlayer) {
            if (fireEffect == null || fireEffect.CanShowFlash()) {
                VisibilityController.AddFlash(this, transform.position, 0.1f, 0.03f);
                if (fireEffect != null) {
                    fireEffect.LimitFlash();
                }
            }
        }

        if (!photonView.isMine) {
            return;
        }
        damage = DoDinoDamage(damage);
        SlowRunSpeed();
        // Process side effects:
        ApplyWeaponEffect(weaponEffect, shooterId, shooterAiPhotonViewId);

        // Human shots against an AI deal 1.5× below Hard difficulty, and a further 3× in the
        // tutorial. 0.2 becomes 0.3, then 0.9 in the tutorial below Hard, before armor.
        if (this is AIPlayer && shooterAiPhotonViewId < 0 && GameController.difficulty < Difficulty.HARD) {
            damage *= 1.5f;
        }

        if (this is AIPlayer && shooterAiPhotonViewId < 0 && TutorialManager.Current() != null) {
            damage *= 3;
        }

        // Armor applies after the boosts: with 0.25 resistance, 0.9 becomes 0.675.
        damage *= 1 - damageResistance;

        lastHitDirection = hitDirection;
        avgDmg += damage;

        if (photonView.isMine && AiPhotonViewId() < 0) {
            UIManager.Instance().ShakeCamera(0.5f, 0.3f);
        }
        health -= damage;
        // healthTarget drops by the same amount, so a heal in progress does not cover the damage.
        healthTarget -= damage;

        HurtSound(false);

        lastHitTime = Time.time;

        if (health <= 0) {
            health = 0;
            healthTarget = 0;
            photonView.RPC("Die", PhotonTargets.All, lastHitDirection, avgDmg);

            // The shooter's view must still exist for the kill to be reported. An AI shooter is
            // named as the master client plus its view id, a human victim by its owner, an AI
            // victim by the master client plus its id.
            PhotonView shooter = PhotonView.Find(shooterId);
            if (shooter != null && MatchManager.Instance() != null) {
                MatchManager.Instance().photonView.RPC("ReportKill", PhotonTargets.All, 
                    // victor
                    shooterAiPhotonViewId >= 0 ? PhotonNetwork.masterClient : shooter.owner, 
                    shooterAiPhotonViewId,
                    // victim
                    AiPhotonViewId() < 0 ? photonView.owner : PhotonNetwork.masterClient, 
                    AiPhotonViewId(),
                    // reason
                    (int)DeathReason.FRAG);
            }
        } else {
            if (MatchManager.Instance().gameType != GameType.FFA) {
                ReportHit(shooterId);
            }
        }
        // Flushes so Die and any reports leave this frame.
        PhotonNetwork.SendOutgoingCommands();
    }

    /// <summary>
    /// Same damage flow as HitCheck, plus an effect of the given type at the hit point; a DINO
    /// weapon effect also plays the bite sound.
    /// </summary>
    [PunRPC]
    protected virtual void MeleeHitCheck(float damage, Vector3 hitPosition, Vector3 hitDirection, int shooterId, int shooterAiPhotonViewId, int effectType, Weapon.Effect weaponEffect)
    {
        if (isDead) {
            return;
        }

        // hitPosition is local to this player and converted to world space here.
        Singleton<EffectsManager>.Instance.CreateEffect((E_EFFECTTYPE)effectType, transform.TransformPoint(hitPosition), Quaternion.identity, this);

        // Show a hit effect just for clients other than me:
        if (body != null) {
            body.TakeDamage(100, hitDirection);
        }
        if (this != myPlayer) {
            if (fireEffect == null || fireEffect.CanShowFlash()) {
                VisibilityController.AddFlash(this, transform.position, 0.1f, 0.03f);
                if (fireEffect != null) {
                    fireEffect.LimitFlash();
                }
            }
        }

        if (!photonView.isMine) {
            return;
        }
        damage = DoDinoDamage(damage);
        SlowRunSpeed();
        // Process side effects:
        ApplyWeaponEffect(weaponEffect, shooterId, shooterAiPhotonViewId);

        if (this is AIPlayer && shooterAiPhotonViewId < 0 && GameController.difficulty < Difficulty.HARD) {
            damage *= 1.5f;
        }

        if (this is AIPlayer && shooterAiPhotonViewId < 0 && TutorialManager.Current() != null) {
            damage *= 3;
        }

        damage *= 1 - damageResistance;

        lastHitDirection = hitDirection;
        avgDmg += damage;

        if (photonView.isMine && AiPhotonViewId() < 0) { 
            UIManager.Instance().ShakeCamera(0.5f, 0.3f);
        }
        health -= damage;
        healthTarget -= damage;

        HurtSound(weaponEffect == Weapon.Effect.DINO);

        lastHitTime = Time.time;

        if (health <= 0) {
            health = 0;
            healthTarget = 0;
            photonView.RPC("Die", PhotonTargets.All, lastHitDirection, avgDmg);

            PhotonView shooter = PhotonView.Find(shooterId);
            if (shooter != null && MatchManager.Instance() != null) {
                MatchManager.Instance().photonView.RPC("ReportKill", PhotonTargets.All,
                    // victor
                    shooterAiPhotonViewId >= 0 ? PhotonNetwork.masterClient : shooter.owner,
                    shooterAiPhotonViewId,
                    // victim
                    AiPhotonViewId() < 0 ? photonView.owner : PhotonNetwork.masterClient,
                    AiPhotonViewId(),
                    // reason
                    (int)DeathReason.FRAG);
            }
        } else {
            if (MatchManager.Instance().gameType != GameType.FFA) {
                ReportHit(shooterId);
            }
        }
        PhotonNetwork.SendOutgoingCommands();
    }

    /// <summary>
    /// Repeat reports from the same shooter are skipped for 2 s; a different shooter is reported at
    /// once and restarts the window.
    /// </summary>
    protected void ReportHit(int hittingPlayerId) {
        if (hittingPlayerId == lastReportedHittingPlayerId && Time.time < lastHitReportTime + 2) {
            return;
        }
        MatchManager.Instance().photonView.RPC("ReportHit", PhotonTargets.MasterClient, photonView.viewID, hittingPlayerId);
        lastReportedHittingPlayerId = hittingPlayerId;
        lastHitReportTime = Time.time;
    }

    /// <summary>
    /// Empty hooks that subclasses override to react to teammates being attacked or attacking.
    /// </summary>
    public virtual void InformOfAttackedTeammate(NetworkedPlayer attacker) {}

    public virtual void InformOfAttackingTeammate(NetworkedPlayer target) {}

    /// <summary>
    /// Voice lines play only for the local human, one of two chosen at random by head gender,
    /// spaced 0.5 to 1.5 s apart. The bite sound plays whenever a caller passes isDino.
    /// </summary>
    private void HurtSound(bool isDino = false) {
        if (Time.time >= nextHurtSound && photonView.isMine && AiPhotonViewId() < 0) {
            if (IsFemale()) {
                SoundManager.PlaySoundAt(UnityEngine.Random.Range(0, 2) == 0 ? GameSound.Gameplay_Player_HurtFemale_0 : GameSound.Gameplay_Player_HurtFemale_1, transform.position, 1f);
            } else {
                SoundManager.PlaySoundAt(UnityEngine.Random.Range(0, 2) == 0 ? GameSound.Gameplay_Player_Hurt_0 : GameSound.Gameplay_Player_Hurt_1, transform.position, 1f);
            }
            nextHurtSound = Time.time + UnityEngine.Random.Range(0.5f, 1.5f);
        }
        if (isDino) {
            SoundManager.PlaySoundAt(GameSound.Gameplay_Bite, transform.position, 1f);
        }
    }

    [PunRPC]
    protected void StartFireEffect() {
        fireEffect.StartEffect();
        if (body != null) {
            body.ShowShootingHead();
        }
    }

    [PunRPC]
    protected void StopFireEffect() {
        fireEffect.StopEffect();
        if (body != null) {
            body.ShowNormalHead();
        }
    }

    /// <summary>
    /// Asks the fire effect whether an attack can start. On success every client runs
    /// DoOneOffAttack with the current facing and the fail count resets. On foot, a failure with an
    /// empty weapon flags a dry fire, and every third failure in a row tries to switch guns.
    /// </summary>
    public void FireOneOffAttack() {
        if (!IsAlive() || fireEffect == null) {
            return;
        }
        if (MovementLocked()) {
            return;
        }
        if (fireEffect.GetOneOffAttackParameters(out oneOff_origin, out oneOff_direction, out numOneOffBursts)) {
            if (photonView != null) {
                photonView.RPC("DoOneOffAttack", PhotonTargets.All, oneOff_origin, (body == null || body.bodyPivot == null) ? oneOff_direction : body.bodyPivot.forward, numOneOffBursts);
            }
            numFailedOneOffAttacks = 0;
        } else if (!IsOnDino()){
            if (currentWeaponDescriptor!=null && !CheckAmmo(currentWeaponDescriptor.type)) {
                UIManager.Instance().DidDryFire(currentWeaponDescriptor.type);
            }
            // Switching gun:
            numFailedOneOffAttacks++;
            if (numFailedOneOffAttacks >= 3) {
                // && binds tighter than ||: switching happens with no weapon at all, or with a
                // non-melee weapon that is out of ammo; the count resets either way.
                if (currentWeaponDescriptor == null || currentWeaponDescriptor.type != Weapon.Type.MELEE && !CheckAmmo(currentWeaponDescriptor.type)) {
                    TrySwitchGun();
                }
                numFailedOneOffAttacks = 0;
            }
        }
    }

    /// <summary>
    /// Turns the body to the flattened direction first, so the attack starts from the facing that
    /// was sent.
    /// </summary>
    [PunRPC]
    protected void DoOneOffAttack(Vector3 origin, Vector3 direction, int numBursts) {
        if (fireEffect != null) {
            // the body may have to update its facing
            if (body != null && body.bodyPivot != null) {
                body.bodyPivot.forward = new Vector3(direction.x, 0, direction.z).normalized;
            }
            fireEffect.DoOneOffAttack(numBursts);
        }
    }

    private IEnumerator WaitAndSpawn(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        Spawn();
    }

    /// <summary>
    /// Moves the body's parts onto a new ragdoll and gives it the velocity. Only the local human's
    /// ragdoll stays; remote and AI ragdolls are destroyed after 4 to 5 s.
    /// </summary>
    protected void DropRagdoll(Vector3 velocity) {
        if (body == null) {
            return;
        }
        GameObject ragdoll = PrefabFactory.Instance.CreateRagdoll();
        if (ragdoll != null) {
            ragdoll.transform.position = transform.position;
            ragdoll.transform.rotation = transform.rotation;
            body.Ragdollify(ragdoll.transform, velocity);
            if (MatchManager.Instance() != null) {
                ragdoll.transform.SetParent(MatchManager.Instance().transform, true);
            }
            if (!photonView.isMine || AiPhotonViewId() >= 0) {
                Destroy(ragdoll, UnityEngine.Random.Range(4f, 5f));
            }
        }
    }

    /// <summary>
    /// The owner writes and copies read, 11 values in one fixed order; a change on one side needs
    /// the same change on the other. Health is sent as health × 100 and divided back. A new team
    /// calls AssignTeam, a changed spawn point informs the AIs (for non-AI players), and the first
    /// packet received snaps the position.
    /// </summary>
    protected void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting){
            syncedPosition = transform.position;
            syncedBodyRotation = (body == null || body.bodyPivot == null ? Quaternion.identity : body.bodyPivot.rotation);
            
            stream.SendNext(syncedPosition);
            stream.SendNext(syncedBodyRotation);
            stream.SendNext(health * 100);
            stream.SendNext(isDead);
            stream.SendNext(lightAmmo);
            stream.SendNext(mediumAmmo);
            stream.SendNext(heavyAmmo);
            stream.SendNext(crateId);
            stream.SendNext(teamId);
            stream.SendNext(nextSpawnPosition);
            stream.SendNext(baseDinoObj != null ? baseDinoObj.health : 0f);
        } else {
            syncedPosition = (Vector3)stream.ReceiveNext();
            syncedBodyRotation = (Quaternion)stream.ReceiveNext();
            health = (float)stream.ReceiveNext() / 100f;
            isDead = (bool)stream.ReceiveNext();
            lightAmmo = (int)stream.ReceiveNext();
            mediumAmmo = (int)stream.ReceiveNext();
            heavyAmmo = (int)stream.ReceiveNext();
            crateId = (int)stream.ReceiveNext();
            newTeamId = (int)stream.ReceiveNext();
            if (newTeamId != teamId && newTeamId >= 0) {
                AssignTeam(newTeamId);
            }
            nextSpawnPosition = (Vector3)stream.ReceiveNext();
            // The dino health slot is always read, even without a riding model, so the following
            // reads stay in line.
            if (baseDinoObj != null) {
                baseDinoObj.health = (float)stream.ReceiveNext();
            } else {
                stream.ReceiveNext();
            }
            if (nextSpawnPosition != lastSpawnPosition) {
                if (!(this is AIPlayer)) {
                    MatchManager.Instance().InformAIsOfSpawnChange(this);
                }
                lastSpawnPosition = nextSpawnPosition;
            }
            if (!isInitialized) {
                transform.position = syncedPosition;
                isInitialized = true;
            }
        }
    }

    /// <summary>
    /// Keeps players alive across scene loads and gives any instance owned by this client to the
    /// camera follower.
    /// </summary>
    protected virtual void Awake()
    {
        modifiedRunSpeed = runSpeed;
        defaultLocalScale = transform.localScale;

        DontDestroyOnLoad(gameObject);  //This prevents the network players from being destroyed when the level is unloaded

        if (photonView.isMine)
        {
            GameObject.Find("MainCameraTarget").GetComponent<FollowPlayer>().SetPlayer(this);

        }
    }

    /// <summary>
    /// Sends the carried descriptor of the chosen slot to every client as JSON; nothing happens if
    /// that slot is empty or already in hand. AIs pause firing first, and the local human's UI
    /// highlights the slot.
    /// </summary>
    public void SwitchToGun(Weapon.Type ofType) {
        Weapon.WeaponDescriptor descriptor = null;
        switch (ofType) {
            case Weapon.Type.MELEE:
                descriptor = meleeDescriptor;
                break;
            case Weapon.Type.LIGHT:
                descriptor = lightDescriptor;
                break;
            case Weapon.Type.MEDIUM:
                descriptor = mediumDescriptor;
                break;
            case Weapon.Type.HEAVY:
                descriptor = heavyDescriptor;
                break;
        }
        if (descriptor != null && descriptor != currentWeaponDescriptor) {
            string newWeaponDescriptorJson = JsonUtility.ToJson(descriptor);
            if (!string.IsNullOrEmpty(newWeaponDescriptorJson)) {
                if (this is AIPlayer) {
                    ((AIPlayer)this).PauseFiring();
                }
                photonView.RPC("EquipGunWithDescriptor", PhotonTargets.All, newWeaponDescriptorJson, true);
                if (photonView.isMine && AiPhotonViewId() < 0) {
                    UIManager.Instance().HighlightWeapon(descriptor.type);
                }
            }
        }
    }

    /// <summary>
    /// Adds each teammate once, then sorts: entries without a view first by instance id, then
    /// humans before AIs, then by view id, so the order does not depend on join timing. The sorted
    /// list feeds the teammate UI.
    /// </summary>
    protected void RegisterTeammate(NetworkedPlayer teammate) {
        if (teammates.Contains(teammate)) {
            return;
        }
        teammates.Add(teammate);
        teammates.Sort((p1, p2) => {
            if (p1.photonView == null && p2.photonView != null) {
                return -1;
            }
            if (p1.photonView != null && p2.photonView == null) {
                return 1;
            }
            if (p1.photonView == null && p2.photonView == null) {
                return p1.GetInstanceID().CompareTo(p2.GetInstanceID());
            }
            // humans before AIs
            if (!(p1 is AIPlayer) && p2 is AIPlayer) {
                return -1;
            }
            if (p1 is AIPlayer && !(p2 is AIPlayer)) {
                return 1;
            }
            return p1.photonView.viewID.CompareTo(p2.photonView.viewID);
        });
        UIManager.Instance().PopulateTeammateUI(teammates);
    }

    /// <summary>
    /// Called every Update. It waits until both this player and myPlayer have teams, then adds
    /// itself to myPlayer's list if the teams match, and never tries again; myPlayer adds itself
    /// the same way.
    /// </summary>
    protected void TryRegisterAsMyTeammate() {
        if (triedRegisterAsMyTeammate || !HasTeam() || photonView == null || myPlayer == null || !myPlayer.HasTeam()) {
            return;
        }
        if (teamId == myPlayer.teamId) {
            myPlayer.RegisterTeammate(this);
        }
        triedRegisterAsMyTeammate = true;
    }

    public bool IsTeammate(NetworkedPlayer other)
    {
        return other != null && other.HasTeam() && HasTeam() && teamId == other.teamId;
    }

    /// <summary>
    /// When a teammate's spawn point changes, myPlayer redraws all teammate markers.
    /// </summary>
    protected void TryShowTeamSpawn() {
        if (this != myPlayer && HasTeam() && teamId == myPlayer.teamId && nextSpawnPosition != shownSpawn) {
            myPlayer.ShowTeamSpawns();
            shownSpawn = nextSpawnPosition;
        }
    }

    /// <summary>
    /// Marker slot a belongs to teammates[a]; myPlayer's own slot is hidden.
    /// </summary>
    private void ShowTeamSpawns() {
        if (this != myPlayer) {
            return;
        }
        for (int a = 0; a < teammates.Count; a++) {
            if (teammates[a] == myPlayer) {
                UIManager.Instance().HideTeamSpawn(a);
            } else {
                UIManager.Instance().ShowTeamSpawn(a, teammates[a].nextSpawnPosition, teammates[a].name);
            }
        }
    }

    /// <summary>
    /// Order each frame: aim quad fading, team registration and spawn markers, visibility radius
    /// for the local player. Then, only when alive: footsteps, the owner branch (damage decay, run
    /// speed, zone, input, healing) or remote interpolation, and finally posing and aim height.
    /// </summary>
    protected virtual void Update()
    {
        // Hide the aimVisual if the player has stopped firing
        if (aimVisual != null) {
            // The quad fades in at 5 × deltaTime while holding attack and out at 12 × deltaTime;
            // dragging the attack while riding also fades it out.
            if (InputManager.HoldingAttackStrict() && IsAlive()) {
                if (IsOnDino() && InputManager.AttackDragging()) {
                    aimVisualAlpha = Mathf.Lerp(aimVisualAlpha, 0, 12 * Time.deltaTime);
                } else {
                    aimVisualAlpha = Mathf.Lerp(aimVisualAlpha, 1, 5 * Time.deltaTime);
                }
            } else {
                aimVisualAlpha = Mathf.Lerp(aimVisualAlpha, 0, 12 * Time.deltaTime);
            }
            if (aimVisualAlpha != lastAimVisualAlpha) {
                Shader.SetGlobalFloat("_GlobalAimVisualAlpha", aimVisualAlpha);
                lastAimVisualAlpha = aimVisualAlpha;
            }

            // Auto-aim shading shows only when a target is chosen and attack is held without a
            // drag direction.
            if (aimAssistTarget != null && !InputManager.AttackDragging() && InputManager.HoldingAttackStrict()) {
                aimVisualAutoAim = Mathf.Lerp(aimVisualAutoAim, 1, 8 * Time.deltaTime);
            } else {
                aimVisualAutoAim = Mathf.Lerp(aimVisualAutoAim, 0, 8 * Time.deltaTime);
            }
            if (aimVisualAutoAim != lastAimVisualAutoAim) {
                Shader.SetGlobalFloat("_GlobalAimVisualAutoAim", aimVisualAutoAim);
                lastAimVisualAutoAim = aimVisualAutoAim;
            }
        }

        // Try to register as a team player:
        TryRegisterAsMyTeammate();

        // Draw a circle on the map:
        TryShowTeamSpawn();
        if (this == myPlayer) {
            UpdateVisRadius();
        }
        // BELOW HERE MUST BE ALIVE
        if (!IsAlive()) {
            return;
        }
        UpdateFootstepSurface();

        if (photonView.isMine)
        {
            
            avgDmg = Mathf.MoveTowards(avgDmg, 0f, dmgFalloff * Time.deltaTime);

            UpdateRunSpeed();
            ProcessPlayArea();
            InputMovement();
            ProcessHealth();
        }
        else
        {
            SyncedMovement();
        }
        PosePlayer();
        AimUpOrDown();
    }

    private const float footstepDivisor = 0.3f;

    /// <summary>
    /// Surface lookups happen only when the position enters a new 0.3-unit grid cell: x = 1.0 gives
    /// 3.33, rounded to cell 3, and x must reach about 1.05 before cell 4.
    /// </summary>
    protected void UpdateFootstepSurface() {
        if (body == null || isDead || FootstepController.Instance == null) {
            return;
        }
        newX = Mathf.RoundToInt(transform.position.x / footstepDivisor);
        newZ = Mathf.RoundToInt(transform.position.z / footstepDivisor);
        if (newX != oldX || newZ != oldZ) {
            body.surfaceType = FootstepController.Instance.GetSurfaceType(transform.position);
            oldX = newX;
            oldZ = newZ;
        }
    }

    /// <summary>
    /// After animation runs: the aim quad copies the body's facing unless emoting. While riding,
    /// and not mounting or emoting, the body is placed at the saddle plus saddleOffset every frame
    /// and the legs face with the body.
    /// </summary>
    protected void LateUpdate() {
        if (!_emoting && aimVisual != null && body != null && body.bodyPivot != null) {
            aimVisual.transform.rotation = body.bodyPivot.rotation;
        }
        if (_emoting || _mounting || !IsOnDino() || body == null) {
            return;
        }
        body.transform.position = new Vector3(baseDinoObj.saddleTransform.position.x, baseDinoObj.saddleTransform.position.y + baseDinoObj.saddleOffset, baseDinoObj.saddleTransform.position.z);
        if (body != null && body.legsPivot != null && body.bodyPivot != null) {
            body.legsPivot.forward = body.bodyPivot.forward;
        }
    }

    private float nextPlayAreaProcess;
    private float zoneDamageVolumeTarget;
    private float zoneAudioTargetVolume;
    private bool isOutOfZone = false, wasOutOfZone = false;
    private const float zoneDamageCheckPeriod_me = 0.5f, zoneDamageCheckPeriod_them = 1f;
    private float zoneDamageCheckPeriod;
    /// <summary>
    /// Starts a heal when below full, with no heal pending, a pack carried and no pickup animation
    /// playing. Only healthTarget jumps, by the server heal amount capped at 1, and ProcessHealth
    /// then raises health slowly. Returns false if any condition fails.
    /// </summary>
    public bool UseHealth() {
        if (health < 1 && healthTarget < 1 && healthPacks > 0 && !animator.GetBool("PickingUp")) {
            photonView.RPC("HealingAnim", PhotonTargets.All);
            healthTarget = Mathf.Clamp01(healthTarget + ServerSideSettings.CurrentSettings().healAmount);
            healthPacks--;
            if (photonView.isMine && AiPhotonViewId() < 0) {
                UIManager.Instance().UpdateHealthPacks(healthPacks, healthPackCapacity);
                UIManager.Instance().DidChangeHealthPickups(healthPacks);
                MissionsManager.Instance().ProgressMissions(MissionGoal.HEALS, 1);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Moves health toward healthTarget at 0.028 per second in either direction; a gap of 0.28
    /// closes in 10 seconds.
    /// </summary>
    protected void ProcessHealth() {
        if (health != healthTarget) {
            health = Mathf.MoveTowards(health, healthTarget, 0.028f * Time.deltaTime);
        }
    }

    /// <summary>
    /// Severity 0 to 2 plays that tier alone and -1 stops all; other values change nothing. When
    /// ArCullTest fails for the position, every tier stops whatever the severity.
    /// </summary>
    [PunRPC]
    protected void PlayOutOfZoneEffect(int severity) {
        if (!PlayAreaWall.ArCullTest(transform.position)) {
            zoneDamage0.Stop();
            zoneDamage1.Stop();
            zoneDamage2.Stop();
            return;
        }
        switch (severity) {
            case 0:
                zoneDamage0.Play();
                zoneDamage1.Stop();
                zoneDamage2.Stop();
                break;
            case 1:
                zoneDamage0.Stop();
                zoneDamage1.Play();
                zoneDamage2.Stop();
                break;
            case 2:
                zoneDamage0.Stop();
                zoneDamage1.Stop();
                zoneDamage2.Play();
                break;
            case -1:
                zoneDamage0.Stop();
                zoneDamage1.Stop();
                zoneDamage2.Stop();
                break;
        }
    }

    /// <summary>
    /// Zone damage comes in ticks, every 0.5 s for the local human and every 1 s otherwise, each
    /// scaled by its period, so a 0.5 s tick deals half of a 1 s tick. A tick that takes health to
    /// 0 broadcasts Die and reports a bounds death. The particle tier is broadcast only when the
    /// in-or-out state changes.
    /// </summary>
    protected void ProcessPlayArea() {
        if (photonView.isMine && AiPhotonViewId() < 0) {
            if (zoneAudio.volume != zoneAudioTargetVolume) {
                zoneAudio.volume = Mathf.Lerp(zoneAudio.volume, zoneAudioTargetVolume, 10f * Time.deltaTime);
            }
            if (zoneAudio.volume > 0 && !zoneAudio.isPlaying) {
                zoneAudio.Play();
            } else if (zoneAudio.volume == 0 && zoneAudio.isPlaying) {
                zoneAudio.Stop();
            }
        }
        if (photonView.isMine && AiPhotonViewId() < 0) {
            zoneDamageCheckPeriod = zoneDamageCheckPeriod_me;
        } else {
            zoneDamageCheckPeriod = zoneDamageCheckPeriod_them;
        }

        if (Time.time >= nextPlayAreaProcess) {
            float realDamage, volumeTarget;
            PlayAreaWall.DamageAndVolume(transform.position, out realDamage, out volumeTarget);
            realDamage *= zoneDamageCheckPeriod;
            volumeTarget *= 0.7f;
            if (photonView.isMine && AiPhotonViewId() < 0 && zoneAudio != null) {
                zoneAudioTargetVolume = volumeTarget;
            }
            if (realDamage > 0) {
                isOutOfZone = true;
                // While riding, eight times the tick goes to the dino; if the dino takes it all
                // the rider takes nothing, otherwise the rider takes the unscaled tick.
                if (IsOnDino() && DoDinoDamage(realDamage * 8f) == 0) {
                    realDamage = 0;
                }
                health -= realDamage;
                healthTarget -= realDamage;

                if (health <= 0) {
                    health = 0;
                    healthTarget = 0;
                    photonView.RPC("Die", PhotonTargets.All, Vector3.down, 0f);

                    if (MatchManager.Instance() != null) {
                        MatchManager.Instance().photonView.RPC("ReportBoundsDeath", PhotonTargets.All, 
                            AiPhotonViewId() < 0 ? photonView.owner : PhotonNetwork.masterClient, 
                            AiPhotonViewId()
                        );
                    }
                }
                if (photonView.isMine && AiPhotonViewId() < 0) {
                    // Damage sound volume from tick damage: 0 gives 0.2, 0.2 gives 0.6, and 0.4 or
                    // more gives 1.
                    zoneDamageVolumeTarget = Mathf.Lerp(0.2f, 1, Mathf.InverseLerp(0, 0.4f, realDamage));
                }
            } else {
                isOutOfZone = false;
                zoneDamageVolumeTarget = 0;
            }
            nextPlayAreaProcess = Time.time + zoneDamageCheckPeriod;

            if (isOutOfZone != wasOutOfZone && photonView.isMine) {
                if (isOutOfZone) {
                    // Severity compares tick damage with 0.2 × period: for the local human, 0.05
                    // against 0.1 gives 0.5 and the middle tier.
                    float severity = Mathf.InverseLerp(0, 0.2f * zoneDamageCheckPeriod, realDamage);
                    photonView.RPC("PlayOutOfZoneEffect", PhotonTargets.All, severity > 0.66f ? 2 : (severity > 0.33f ? 1 : 0));
                } else {
                    photonView.RPC("PlayOutOfZoneEffect", PhotonTargets.All, -1);
                }
            }
            wasOutOfZone = isOutOfZone;
        }
        if (zoneDamageSource != null && photonView.isMine && AiPhotonViewId() < 0) {
            if (zoneDamageSource.volume != zoneDamageVolumeTarget) {
                zoneDamageSource.volume = Mathf.Lerp(zoneDamageSource.volume, zoneDamageVolumeTarget, 10f * Time.deltaTime);
            }
            if (zoneDamageSource.volume == 0 && zoneDamageSource.isPlaying) {
                zoneDamageSource.Stop();
            } else if (zoneDamageSource.volume != 0 && !zoneDamageSource.isPlaying) {
                zoneDamageSource.Play();
            }
        }
    }

    /// <summary>
    /// Set from the body in SetUpPlayer; AimUpOrDown casts from it.
    /// </summary>
    private Transform rightArmTransform;

    /// <summary>
    /// Ranged weapons aim up when an Obstacles collider lies within 1.52 units in front of the
    /// right arm; melee always aims down. aimingUp then blocks the shooting poses in PosePlayer and
    /// ComputeLegDirection.
    /// </summary>
    protected void AimUpOrDown() {
        if (MovementLocked()) {
            return;
        }
        if (rightArmTransform == null || body == null || body.bodyPivot == null) {
            return;
        }
        if (aimUpMask == 0) {
            aimUpMask = 1 << LayerMask.NameToLayer("Obstacles");
        }
        if (currentWeaponDescriptor.type != Weapon.Type.MELEE && Physics.Raycast(rightArmTransform.position, body.bodyPivot.transform.forward, 1.52f, aimUpMask)) {
            aimingUp = true;
            body.AimUp();
        } else {
            aimingUp = false;
            body.AimDown();
        }
    }

    /// <summary>
    /// Disables every renderer and the cached colliders and hides the health bar.
    /// </summary>
    protected void Hide() {
        foreach (var r in GetComponentsInChildren<Renderer>()) {
            r.enabled = false;
        }
        foreach (var c in colliders) {
            c.enabled = false;
        }

        if (healthBar != null) {
            healthBar.Hide();
        }

        isHidden = true;
    }
    
    protected void Show() {
        foreach (var r in GetComponentsInChildren<Renderer>()) {
            r.enabled = true;
        }
        foreach (var c in colliders) {
            c.enabled = true;
        }
        healthBar.Show();
    }

    /// <summary>
    /// True while the fire effect is active or, for the local player, while attack input is held;
    /// the strict version below uses the stricter input test and picks walk speed in InputMovement.
    /// </summary>
    protected bool ShouldBeAiming() {
        if ((fireEffect != null && (fireEffect.IsPlaying() || fireEffect.DoingAttack())) || (this == myPlayer && InputManager.HoldingAttack())) {
            return true;
        }
        return false;
    }

    protected bool ShouldBeAimingStrict() {
        if ((fireEffect != null && (fireEffect.IsPlaying() || fireEffect.DoingAttack())) || (this == myPlayer && InputManager.HoldingAttackStrict())) {
            return true;
        }
        return false;
    }

    [HideInInspector]
    public bool aimingUp;
    private int aimUpMask;
    private bool isHidden = false;
    /// <summary>
    /// Picks leg direction and animation from the movement since last frame. Moves under 0.01 count
    /// as standing, and moveDirection is smoothed 20% per frame toward the raw move. Standing plays
    /// idle or idle-shoot with legs following the body; moving uses ComputeLegDirection. Legs turn
    /// at up to 40 × deltaTime toward their target but match the body while riding. While emoting
    /// only lastPos is updated.
    /// </summary>
    protected virtual void PosePlayer() {
        if (!_emoting) {
            Vector3 moveVec = (transform.position - lastPos);
            moveVec.y = 0;
            if (moveVec.magnitude < 0.01f) {
                moveVec = Vector3.zero;
            }

            moveDirection = Vector3.Lerp(moveDirection, moveVec, 0.2f);

            if (_mounting) {
                AnimTransition(AnimationState.IDLE);
                lastPos = transform.position;
                return;
            }

            if (body != null && body.headPivot != null) {
                body.headPivot.localRotation = Quaternion.identity;
            }

            if (moveVec != Vector3.zero) {
                if (body != null && body.bodyPivot != null) {
                    targetLegDirection = ComputeLegDirection(moveDirection, body.bodyPivot.forward);
                }
            } else {
                if (ShouldBeAiming() && !aimingUp) {
                    AnimTransition(AnimationState.IDLE_SHOOT);
                } else {
                    AnimTransition(AnimationState.IDLE);
                }
                if (body != null && body.bodyPivot != null) {
                    targetLegDirection = body.bodyPivot.forward;
                }
            }
            if (body != null && body.legsPivot != null) {
                if (_mounting || IsOnDino()) {
                    body.legsPivot.forward = body.bodyPivot.forward;
                } else {
                    body.legsPivot.forward = Vector3.MoveTowards(body.legsPivot.forward, targetLegDirection, 40f * Time.deltaTime);
                }
            }
            if (baseDinoObj != null && body != null && body.bodyPivot != null) {
                baseDinoObj.transform.rotation = body.bodyPivot.rotation;
            }
        }
        
        lastPos = transform.position;
    }

    /// <summary>
    /// Classifies the move by its signed angle from the aim, positive when it points along aimLeft
    /// (up × aim). Within ±45 it is forward: walk when aiming, else run. When aiming at other
    /// angles it strafes or backpedals and turns the legs so they face along the aim: a sideways or
    /// backward move returns the aim direction. Not aiming, it runs with legs along the move.
    /// </summary>
    protected Vector3 ComputeLegDirection(Vector3 moveVec, Vector3 aimVec) {
        if (_mounting || IsOnDino()) {
            AnimTransition(AnimationState.RUN);
            return body.bodyPivot.forward;
        }
        Vector3 aimLook = aimVec;
        Vector3 aimLeft = Vector3.Cross(Vector3.up, aimLook);
        Vector3 moveLook = moveVec;
        float angle = Vector3.Angle(moveLook, aimLook);
        float sign = Mathf.Sign(Vector3.Dot(moveLook, aimLeft));
        float signedAngle = sign * angle;

        // Lateral movement check:
        if (signedAngle >= -45 && signedAngle < 45) {
            if (ShouldBeAiming() && !aimingUp) {
                AnimTransition(AnimationState.WALK_FORWARD);
            } else {
                AnimTransition(AnimationState.RUN);
            }
            return moveVec;
        } else {
            if (ShouldBeAiming() && !aimingUp) {
                if (signedAngle >= 45 && signedAngle <= 135) {
                    AnimTransition(AnimationState.WALK_RIGHT);
                    return Quaternion.Euler(new Vector3(0,-90,0)) * moveVec;
                } else if (signedAngle > 135 || signedAngle < -135) {
                    AnimTransition(AnimationState.WALK_BACKWARD);
                    return -moveVec;
                } else if (signedAngle < -45 && signedAngle >= -135) {
                    AnimTransition(AnimationState.WALK_LEFT);
                    return Quaternion.Euler(new Vector3(0,90,0)) * moveVec;
                }
            }
        }
        AnimTransition(AnimationState.RUN);
        return moveVec;
    }

    /// <summary>
    /// Each of these flags, plus _lunging, locks movement through MovementLocked.
    /// </summary>
    public bool _emoting = false;
    protected bool _mounting = false;

    private bool _lunging = false;

    [PunRPC]
    protected void ThrowGrenadeAnim() {
        AnimTransition(AnimationState.THROW);
    }

    [PunRPC]
    protected void HealingAnim() {
        AnimTransition(AnimationState.HEALING);
    }

    [PunRPC]
    protected void PickupGunAnim() {
        AnimTransition(AnimationState.PICKUPGUN);
    }

    [PunRPC]
    protected void PickupOtherAnim() {
        AnimTransition(AnimationState.PICKUPOTHER);
    }

    /// <summary>
    /// Re-sends the current state with force, bypassing the same-state and tickRate checks.
    /// </summary>
    public void ResumeAnimations() {
        AnimTransition(animationState, force: true);
    }

    /// <summary>
    /// While a riding model exists, the dino plays its attack, the lunge variant during a lunge,
    /// instead of the rider's trigger.
    /// </summary>
    public void DoMeleeAnimation(string animationTrigger) {
        if (baseDinoObj != null) {
            baseDinoObj.DoAttackAnimation(_lunging);
            return;
        }
        if (string.IsNullOrEmpty(animationTrigger)) {
            return;
        }
        if (animator == null) {
            return;
        }
        animator.SetTrigger(animationTrigger);
    }

    /// <summary>
    /// Only the owner lunges, only with positive distance and speed, and not while mounting.
    /// </summary>
    public void DoLunge(float distance, float speed) {
        if (_mounting || distance <= 0 || speed <= 0 || photonView == null || !photonView.isMine) {
            return;
        }
        StartCoroutine(_doLunge(distance, speed));
    }

    /// <summary>
    /// Moves along the body's facing at speed units per second, stopping early where a navmesh ray
    /// from the start meets an edge. The end height is set to 0, so the player is also levelled to
    /// y = 0. Dying stops it. Distance 3 at speed 15 takes 0.2 s.
    /// </summary>
    private IEnumerator _doLunge(float distance, float speed) {
        if (_lunging || body == null || body.bodyPivot == null) {
            yield break;
        }
        _lunging = true;
        Vector3 lungeStartPos = transform.position;
        Vector3 lungeEndPos = transform.position + body.bodyPivot.forward * distance;
        NavMeshHit navHit;
        if (NavMesh.Raycast(lungeStartPos, lungeEndPos, out navHit, NavMeshHandler.AreaMask(navGroup))) {
            lungeEndPos = navHit.position;
        }

        lungeEndPos.y = 0f;
        while (transform.position != lungeEndPos) {
            if (!IsAlive()) {
                _lunging = false;
                yield break;
            }
            transform.position = Vector3.MoveTowards(transform.position, lungeEndPos, speed * Time.deltaTime);
            yield return null;
        }

        _lunging = false;
    }

    public void DoWeaponAnimation() {
        if (weapon != null) {
            weapon.Animate();
        }
    }

    /// <summary>
    /// While riding, the request goes to the dino model too, and the rider's state is mapped:
    /// healing becomes HEAL_DINO, mount and dismount pass through, anything else becomes RIDE_DINO
    /// unless mounting. Non-forced requests are dropped while mounting, when unchanged, or within
    /// tickRate of the last change. State and time are stored even without an animator.
    /// </summary>
    protected void AnimTransition(AnimationState state,bool force = false){
        if (IsOnDino()) {
            if (_mounting && !force) {
                return;
            }
            if (baseDinoObj != null) {
                baseDinoObj.AnimTransition(state, force: force);
            }
            switch (state) {
                case AnimationState.MOUNT_DINO:
                case AnimationState.DISMOUNT_DINO:
                    // These need to be processed individually:
                    break;
                case AnimationState.HEALING:
                    state = AnimationState.HEAL_DINO;
                    break;
                default:
                    if (!_mounting) {
                        state = AnimationState.RIDE_DINO;
                    }
                    break;
            }
        }
        if (animationState == state && !force) {
            return;
        }
        if (Time.time - lastStateChange < tickRate && !force) {
            return;
        }
        if (animator != null) {
            switch (state) {
                case AnimationState.IDLE_SHOOT:
                case AnimationState.WALK_LEFT:
                case AnimationState.WALK_RIGHT:
                case AnimationState.WALK_FORWARD:
                case AnimationState.WALK_BACKWARD:
                    if (fireEffect.AttackAnimationType() == E_ATTACK_ANIMATION_TYPE.SHOOT) {
                        animator.SetBool("Shooting", true);
                    } else {
                        animator.SetBool("Shooting", false);
                        if (state == AnimationState.IDLE_SHOOT) {
                            // Can only idle-shoot with a shooting attack:
                            state = AnimationState.IDLE;
                        }
                    }
                    break;
                default:
                    animator.SetBool("Shooting", false);
                    break;
            }
            switch (state) {
                case AnimationState.IDLE:
                    animator.SetTrigger("idle");
                    break;
                case AnimationState.IDLE_SHOOT:
                    animator.SetBool("PickingUp", false);
                    animator.SetTrigger("idleShoot");
                    break;
                case AnimationState.WALK_FORWARD:
                    animator.SetBool("PickingUp", false);
                    animator.SetTrigger("walk");
                    break;
                case AnimationState.WALK_BACKWARD:
                    animator.SetBool("PickingUp", false);
                    animator.SetTrigger("walk");
                    break;
                case AnimationState.WALK_LEFT:
                    animator.SetBool("PickingUp", false);
                    animator.SetTrigger("walkLeft");
                    break;
                case AnimationState.WALK_RIGHT:
                    animator.SetBool("PickingUp", false);
                    animator.SetTrigger("walkRight");
                    break;
                case AnimationState.RUN:
                    animator.SetBool("PickingUp", false);
                    animator.SetTrigger("run");
                    break;
                case AnimationState.THROW:
                    animator.SetTrigger("Throw");
                    break;
                case AnimationState.PICKUPGUN:
                    animator.SetBool("PickingUp", true);
                    animator.SetTrigger("PickupGun");
                    break;
                case AnimationState.PICKUPOTHER:
                    animator.SetBool("PickingUp", true);
                    animator.SetTrigger("PickupOther");
                    break;
                case AnimationState.LANDING:
                    animator.SetBool("InAir", true);
                    animator.SetTrigger("Landing");
                    break;
                case AnimationState.HEALING:
                    animator.SetBool("PickingUp", true);
                    animator.SetTrigger("Heal");
                    break;
                case AnimationState.HEAL_DINO:
                    animator.SetBool("PickingUp", true);
                    animator.SetTrigger("HealOnDino");
                    break;
                case AnimationState.MOUNT_DINO:
                    animator.SetBool("PickingUp", false);
                    animator.SetTrigger("Mount");
                    SoundManager.PlaySoundAt(GameSound.Gameplay_Mount, transform.position, 1f);
                    break;
                case AnimationState.DISMOUNT_DINO:
                    animator.SetBool("PickingUp", false);
                    animator.SetTrigger("Dismount");
                    SoundManager.PlaySoundAt(GameSound.Gameplay_Dismount, transform.position, 1f);
                    break;
                case AnimationState.RIDE_DINO:
                    if (this == myPlayer) {
                        Debug.LogFormat("Setting dino riding trigger while {0} mounting and {1} dinosaur", _mounting ? "YES" : "NOT", currentDino == null ? "NO" : "YES");
                    }
                    animator.SetBool("PickingUp", false);
                    animator.SetTrigger("Riding");
                    break;
            }
        }
        animationState = state;
        lastStateChange = Time.time;
    }

    /// <summary>
    /// Run speed drops by the server's hit penalty, clamped to 0..1: a 0.3 penalty on a run speed
    /// of 10 gives 7.
    /// </summary>
    protected void SlowRunSpeed() {
        modifiedRunSpeed = runSpeed * UnityEngine.Mathf.Clamp01(1f - ServerSideSettings.CurrentSettings().hitSpeedPenalty);
    }

    protected float stunEndTime = 0;
    private const float stunTime = 1f;

    /// <summary>
    /// Stun keeps the slowed run speed for 1 s by pushing back UpdateRunSpeed's recovery; other
    /// effects do nothing here.
    /// </summary>
    protected void ApplyWeaponEffect(Weapon.Effect effect, int shooterId, int shooterAiPhotonViewId) {
        switch (effect) {
            case Weapon.Effect.STUN:
                stunEndTime = Time.time + stunTime;
                break;
        }
    }

    /// <summary>
    /// Eases back toward runSpeed by 5 × deltaTime per frame once any stun has ended.
    /// </summary>
    protected void UpdateRunSpeed() {
        if (modifiedRunSpeed != runSpeed && Time.time > stunEndTime) {
            modifiedRunSpeed = Mathf.Lerp(modifiedRunSpeed, runSpeed, 5f * Time.deltaTime);
        }
    }

    protected float RunSpeed() {
        return modifiedRunSpeed;
    }

    /// <summary>
    /// Speed while aiming: run speed when riding, otherwise the melee or ranged walk speed.
    /// </summary>
    protected float WalkSpeed() {
        if (IsOnDino()) {
            return RunSpeed();
        } else if (currentWeaponDescriptor != null && currentWeaponDescriptor.type == Weapon.Type.MELEE) {
            return walkSpeed_melee;
        } else {
            return walkSpeed_range;
        }
    }

    public float PreferredDinoDistance() {
        if (baseDinoObj != null) {
            return baseDinoObj.preferredDistance;
        } else {
            return 5f;
        }
    }

    /// <summary>
    /// Reach plus a 0.5 margin for melee weapons; returns false with 0 for anything else.
    /// </summary>
    public bool MeleeDistance(out float distance) {
        if (currentWeaponDescriptor == null || currentWeaponDescriptor.type != Weapon.Type.MELEE) {
            distance = 0;
            return false;
        } else {
            distance = currentWeaponDescriptor._actualMeleeReach + 0.5f;
            return true;
        }
    }

    /// <summary>
    /// Recomputed at most every aimAssistPeriod (0.1 s) while attack is held with no drag
    /// direction.
    /// </summary>
    private NetworkedPlayer aimAssistTarget = null;
    private float nextAimAssist = 0;
    private const float aimAssistPeriod = 0.1f;
    private int numAimAssistTargets;
    private Vector3 aimAssistMe, aimAssistThem;
    private float lastTimeMounting;

    /// <summary>
    /// Owner-side movement. It builds a unit direction from move input (zero while picking up),
    /// slides it along another alive player it overlaps and walks into, steps by speed × multiplier
    /// × deltaTime and snaps the result to the navmesh. It then aims by the attack stick or, when
    /// attack is held with no direction, by aim assist.
    /// </summary>
    private void InputMovement() {
        if (MovementLocked()) {
            return;
        }

        bool isMelee = currentWeaponDescriptor != null && currentWeaponDescriptor.type == Weapon.Type.MELEE;
        Vector2 attackInput = InputManager.AttackInput();
        if (IsOnDino()) {
            attackInput = Vector2.zero;
        }

        Vector3 direction = Vector3.zero;
        bool resetAttackRotation = false;

        if (InputManager.MoveInput() != Vector2.zero) {
            Vector3 rawDirection = new Vector3(InputManager.MoveInput().x, 0, InputManager.MoveInput().y);
            rawDirection.Normalize();
            direction += rawDirection;
        }

        direction.Normalize();

        if (animator != null && animator.GetBool("PickingUp")) {
            direction = Vector3.zero;
        }

        // Only the first blocking player counts. The dot uses the raw offset, so the 0.75
        // threshold tightens as players get closer: at distance 1.2 it passes below about 51° and
        // at 0.8 below about 20°. The direction keeps only its part perpendicular to the offset.
        foreach (var kvp in radii) {
            if (kvp.Key != null && kvp.Key != this && kvp.Key.IsAlive()) {
                radiusDelta = (transform.position - kvp.Key.transform.position);
                if (radiusDelta.magnitude <= kvp.Value + navRadius) {
                    // moving into other player
                    if (Vector3.Dot(direction, -radiusDelta) > 0.75f) {
                        direction = Vector3.Project(direction, Quaternion.Euler(0, 90, 0) * radiusDelta).normalized;
                        direction.y = 0;
                        break;
                    }
                }
            }
        }
        

        if (direction != Vector3.zero) {
            moveOffset = direction;
        } else {
            moveOffset = Vector3.zero;
        }

        // Aiming moves at walk speed, otherwise at run speed.
        float speed = ShouldBeAimingStrict() ? WalkSpeed() : RunSpeed();
        lastUpdate = Time.time;

        // Run speed 10, multiplier 1, at 60 fps gives 0.167 per frame, and 0.25 becomes the
        // tolerance used below.
        intendedDist = speed * SpeedMultiplier() * Time.deltaTime;
        Vector3 nextPoint = direction * intendedDist;
        Vector3 nextPosition = transform.position + nextPoint;
        intendedDist *= 1.5f;

        // having the body rotate faster than the gun reads better
        Quaternion bodyRotation;
        if (body != null && body.bodyPivot != null) {
            // Lerp from the move facing toward the current facing: 0.9 keeps nearly the current
            // facing for 0.5 s after aiming, 0.7 applies when standing, 0.3 when moving.
            bodyRotation = Quaternion.Lerp(direction == Vector3.zero ? body.bodyPivot.rotation : Quaternion.LookRotation(nextPoint.normalized, Vector3.up), body.bodyPivot.rotation, (Time.time < lastAim + aimSmoothTime) ? 0.9f : (direction == Vector3.zero ? 0.7f : 0.3f));
        } else {
            bodyRotation = Quaternion.identity;
        }

        if (_mounting) {
            lastTimeMounting = Time.time;
        }
        
        // Samples within 4 units of the target point; if nothing is found, the player stays where
        // it is.
        bool validNav = NavMeshHandler.SamplePosition(nextPosition, out navSampleHit, 4f, navGroup);
        if (!validNav) {
            Debug.LogFormat("NOT ON NAVMESH. position = {0}, nextPosition = {1}", transform.position, nextPosition);
            nextPosition = transform.position;
        } else {
            // More than 3 units from the navmesh kills the player, except within 3 s after
            // mounting.
            if (navSampleHit.distance > 3f && Time.time - lastTimeMounting >= 3f) {
                // too far off the navmesh
                photonView.RPC("Die", PhotonTargets.All, Vector3.zero, 0f);
                PhotonNetwork.SendOutgoingCommands();
                return;
            }
            // On long frames (0.09 s or more), or when the sampled point is farther than the
            // tolerance, a navmesh raycast from the current position stops the move at the first
            // edge instead of jumping to the sampled point.
            if (Time.deltaTime >= 0.09f) {
                if (UnityEngine.AI.NavMesh.Raycast(transform.position, navSampleHit.position, out navRaycastHit, -1)) {
                    nextPosition = navRaycastHit.position;
                } else {
                    nextPosition = navSampleHit.position;
                }
            } else if (Vector3.Distance(transform.position, navSampleHit.position) > intendedDist) {
                if (UnityEngine.AI.NavMesh.Raycast(transform.position, navSampleHit.position, out navRaycastHit, -1)) {
                    nextPosition = navRaycastHit.position;
                } else {
                    nextPosition = navSampleHit.position;
                }
            } else {
                nextPosition = navSampleHit.position;
            }
        }
        
        if (tutorialManager != null) {
            tutorialManager.PlayerMoved(Vector3.Distance(transform.position, nextPosition));
            if (fireEffect.IsPlaying()) {
                tutorialManager.PlayerShot(Time.deltaTime);
            }
        }

        transform.position = nextPosition;

        // Stick aim: the fire effect is started on all clients once, and the body turns toward the
        // stick at aimSpeed, which recovers toward 15. Releasing the stick stops the effect.
        if (attackInput != Vector2.zero) {
            if (!fireEffect.IsPlaying()) {
                photonView.RPC("StartFireEffect", PhotonTargets.All);
            }
            if (IsOnDino()) {
                attackInput = Vector2.zero;
            } else {
                if (body != null && body.bodyPivot != null) {
                    if (aimSpeed != 15f) {
                        aimSpeed = Mathf.Lerp(aimSpeed, 15f, 2f * Time.deltaTime);
                    }
                    body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation, Quaternion.LookRotation(new Vector3(attackInput.x, 0, attackInput.y), Vector3.up), aimSpeed * Time.deltaTime);
                }
                if (Time.time > nextFire) {
                    nextFire = Time.time + 0.15f;
                    delayedFire = Vector3.zero;
                    lastAim = Time.time;
                }
                attackOffset = new Vector3(attackInput.x, 0, attackInput.y).normalized;
            }
        } else if (fireEffect.IsPlaying()) {
            photonView.RPC("StopFireEffect", PhotonTargets.All);
            attackOffset = Vector3.zero;
        }

        // Do the aimassist thing
        if (attackInput == Vector2.zero && InputManager.HoldingAttack()) {
            if (IsOnDino()) {
                attackInput = Vector2.zero;
            } else {
                if (body != null && body.bodyPivot != null) {
                    if (Time.time >= nextAimAssist && GameController.aimAssist) {

                        // RECOMPUTE TARGET:
                        var oldAimTarget = aimAssistTarget;
                        aimAssistTarget = null;
                        numAimAssistTargets = Physics.OverlapSphereNonAlloc(transform.position, 12f, aimAssistTargets, grenadeTargetMask);
                        if (numAimAssistTargets > aimAssistTargets.Length) {
                            numAimAssistTargets = aimAssistTargets.Length;
                        }

                        float offsetAngle, distFromHit;
                        float minDist = float.PositiveInfinity;
                        var dict = ColliderDictionaryManager.Instance;
                        for (int a = 0; a < numAimAssistTargets; a++) {
                            NetworkedPlayer other;
                            if (dict.TryGet<NetworkedPlayer>(aimAssistTargets[a], out other) && other != null && other != myPlayer && other.IsAlive() && !other.IsTeammate(this)) {
                                offsetAngle = Vector3.Angle(new Vector3(attackInput.x, 0, attackInput.y), other.transform.position - transform.position);
                                distFromHit = Vector3.Distance(transform.position, other.transform.position);
                                if (distFromHit < minDist && !Physics.Raycast(transform.position + Vector3.up * 2, new Vector3(attackInput.x, 0, attackInput.y), distFromHit, aimAssistBlockMask)) {
                                    aimAssistTarget = other;
                                    minDist = distFromHit;
                                }
                            }
                        }
                        nextAimAssist = Time.time + aimAssistPeriod;
                        // A new target zeroes aimSpeed, so the turn starts slow and eases up
                        // toward 30.
                        if (aimAssistTarget != oldAimTarget) {
                            aimSpeed = 0;
                        }
                    }
                    if (aimAssistTarget != null) {
                        // Ranged weapons ignore targets closer than 1 unit; melee has no minimum.
                        if (Vector3.Distance(transform.position, aimAssistTarget.transform.position) >= (isMelee ? 0f : 1f)) {
                            aimAssistMe = transform.position;
                            aimAssistThem = aimAssistTarget.transform.position;
                            attackInput = new Vector2(aimAssistThem.x - aimAssistMe.x, aimAssistThem.z - aimAssistMe.z);
                            if (aimSpeed != 30) {
                                aimSpeed = Mathf.Lerp(aimSpeed, 30, 5f * Time.deltaTime);
                            }
                            body.bodyPivot.rotation = bodyRotation = Quaternion.Slerp(body.bodyPivot.rotation, Quaternion.LookRotation(new Vector3(aimAssistThem.x - aimAssistMe.x, 0, aimAssistThem.z - aimAssistMe.z), Vector3.up), aimSpeed * Time.deltaTime);
                        } else {
                            attackInput = Vector2.zero;
                        }
                    } else {
                        attackInput = Vector2.zero;
                    }
                }
                attackOffset = new Vector3(attackInput.x, 0, attackInput.y).normalized;
            }
        }

        if (!resetAttackRotation && body != null && body.bodyPivot != null) {
            body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation, bodyRotation, 7 * Time.deltaTime);
        }

        // Velocity of the intended step, not of the position actually reached after navmesh
        // snapping.
        moveVelocity = nextPoint / Time.deltaTime;
    }

    /// <summary>
    /// Makes the current transform the sync target, so stream writes and interpolation match the
    /// scripted mount or dismount motion.
    /// </summary>
    protected void ForcePlacement() {
        syncedPosition = lastSyncedMovementPosition = transform.position;
        if (body != null && body.bodyPivot != null) {
            syncedBodyRotation = body.bodyPivot.rotation;
        }
    }

    private Vector3 lastSyncedMovementPosition;
    private float syncDisparity;
    /// <summary>
    /// Remote copies chase syncedPosition by distance: over 20 units they teleport, under 2 they
    /// lerp at 10 × deltaTime, and in between they move at a speed easing toward 1.5 × run speed
    /// (15 for a run speed of 10). Gaps under 0.2 reset the chase speed to run speed.
    /// </summary>
    protected void SyncedMovement() {
        if (MovementLocked()) {
            return;
        }
        if (this == null || transform == null) {
            return;
        }
        lastSyncedMovementPosition = transform.position;
        syncDisparity = Vector3.Distance(transform.position, syncedPosition);
        if (syncDisparity < 0.2f) {
            syncMovementSpeed = runSpeed;
        }
        if (syncDisparity > 20f) {
            syncMovementSpeed = runSpeed * 2;
            transform.position = syncedPosition;
        } else if (syncDisparity < 2) {
            syncMovementSpeed = Mathf.Lerp(syncMovementSpeed, runSpeed, 10 * Time.deltaTime);
            transform.position = Vector3.Lerp(transform.position, syncedPosition, 10 * Time.deltaTime);
        } else {
            syncMovementSpeed = Mathf.Lerp(syncMovementSpeed, runSpeed * 1.5f, 3 * Time.deltaTime);
            transform.position = Vector3.MoveTowards(transform.position, syncedPosition, syncMovementSpeed * Time.deltaTime);
        }

        if (body != null && body.bodyPivot != null) {
            body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation, syncedBodyRotation, 10 * Time.deltaTime);
        }
        moveVelocity = (transform.position - lastSyncedMovementPosition) / Time.deltaTime;
    }

    private Vector3 radiusDelta;
    private float syncMovementSpeed;
    private int newX, newZ, oldX, oldZ;
    private const float maxCameraOffset = 3f;
    private float lastLocked;

    /// <summary>
    /// Camera lead of up to 3 units: aim alone gives 3 along the aim, move alone 1.5 along the
    /// move, and both together blend 85% toward the aim lead. AR mode has no lead.
    /// </summary>
    public Vector3 CameraOffset() {
        if (ArMatchManager.inArMode) {
            return Vector3.zero;
        }
        if (moveOffset == Vector3.zero) {
            return attackOffset * maxCameraOffset;
        } else if (attackOffset == Vector3.zero) {
            return moveOffset * maxCameraOffset * 0.5f;
        } else {
            return Vector3.Lerp(moveOffset * maxCameraOffset * 0.5f, attackOffset * maxCameraOffset, 0.85f);
        }
    }

    public Vector3 AttackOffset() {
        return attackOffset;
    }

    /// <summary>
    /// Removes this player from the match, the view table, the collider dictionary and the radii
    /// table.
    /// </summary>
    protected virtual void OnDestroy() {
        MatchManager.Instance().RemoveNetworkedPlayer(this);
        photonViewDictionary.Remove(photonView);
        DeregisterColliders();
    }

    [PunRPC]
    protected void DoDroneAttack(int targetViewId, int droneId) {
        // DEPRECATED
    }

    /// <summary>
    /// RPC to all; looks up the dino view and mounts unless the dino is a dilophosaur, which this
    /// never mounts.
    /// </summary>
    [PunRPC]
    protected void MountDino(int dinoId) {
        PhotonView dinoView = PhotonView.Find(dinoId);
        if (dinoView != null) {
            WorldDinosaur dino = dinoView.GetComponent<WorldDinosaur>();
            if (dino != null && dino.dinoType != E_DINOTYPE.DILOPHOSAUR) {
                MountOverTime(dino);
            }
        }
    }

    /// <summary>
    /// Rejects negative types and dead or locked players; _doEmote does the emote itself.
    /// </summary>
    [PunRPC]
    protected void DoEmote(int emoteType) {
        Debug.LogFormat("DoEmote {0}", emoteType);
        if (emoteType < 0) {
            Debug.LogErrorFormat("ABORTING emote for invalid emote type {0}", emoteType);
            return;
        }
        if (!IsAlive() || MovementLocked()) {
            Debug.LogErrorFormat("ABORTING emote because player is dead or movement is locked");
            return;
        }
        StartCoroutine(_doEmote(emoteType));
    }

    /// <summary>
    /// Locks movement, aligns the root with the flat body facing, waits 0.1 s and fires the emote
    /// trigger, then waits the emote's duration plus 0.1 s (1 s without one). The saved pivot
    /// rotations and identity root rotation are restored one frame after unlocking.
    /// </summary>
    private IEnumerator _doEmote(int emoteType) {
        if (_emoting || body == null || body.bodyPivot == null || body.bodyPivotAnim == null || body.legsPivot == null) {
            Debug.LogErrorFormat("ABORTING emote player is already emoting or the body is missing references");
            yield break;
        }
        _emoting = true;
        Debug.LogFormat("Setting up EMOTE rotations");
        Quaternion rootRotation = Quaternion.LookRotation(new Vector3(body.bodyPivot.forward.x, 0, body.bodyPivot.forward.z));
        Quaternion bodyPivotLocalRotation = body.bodyPivot.localRotation;
        Quaternion legsPivotLocalRotation = body.legsPivot.localRotation;

        transform.rotation = rootRotation;

        yield return new WaitForSeconds(0.1f);
        Debug.LogFormat("Setting animator 'EmoteType' integer to {0} and 'Emote' trigger to TRUE", emoteType);
        animator.SetInteger("EmoteType", emoteType);
        animator.SetTrigger("Emote");
        yield return new WaitForSeconds(emoteEffect != null ? emoteEffect.duration + 0.1f : 1f);
        // NONE matches no real state, so the next AnimTransition after the emote is never skipped
        // as a repeat.
        animationState = AnimationState.NONE;
        _emoting = false;
        yield return null;
        Debug.LogFormat("Resetting EMOTE rotations");
        transform.rotation = Quaternion.identity;
        body.legsPivot.localRotation = legsPivotLocalRotation;
        body.bodyPivot.localRotation = bodyPivotLocalRotation;
    }

    /// <summary>
    /// Owner only. Finds a free exit point and broadcasts a gradual dismount to it, keeping the
    /// dino's current health; returns false when no point is found.
    /// </summary>
    public bool DoDinoDismount() {
        if (photonView == null || !photonView.isMine || !IsOnDino()) {
            return false;
        }
        Vector3 dismountPosition;
        if (SelectDismountPosition(out dismountPosition)) {
            photonView.RPC("DismountDino", PhotonTargets.All, transform.position, body == null || body.bodyPivot == null ? Quaternion.LookRotation(new Vector3(dismountPosition.x - transform.position.x, 0f, dismountPosition.z - transform.position.z)) : body.bodyPivot.rotation, dismountPosition, body == null || body.bodyPivot == null ? Quaternion.LookRotation(new Vector3(dismountPosition.x - transform.position.x, 0f, dismountPosition.z - transform.position.z)) : body.bodyPivot.rotation, baseDinoObj != null ? baseDinoObj.health : 0f, false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Tries left, right, then behind, at 1.5 × the dino's nav radius (3 without a riding model),
    /// each sampled on the SMALL nav group within that radius. The first point reachable with no
    /// navmesh edge between it and the player wins; otherwise it returns the current position and
    /// false.
    /// </summary>
    protected bool SelectDismountPosition(out Vector3 pt) {
        if (body == null || body.bodyPivot == null) {
            pt = transform.position;
            return false;
        }
        float searchRadius = 3f;
        NavMeshHit navHit;
        if (baseDinoObj != null) {
            searchRadius = baseDinoObj.navRadius * 1.5f;
        }
        dismountAttemptPositions[0] = transform.position - body.bodyPivot.right * searchRadius;
        dismountAttemptPositions[1] = transform.position + body.bodyPivot.right * searchRadius;
        dismountAttemptPositions[2] = transform.position - body.bodyPivot.forward * searchRadius;
        foreach (var testPosition in dismountAttemptPositions) {
            if (NavMeshHandler.SamplePosition(testPosition, out navHit, searchRadius, E_NAV_GROUP.SMALL)) {
                pt = navHit.position;
                // among that, we want something we don't have to pass through the dino to get to:
                if (!UnityEngine.AI.NavMesh.Raycast(transform.position, pt, out navHit, -1)) {
                    return true;
                }
            }
        }
        pt = transform.position;
        return false;
    }

    /// <summary>
    /// The owner also tells the master client, so the world dino is restored with the given health.
    /// An instant dismount, used on death, destroys the riding model and clears dino state at once;
    /// otherwise DismountOverTime animates it.
    /// </summary>
    [PunRPC]
    protected void DismountDino(Vector3 playerPosition, Quaternion playerRotation, Vector3 dismountPosition, Quaternion dismountRotation, float health, bool instant) {
        if (!IsOnDino()) {
            return;
        }
        if (photonView != null && photonView.isMine) {
            Arena.Current().photonView.RPC("DismountDino", PhotonTargets.MasterClient, playerPosition, playerRotation, currentDino.photonView.viewID, health);
        }
        if (instant) {
            if (baseDinoObj != null) {
                ObjectPoolManager.DestroyPooled(baseDinoObj.gameObject);
            }
            SetDino(null);
            fireEffect.SetDino(null);
            // called synchronously on death (including scene change)
            // avoid any props or animations
        } else {
            DismountOverTime(playerPosition, playerRotation, dismountPosition, dismountRotation, health);
        }
    }

    private void DismountOverTime(Vector3 playerPosition, Quaternion playerRotation, Vector3 dismountPosition, Quaternion dismountRotation, float dinoHealth) {
        if (!IsOnDino() || _mounting || !IsAlive() || isDead || photonView == null) {
            return;
        }
        StartCoroutine(_dismountOverTime(playerPosition, playerRotation, dismountPosition, dismountRotation, dinoHealth));
    }

    /// <summary>
    /// Over 0.2 s moves the player from playerPosition to dismountPosition, turns toward
    /// dismountRotation and lowers the body from saddle height to 0, while holding the riding model
    /// fixed in world space. Dino state is cleared at the end, the model destroyed a frame later,
    /// and movement unlocks 0.1 s after that.
    /// </summary>
    private IEnumerator _dismountOverTime(Vector3 playerPosition, Quaternion playerRotation, Vector3 dismountPosition, Quaternion dismountRotation, float dinoHealth) {
        if (_mounting || body == null || body.bodyPivot == null) {
            yield break;
        }
        _mounting = true;
        yield return new WaitForSeconds(0.1f);
        AnimTransition(AnimationState.DISMOUNT_DINO,true);
        yield return new WaitForSeconds(0.1f);

        transform.position = playerPosition;
        if (body != null && body.bodyPivot != null) {
            body.bodyPivot.rotation = bodyRotation = playerRotation;
        }
        ForcePlacement();

        Vector3 dismountStartPosition = playerPosition;
        Vector3 dismountEndPosition = dismountPosition;
        Quaternion dismountStartRotation = playerRotation;
        Quaternion dismountEndRotation = dismountRotation;
        float dismountStartBodyY = 0f;
        float dismountEndBodyY = 0f;
        if (IsOnDino()) {
            dismountStartBodyY = baseDinoObj.saddleTransform.position.y + baseDinoObj.saddleOffset;
        }

        float mountStartTime = Time.time;
        float mountEndTime = mountStartTime + 0.2f;
        Vector3 constantDinoPos = baseDinoObj.transform.position;
        Quaternion constantDinoRot = baseDinoObj.transform.rotation;

        // A dino with no health left drops a ragdoll and its riding model is removed before the
        // move starts.
        if (dinoHealth <= 0) {
            baseDinoObj.DropRagdoll(Vector3.zero, transform.position, transform.rotation);
            ObjectPoolManager.DestroyPooled(baseDinoObj.gameObject);
        }

        while (Time.time < mountEndTime) {
            if (!IsAlive() || body == null || body.bodyPivot == null || photonView == null) {
                _mounting = false;
                yield break;
            }
            transform.position = Vector3.Lerp(dismountStartPosition, dismountEndPosition, Mathf.InverseLerp(mountStartTime, mountEndTime, Time.time));
            bodyRotation = Quaternion.Slerp(dismountStartRotation, dismountEndRotation, Mathf.InverseLerp(mountStartTime, mountEndTime, Time.time));
            body.bodyPivot.rotation = bodyRotation;
            body.legsPivot.rotation = body.bodyPivot.rotation;
            body.transform.position = new Vector3(body.transform.position.x, Mathf.Lerp(dismountStartBodyY, dismountEndBodyY, Mathf.InverseLerp(mountStartTime, mountEndTime, Time.time)), body.transform.position.z);
            ForcePlacement();

            if (baseDinoObj != null) {
                baseDinoObj.transform.position = constantDinoPos;
                baseDinoObj.transform.rotation = constantDinoRot;
            }
            if (IsOnDino()) {
                currentDino.ForcePlacement(constantDinoPos, constantDinoRot);
            }
            yield return null;
        }
        transform.position = dismountEndPosition;
        bodyRotation = dismountEndRotation;
        body.bodyPivot.rotation = bodyRotation;
        body.transform.localPosition = new Vector3(0, 0, 0);
        if (baseDinoObj != null) {
            baseDinoObj.transform.position = constantDinoPos;
            baseDinoObj.transform.rotation = constantDinoRot;
        }
        if (IsOnDino()) {
            currentDino.ForcePlacement(constantDinoPos, constantDinoRot);
        }
        SetDino(null);
        fireEffect.SetDino(null);
        yield return null;
        if (baseDinoObj != null) {
            ObjectPoolManager.DestroyPooled(baseDinoObj.gameObject);
        }
        yield return new WaitForSeconds(0.1f);
        _mounting = false;
        AnimTransition(AnimationState.IDLE, true);
    }

    private void MountOverTime(WorldDinosaur dino) {
        if (IsOnDino() || _mounting || !IsAlive() || isDead || photonView == null) {
            return;
        }
        StartCoroutine(_mountOverTime(dino));
    }

    /// <summary>
    /// Spawns a riding copy of the dino prefab under the player, with the world dino's health and
    /// its colliders off, linked to the world dino and matching its animations. Over 0.2 s it then
    /// moves the player onto the dino, turns to its facing and raises the body to saddle height,
    /// holding the model fixed in world space.
    /// </summary>
    private IEnumerator _mountOverTime(WorldDinosaur dino) {
        if (_mounting || body == null || body.bodyPivot == null) {
            yield break;
        }
        _mounting = true;

        yield return new WaitForSeconds(0.1f);
        if (body == null || body.bodyPivot == null) {
            yield break;
        }
        AnimTransition(AnimationState.MOUNT_DINO, true);
        if (baseDinoObj != null) {
            ObjectPoolManager.DestroyPooled(baseDinoObj.gameObject);
        }
        // Any old riding model is removed just above, so only one is parented at a time.
        baseDinoObj = Instantiate(dino.basePrefab, dino.transform.position, dino.transform.rotation).GetComponent<BaseDinosaur>();
        baseDinoObj.transform.localScale = Vector3.one;
        baseDinoObj.transform.SetParent(transform, true);
        baseDinoObj.health = dino.currentHealth;
        fireEffect.SetDino(baseDinoObj);
        baseDinoObj.ToggleColliders(false);
        baseDinoObj.SetWorldCounterpart(dino);
        dino.MatchAnimations(baseDinoObj, false);
        Vector3 constantDinoPos = baseDinoObj.transform.position;
        Quaternion constantDinoRot = baseDinoObj.transform.rotation;
        SetDino(dino);
        if (this == myPlayer) {
            UIManager.Instance().SetDinoPrompt(null);
        }

        float mountStartTime = Time.time;
        float mountEndTime = mountStartTime + 0.2f;
        Vector3 mountStartPosition = transform.position;
        Vector3 mountEndPosition = dino.transform.position;
        Quaternion mountStartRotation = body.bodyPivot.rotation;
        Quaternion mountEndRotation = dino.transform.rotation;
        float mountStartBodyY = 0f;
        float mountEndBodyY = baseDinoObj.saddleTransform.position.y + baseDinoObj.saddleOffset;

        while (Time.time < mountEndTime) {
            if (!IsAlive() || body == null || body.bodyPivot == null || photonView == null) {
                _mounting = false;
                yield break;
            }
            mountEndBodyY = baseDinoObj.saddleTransform.position.y + baseDinoObj.saddleOffset;
            transform.position = Vector3.Lerp(mountStartPosition, mountEndPosition, Mathf.InverseLerp(mountStartTime, mountEndTime, Time.time));
            bodyRotation = Quaternion.Slerp(mountStartRotation, mountEndRotation, Mathf.InverseLerp(mountStartTime, mountEndTime, Time.time));
            body.bodyPivot.rotation = bodyRotation;
            body.legsPivot.rotation = body.bodyPivot.rotation;
            body.transform.position = new Vector3(body.transform.position.x, Mathf.Lerp(mountStartBodyY, mountEndBodyY, Mathf.InverseLerp(mountStartTime, mountEndTime, Time.time)), body.transform.position.z);
            ForcePlacement();
            
            baseDinoObj.transform.position = constantDinoPos;
            baseDinoObj.transform.rotation = constantDinoRot;

            yield return null;
        }
        mountEndBodyY = baseDinoObj.saddleTransform.position.y + baseDinoObj.saddleOffset;
        transform.position = mountEndPosition;
        bodyRotation = mountEndRotation;
        body.bodyPivot.rotation = bodyRotation;
        body.transform.position = new Vector3(body.transform.position.x, mountEndBodyY, body.transform.position.z);
        baseDinoObj.transform.position = constantDinoPos;
        baseDinoObj.transform.rotation = constantDinoRot;

        yield return new WaitForSeconds(0.1f);
        _mounting = false;
        
        mountEndBodyY = baseDinoObj.saddleTransform.position.y + baseDinoObj.saddleOffset;
        // After unlocking, the root is levelled to y = 0, the body set to saddle height and the
        // model re-centred under the player.
        transform.position = new Vector3(transform.position.x, 0, transform.position.z);
        body.transform.position = new Vector3(body.transform.position.x, mountEndBodyY, body.transform.position.z);
        baseDinoObj.transform.localPosition = Vector3.zero;
        AnimTransition(AnimationState.IDLE, true);
    }
    
    /// <summary>
    /// Receives the descriptor as JSON; invalid JSON that parses to null is ignored.
    /// </summary>
    [PunRPC]
    protected void EquipClothingWithDescriptor(string descriptorJson)
    {
        var descriptor = JsonUtility.FromJson<Clothing.ClothingComboDescriptor>(descriptorJson);
        if (descriptor != null)
        {
            equipClothingWithDescriptor(descriptor);
        }
    }

    private void equipClothingWithDescriptor(Clothing.ClothingComboDescriptor descriptor)
    {
        StartCoroutine(waitThenEquipClothingWithDescriptor(descriptor));
    }

    /// <summary>
    /// Waits for the body, then replaces the slot's descriptor; the master client drops the old
    /// piece at the player. Unknown clothing types end the coroutine with nothing changed.
    /// Capacities and stats are recomputed afterwards.
    /// </summary>
    private IEnumerator waitThenEquipClothingWithDescriptor(Clothing.ClothingComboDescriptor descriptor) {
        while (body == null) {
            yield return new WaitForEndOfFrame();
        }
        if (photonView.isMine && AiPhotonViewId() < 0 && MatchManager.isInTutorial) {
            TutorialManager.Current().PlayerPickedUpArmor();
        }
        
        Clothing.ClothingComboDescriptor existingDescriptor = null;
        switch (descriptor.type) {
            case Clothing.Type.HEAD_ARMOR:
                existingDescriptor = headDescriptor;
                headDescriptor = descriptor;
                break;
            case Clothing.Type.MASK:
                existingDescriptor = faceDescriptor;
                faceDescriptor = descriptor;
                break;
            case Clothing.Type.BODY_ARMOR:
                existingDescriptor = bodyDescriptor;
                bodyDescriptor = descriptor;
                break;
            case Clothing.Type.LEG_ARMOR:
                existingDescriptor = legsDescriptor;
                legsDescriptor = descriptor;
                break;
            case Clothing.Type.SHOES:
                existingDescriptor = feetDescriptor;
                feetDescriptor = descriptor;
                break;
            case Clothing.Type.BACKPACK:
                existingDescriptor = backpackDescriptor;
                backpackDescriptor = descriptor;
                break;
            default:
                yield break;
        }
        // drop your clothing
        if (existingDescriptor != null) {
            Arena.Current().photonView.RPC("DropClothingPickup", PhotonTargets.MasterClient, this.transform.position + Vector3.up * 0.5f, this.transform.rotation, existingDescriptor.worldCounterpartId);
        }
        // The first part that loads purges the slot's old items and later parts are added beside
        // it, so a multi-part piece replaces the old one completely.
        bool purgeExistingItems = true;
        foreach (var cpDescriptor in descriptor.clothingParts) {
            var clothing = PrefabFactory.Instance.CreateClothingPrefab(cpDescriptor.id).GetComponent<Clothing>();
            if (clothing != null) {
                clothing.type = descriptor.type;
                body.RigClothing(clothing, purgeExistingItems, true);
                purgeExistingItems = false;
            }
        }
        if (photonView.isMine && AiPhotonViewId() < 0) {
            UIManager.Instance().DidGetClothing(descriptor);
        }
        UpdateAmmoCapacities();
        UpdateConsumableCapacities();
        UpdateClothingStats();
    }

    [PunRPC]
    protected void EquipGunWithDescriptor(string descriptorJson, bool alreadyCarrying)
    {
        Weapon.WeaponDescriptor descriptor = JsonUtility.FromJson<Weapon.WeaponDescriptor>(descriptorJson);
        if (descriptor != null)
        {
            equipGunWithDescriptor(descriptor, alreadyCarrying);
        }
    }

    private void equipGunWithDescriptor(Weapon.WeaponDescriptor descriptor, bool alreadyCarrying)
    {
        StartCoroutine(waitThenEquipGunWithDescriptor(descriptor, alreadyCarrying));
    }

    /// <summary>
    /// Local player only; presses the UI button for heavy if it has ammo, else medium, else light,
    /// else melee.
    /// </summary>
    public void TrySwitchGun() {
        if (this != myPlayer) {
            return;
        }
        if (heavyDescriptor != null && heavyAmmo > 0) {
            UIManager.Instance().GunButtonPressed(2);
        } else if (mediumDescriptor != null && mediumAmmo > 0) {
            UIManager.Instance().GunButtonPressed(3);
        } else if (lightDescriptor != null && lightAmmo > 0) {
            UIManager.Instance().GunButtonPressed(1);
        } else {
            UIManager.Instance().GunButtonPressed(0);
        }
    }

    /// <summary>
    /// Waits for the body and builds the weapon. The previous weapon of the same type is dropped
    /// unless alreadyCarrying, and the slot always takes the new descriptor. A reward weapon picked
    /// up fresh marks the bonus as received.
    /// </summary>
    private IEnumerator waitThenEquipGunWithDescriptor(Weapon.WeaponDescriptor descriptor, bool alreadyCarrying) {
        while (body == null) {
            yield return new WaitForEndOfFrame();
        }
        // this doesn't work if the other player ever just had the default/melee because you never drop one of those
        bool onlyHadPistol = true;
        if (lightDescriptor != null || mediumDescriptor != null || heavyDescriptor != null) {
            onlyHadPistol = false;
        }
        Weapon newWeapon = Weapon.CreateFromDescriptor(descriptor);
        if (newWeapon != null)
        {
            Weapon.WeaponDescriptor discarding = null;
            switch (descriptor.type) {
                case Weapon.Type.MELEE:
                    discarding = meleeDescriptor;
                    break;
                case Weapon.Type.LIGHT:
                    if (photonView.isMine && AiPhotonViewId() < 0 && MatchManager.isInTutorial) {
                        TutorialManager.Current().PlayerPickedUpSMG();
                    }
                    discarding = lightDescriptor;
                    break;
                case Weapon.Type.MEDIUM:
                    discarding = mediumDescriptor;
                    break;
                case Weapon.Type.HEAVY:
                    discarding = heavyDescriptor;
                    break;
            }
            if (!alreadyCarrying && discarding != null) {
                Arena.Current().photonView.RPC("DropGunPickup", PhotonTargets.MasterClient, this.transform.position + Vector3.up * 0.5f, this.transform.rotation, discarding.worldCounterpartId);
            }
            // The new weapon goes into the hands only when alreadyCarrying, when nothing is held,
            // or when it matches the held type; otherwise it just fills its slot and its object is
            // recycled.
            if (alreadyCarrying || currentWeaponDescriptor == null || currentWeaponDescriptor.type == descriptor.type) {
                // swap in the newly picked-up weapon
                body.RigWeapon(newWeapon);
                newWeapon.ShowConsumableObject(CheckAmmo(newWeapon.type));
                weapon = newWeapon;
                if (weapon.needsAnimatorRebind && animator != null) {
                    animator.Rebind();
                }
                currentWeaponDescriptor = descriptor;
                fireEffect.SetGunDescriptor(descriptor);
            } else {
                newWeapon.Recycle();
            }
            switch (descriptor.type) {
                case Weapon.Type.MELEE:
                    meleeDescriptor = descriptor;
                    break;
                case Weapon.Type.LIGHT:
                    lightDescriptor = descriptor;
                    break;
                case Weapon.Type.MEDIUM:
                    mediumDescriptor = descriptor;
                    break;
                case Weapon.Type.HEAVY:
                    heavyDescriptor = descriptor;
                    break;
            }
            if (photonView.isMine && AiPhotonViewId() < 0) {
                UIManager.Instance().DidGetWeapon(descriptor, alreadyCarrying, onlyHadPistol);
            }
            fireEffect.SetAttackOrigin(body.attackTransform);

            // Certain ammo pickups may have to be dropped:
            UpdateAmmoCapacities();

            // you're only allowed this feature exactly once
            if (!alreadyCarrying && descriptor.isReward) {
                receivedBonusGun = true;
                if (hasSpawned) {
                    PlayerPrefs.DeleteKey("StartBonusDescriptor");
                }
            }
        }
        ConfigureAimVisual();
    }

    /// <summary>
    /// Looks for up to 6 pickup colliders within 2 units and tries each distinct ammo pickup once;
    /// nothing is grabbed while riding.
    /// </summary>
    protected void TryGrabAmmo() {
        if (IsOnDino()) {
            return;
        }
        int numHits = Physics.OverlapSphereNonAlloc(transform.position, 2f, ammoColliders, 1 << LayerMask.NameToLayer("Pickups"));
        if (numHits > ammoColliders.Length) {
            numHits = ammoColliders.Length;
        }

        grabbedAmmoPickups.Clear();
        for (int a = 0; a < numHits; a++) {
            AmmoPickup ammoPickup;
            if (Arena.TryGetAmmoPickupFromCollider(ammoColliders[a], out ammoPickup) && ammoPickup != null && !grabbedAmmoPickups.Contains(ammoPickup)) {
                TryGetAmmo(ammoPickup);
                grabbedAmmoPickups.Add(ammoPickup);
            }
        }
    }

    /// <summary>
    /// AIs owned here that are targeting a dino ask to mount it at once. For the local human,
    /// nearby dinos stay sorted by distance, and the mount prompt changes only when the nearest one
    /// changes.
    /// </summary>
    public void RegisterDinosaurForPrompt(WorldDinosaur dino) {
        if (photonView.isMine && AiPhotonViewId() >= 0) {
            if (dino != null && dino.photonView != null && ((AIPlayer)this).TargetingDino()) {
                dino.photonView.RPC("Mount", PhotonTargets.MasterClient, this.photonView.viewID);
            }
            return;
        }
        if (!photonView.isMine || AiPhotonViewId() >= 0) {
            return;
        }
        if (dino == null || dino.dinoType == E_DINOTYPE.DILOPHOSAUR) {
            return;
        }
        WorldDinosaur previousDino = null, nearestDino = null;
        if (proximalDinos.Count > 0) {
            previousDino = proximalDinos[0];
        }
        if (!proximalDinos.Contains(dino)) {
            proximalDinos.Add(dino);
        }
        proximalDinos.Sort((d1, d2) => {
            float d1Dist = Vector3.SqrMagnitude(d1.transform.position - transform.position);
            float d2Dist = Vector3.SqrMagnitude(d2.transform.position - transform.position);
            return d1Dist.CompareTo(d2Dist);
        });
        if (proximalDinos.Count > 0) {
            nearestDino = proximalDinos[0];
        }
        if (!IsOnDino() && previousDino != nearestDino && nearestDino != null) {
            UIManager.Instance().SetDinoPrompt(nearestDino);
        }
    }

    public void DeregisterDinosaurForPrompt(WorldDinosaur dino) {
        if (!photonView.isMine || AiPhotonViewId() >= 0) {
            return;
        }
        if (dino == null || dino.dinoType == E_DINOTYPE.DILOPHOSAUR) {
            return;
        }
        WorldDinosaur previousDino = null, nearestDino = null;
        if (proximalDinos.Count > 0) {
            previousDino = proximalDinos[0];
        }
        if (proximalDinos.Contains(dino)) {
            proximalDinos.Remove(dino);
        }
        proximalDinos.Sort((d1, d2) => {
            float d1Dist = Vector3.SqrMagnitude(d1.transform.position - transform.position);
            float d2Dist = Vector3.SqrMagnitude(d2.transform.position - transform.position);
            return d1Dist.CompareTo(d2Dist);
        });
        if (proximalDinos.Count > 0) {
            nearestDino = proximalDinos[0];
        }
        if (!IsOnDino() && previousDino != nearestDino) {
            UIManager.Instance().SetDinoPrompt(nearestDino);
        }
    }

    /// <summary>
    /// Per clothing type, nearby pickups stay sorted by distance; the UI updates only when the
    /// nearest one changes, and shows nothing while riding.
    /// </summary>
    public void RegisterClothingForComparison(ClothingPickup clothingPickup) {
        if (!photonView.isMine || AiPhotonViewId() >= 0) {
            return;
        }
        if (clothingPickup == null || clothingPickup.descriptor == null) {
            return;
        }
        if (!proximalClothingPickups.ContainsKey(clothingPickup.descriptor.type)) {
            proximalClothingPickups.Add(clothingPickup.descriptor.type, new List<ClothingPickup>());
        }
        var pickupList = proximalClothingPickups[clothingPickup.descriptor.type];
        ClothingPickup previousPickup = null, nearestPickup = null;
        if (pickupList.Count > 0) {
            previousPickup = pickupList[0];
        }
        if (!pickupList.Contains(clothingPickup)) {
            pickupList.Add(clothingPickup);
        }
        pickupList.Sort((p1, p2) => {
            float p1Dist = Vector3.SqrMagnitude(p1.transform.position - transform.position);
            float p2Dist = Vector3.SqrMagnitude(p2.transform.position - transform.position);
            return p1Dist.CompareTo(p2Dist);
        });
        if (pickupList.Count > 0) {
            nearestPickup = pickupList[0];
        }
        if (previousPickup != nearestPickup && nearestPickup != null) {
            UIManager.Instance().SetClothingComparison(clothingPickup.descriptor.type, IsOnDino() ? null : nearestPickup);
        }
    }

    /// <summary>
    /// When the last pickup of a type leaves, the nearest becomes null and the comparison is
    /// cleared.
    /// </summary>
    public void DeregisterClothingForComparison(ClothingPickup clothingPickup) {
        if (!photonView.isMine || AiPhotonViewId() >= 0) {
            return;
        }
        if (clothingPickup == null || clothingPickup.descriptor == null) {
            return;
        }
        if (!proximalClothingPickups.ContainsKey(clothingPickup.descriptor.type)) {
            proximalClothingPickups.Add(clothingPickup.descriptor.type, new List<ClothingPickup>());
        }
        var pickupList = proximalClothingPickups[clothingPickup.descriptor.type];
        ClothingPickup previousPickup = null, nearestPickup = null;
        if (pickupList.Count > 0) {
            previousPickup = pickupList[0];
        }
        if (pickupList.Contains(clothingPickup)) {
            pickupList.Remove(clothingPickup);
        }
        pickupList.Sort((p1, p2) => {
            float p1Dist = Vector3.SqrMagnitude(p1.transform.position - transform.position);
            float p2Dist = Vector3.SqrMagnitude(p2.transform.position - transform.position);
            return p1Dist.CompareTo(p2Dist); 
        });
        if (pickupList.Count > 0) {
            nearestPickup = pickupList[0];
        }
        if (previousPickup != nearestPickup) {
            UIManager.Instance().SetClothingComparison(clothingPickup.descriptor.type, IsOnDino() ? null : nearestPickup);
        }
    }

    /// <summary>
    /// Works like the clothing comparison, and also refreshes the ammo display for that weapon type
    /// when the nearest pickup changes.
    /// </summary>
    public void RegisterWeaponForComparison(WeaponPickup weaponPickup) {
        if (!photonView.isMine || AiPhotonViewId() >= 0) {
            return;
        }
        if (weaponPickup == null || weaponPickup.gunDescriptor == null) {
            return;
        }
        if (!proximalWeaponPickups.ContainsKey(weaponPickup.gunDescriptor.type)) {
            proximalWeaponPickups.Add(weaponPickup.gunDescriptor.type, new List<WeaponPickup>());
        }
        var pickupList = proximalWeaponPickups[weaponPickup.gunDescriptor.type];
        WeaponPickup previousPickup = null, nearestPickup = null;
        if (pickupList.Count > 0) {
            previousPickup = pickupList[0];
        }
        if (!pickupList.Contains(weaponPickup)) {
            pickupList.Add(weaponPickup);
        }
        pickupList.Sort((p1, p2) => {
            float p1Dist = Vector3.SqrMagnitude(p1.transform.position - transform.position);
            float p2Dist = Vector3.SqrMagnitude(p2.transform.position - transform.position);
            return p1Dist.CompareTo(p2Dist);
        });
        if (pickupList.Count > 0) {
            nearestPickup = pickupList[0];
        }
        if (previousPickup != nearestPickup && nearestPickup != null) {
            UIManager.Instance().SetWeaponComparison(weaponPickup.gunDescriptor.type, IsOnDino() ? null : nearestPickup);
            switch (weaponPickup.gunDescriptor.type) {
                case Weapon.Type.LIGHT:
                    UIManager.Instance().UpdateAmmo(Weapon.Type.LIGHT, lightAmmo, smgCapacity, smgBonusCapacity);
                    break;
                case Weapon.Type.MEDIUM:
                    UIManager.Instance().UpdateAmmo(Weapon.Type.MEDIUM, mediumAmmo, shotgunCapacity, shotgunBonusCapacity);
                    break;
                case Weapon.Type.HEAVY:
                    UIManager.Instance().UpdateAmmo(Weapon.Type.HEAVY, heavyAmmo, rifleCapacity, rifleBonusCapacity);
                    break;
            }
        }
    }

    public void DeregisterWeaponForComparison(WeaponPickup weaponPickup) {
        if (!photonView.isMine || AiPhotonViewId() >= 0) {
            return;
        }
        if (weaponPickup == null || weaponPickup.gunDescriptor == null) {
            return;
        }
        if (!proximalWeaponPickups.ContainsKey(weaponPickup.gunDescriptor.type)) {
            proximalWeaponPickups.Add(weaponPickup.gunDescriptor.type, new List<WeaponPickup>());
        }
        var pickupList = proximalWeaponPickups[weaponPickup.gunDescriptor.type];
        WeaponPickup previousPickup = null, nearestPickup = null;
        if (pickupList.Count > 0) {
            previousPickup = pickupList[0];
        }
        if (pickupList.Contains(weaponPickup)) {
            pickupList.Remove(weaponPickup);
        }
        pickupList.Sort((p1, p2) => {
            float p1Dist = Vector3.SqrMagnitude(p1.transform.position - transform.position);
            float p2Dist = Vector3.SqrMagnitude(p2.transform.position - transform.position);
            return p1Dist.CompareTo(p2Dist);
        });
        if (pickupList.Count > 0) {
            nearestPickup = pickupList[0];
        }
        if (previousPickup != nearestPickup) {
            UIManager.Instance().SetWeaponComparison(weaponPickup.gunDescriptor.type, IsOnDino() ? null : nearestPickup);
            switch (weaponPickup.gunDescriptor.type) {
                case Weapon.Type.LIGHT:
                    UIManager.Instance().UpdateAmmo(Weapon.Type.LIGHT, lightAmmo, smgCapacity, smgBonusCapacity);
                    break;
                case Weapon.Type.MEDIUM:
                    UIManager.Instance().UpdateAmmo(Weapon.Type.MEDIUM, mediumAmmo, shotgunCapacity, shotgunBonusCapacity);
                    break;
                case Weapon.Type.HEAVY:
                    UIManager.Instance().UpdateAmmo(Weapon.Type.HEAVY, heavyAmmo, rifleCapacity, rifleBonusCapacity);
                    break;
            }
        }
    }

    /// <summary>
    /// Same distance-sorted tracking for health pickups, in one list for all of them.
    /// </summary>
    public void RegisterHealthPickupForComparison(HealthPickup healthPickup) {
        if (!photonView.isMine || AiPhotonViewId() >= 0) {
            return;
        }
        if (healthPickup == null) {
            return;
        }
        HealthPickup previousPickup = null, nearestPickup = null;
        if (proximalHealthPickups.Count > 0) {
            previousPickup = proximalHealthPickups[0];
        }
        if (!proximalHealthPickups.Contains(healthPickup)) {
            proximalHealthPickups.Add(healthPickup);
        }
        proximalHealthPickups.Sort((p1, p2) => {
            float p1Dist = Vector3.SqrMagnitude(p1.transform.position - transform.position);
            float p2Dist = Vector3.SqrMagnitude(p2.transform.position - transform.position);
            return p1Dist.CompareTo(p2Dist);
        });
        if (proximalHealthPickups.Count > 0) {
            nearestPickup = proximalHealthPickups[0];
        }
        if (previousPickup != nearestPickup && nearestPickup != null) {
            UIManager.Instance().SetHealthPickupComparison(IsOnDino() ? null : nearestPickup);
        }
    }

    public void DeregisterHealthPickupForComparison(HealthPickup healthPickup) {
        if (!photonView.isMine || AiPhotonViewId() >= 0) {
            return;
        }
        if (healthPickup == null) {
            return;
        }
        HealthPickup previousPickup = null, nearestPickup = null;
        if (proximalHealthPickups.Count > 0) {
            previousPickup = proximalHealthPickups[0];
        }
        if (proximalHealthPickups.Contains(healthPickup)) {
            proximalHealthPickups.Remove(healthPickup);
        }
        proximalHealthPickups.Sort((p1, p2) => {
            float p1Dist = Vector3.SqrMagnitude(p1.transform.position - transform.position);
            float p2Dist = Vector3.SqrMagnitude(p2.transform.position - transform.position);
            return p1Dist.CompareTo(p2Dist);
        });
        if (proximalHealthPickups.Count > 0) {
            nearestPickup = proximalHealthPickups[0];
        }
        if (previousPickup != nearestPickup) {
            UIManager.Instance().SetHealthPickupComparison(IsOnDino() ? null : nearestPickup);
        }
    }

    /// <summary>
    /// Owner only. Drops health pickups above capacity, one saved id each, then clamps the count
    /// and updates the local human's UI.
    /// </summary>
    private void UpdateConsumableCapacities() {
        if (!photonView.isMine) {
            return;
        }
        int setCapacity = healthPackCapacity;
        // too many health pickups?
        if (healthPacks > setCapacity) {
            int dropCount = healthPacks - setCapacity;
            while (dropCount > 0 && healthPickupIds.Count > 0) {
                // drop a health pickup:
                var healthPickupId = healthPickupIds[0];
                Arena.Current().photonView.RPC("DropHealthPickup", PhotonTargets.MasterClient, this.transform.position + Vector3.up * 0.5f, this.transform.rotation, healthPickupId);
                dropCount--;
                healthPickupIds.Remove(healthPickupId);
            }
            healthPacks = setCapacity;
        }
        healthPackCapacity = setCapacity;
        if (AiPhotonViewId() < 0) {
            UIManager.Instance().UpdateHealthPacks(healthPacks, healthPackCapacity);
        }
    }

    /// <summary>
    /// Adds up the armor and speed of the five clothing slots, not the backpack, adds the local
    /// human's upgrade bonuses, and converts them through Clothing into resistance, speed and
    /// visibility. The animator speed then follows the movement multiplier and the field-of-view
    /// tween restarts.
    /// </summary>
    private void UpdateClothingStats() {
        float armorStatTotal = 0f, speedStatTotal = 0f, visibilityStatTotal = 0f;
        if (headDescriptor != null) {
            armorStatTotal += headDescriptor.armorStat;
            speedStatTotal += headDescriptor.speedStat;
        }
        if (faceDescriptor != null) {
            armorStatTotal += faceDescriptor.armorStat;
            speedStatTotal += faceDescriptor.speedStat;
        }
        if (bodyDescriptor != null) {
            armorStatTotal += bodyDescriptor.armorStat;
            speedStatTotal += bodyDescriptor.speedStat;
        }
        if (legsDescriptor != null) {
            armorStatTotal += legsDescriptor.armorStat;
            speedStatTotal += legsDescriptor.speedStat;
        }
        if (feetDescriptor != null) {
            armorStatTotal += feetDescriptor.armorStat;
            speedStatTotal += feetDescriptor.speedStat;
        }
        if (photonView.isMine && AiPhotonViewId() < 0) {
            armorStatTotal += Clothing.ArmorBonus(GameController.armorLevel);
            speedStatTotal += Clothing.SpeedBonus(GameController.speedLevel);
        }

        damageResistance = Clothing.ActualArmor(armorStatTotal);
        speedMultiplier = Clothing.ActualSpeed(speedStatTotal);
        visibilityMultiplier = Clothing.ActualVisibility(visibilityStatTotal);

        if (animator != null) {
            animator.speed = SpeedMultiplier();
        }

        if (photonView.isMine && AiPhotonViewId() < 0) {
            if (wideViewJob != null) {
                wideViewJob.Kill();
            }
            wideViewJob = new Job(ChangeCameraFov(visibilityMultiplier), true);
        }
    }

    /// <summary>
    /// Owner only. For each carried weapon whose capacity changed, the descriptor's capacity is
    /// adopted, surplus ammo is dropped as pickups and the count is clamped. 90 light rounds with a
    /// new capacity of 60 drop pickups for the extra 30, leaving 60. Nearby ammo is then grabbed in
    /// case capacity went up.
    /// </summary>
    private void UpdateAmmoCapacities() {
        if (!photonView.isMine) {
            return;
        }
        int setSmgCapacity = smgCapacity;
        int setShotgunCapacity = shotgunCapacity;
        int setRifleCapacity = rifleCapacity;
        int newSmgCapacity = 0;
        int newShotgunCapacity = 0;
        int newRifleCapacity = 0;
        int setSmgBonus = smgBonusCapacity;
        int setShotgunBonus = shotgunBonusCapacity;
        int setRifleBonus = rifleBonusCapacity;
        int newSmgBonus = 0;
        int newShotgunBonus = 0;
        int newRifleBonus = 0;
        if (lightDescriptor != null) {
            newSmgCapacity = lightDescriptor.capacity;
        }
        if (mediumDescriptor != null) {
            newShotgunCapacity = mediumDescriptor.capacity;
        }
        if (heavyDescriptor != null) {
            newRifleCapacity = heavyDescriptor.capacity;
        }
        if (lightDescriptor == null) {
            newSmgBonus = 0;
        }
        if (mediumDescriptor == null) {
            newShotgunBonus = 0;
        }
        if (heavyDescriptor == null) {
            newRifleBonus = 0;
        }

        if (lightDescriptor != null) {
            if (newSmgCapacity != setSmgCapacity || newSmgBonus != setSmgBonus) {
                smgCapacity = newSmgCapacity;
                smgBonusCapacity = newSmgBonus;
                if (lightAmmo > smgCapacity + smgBonusCapacity) {
                    DropExtraAmmo(lightAmmo - (smgCapacity + smgBonusCapacity), Weapon.Type.LIGHT);
                    lightAmmo = smgCapacity + smgBonusCapacity;
                }
                if (AiPhotonViewId() < 0) {
                    UIManager.Instance().UpdateAmmo(Weapon.Type.LIGHT, lightAmmo, smgCapacity, smgBonusCapacity);
                }
            }
        }
        if (mediumDescriptor != null) {
            if (newShotgunCapacity != setShotgunCapacity || newShotgunBonus != setShotgunBonus) {
                shotgunCapacity = newShotgunCapacity;
                shotgunBonusCapacity = newShotgunBonus;
                if (mediumAmmo > shotgunCapacity + shotgunBonusCapacity) {
                    DropExtraAmmo(mediumAmmo - (shotgunCapacity + shotgunBonusCapacity), Weapon.Type.MEDIUM);
                    mediumAmmo = shotgunCapacity + shotgunBonusCapacity;
                }
                if (AiPhotonViewId() < 0) {
                    UIManager.Instance().UpdateAmmo(Weapon.Type.MEDIUM, mediumAmmo, shotgunCapacity, shotgunBonusCapacity);
                }
            }
        }
        if (heavyDescriptor != null) {
            if (newRifleCapacity != setRifleCapacity || newRifleBonus != setRifleBonus) {
                rifleCapacity = newRifleCapacity;
                rifleBonusCapacity = newRifleBonus;
                if (heavyAmmo > rifleCapacity + rifleBonusCapacity) {
                    DropExtraAmmo(heavyAmmo - (rifleCapacity + rifleBonusCapacity), Weapon.Type.HEAVY);
                    heavyAmmo = rifleCapacity + rifleBonusCapacity;
                }
                if (AiPhotonViewId() < 0) {
                    UIManager.Instance().UpdateAmmo(Weapon.Type.HEAVY, heavyAmmo, rifleCapacity, rifleBonusCapacity);
                }
            }
        }

        TryGrabAmmo();
    }

    /// <summary>
    /// Drops one saved pickup per whole pickup's worth of the amount; a remainder smaller than one
    /// pickup is not dropped.
    /// </summary>
    private void DropExtraAmmo(int amount, Weapon.Type ofType) {
        List<int> ammoDropList = null;
        switch (ofType) {
            case Weapon.Type.LIGHT:
                ammoDropList = smgAmmoPickupIds;
                break;
            case Weapon.Type.MEDIUM:
                ammoDropList = shotgunAmmoPickupIds;
                break;
            case Weapon.Type.HEAVY:
                ammoDropList = rifleAmmoPickupIds;
                break;
            default:
                return;
        }
        while (amount >= AmmoPickup.AmmoAmount(ofType) && ammoDropList.Count > 0) {
            // drop ammo:
            var ammoPickupId = ammoDropList[0];
            Arena.Current().photonView.RPC("DropAmmoPickup", PhotonTargets.MasterClient, this.transform.position + Vector3.up * 0.5f, Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0), ammoPickupId);
            ammoDropList.Remove(ammoPickupId);
            amount -= AmmoPickup.AmmoAmount(ofType);
        }
    }

    /// <summary>
    /// Melee and any other type always report ammo.
    /// </summary>
    public bool CheckAmmo(Weapon.Type forWeaponType) {
        switch (forWeaponType) {
            case Weapon.Type.LIGHT:
                return lightAmmo > 0;
            case Weapon.Type.MEDIUM:
                return mediumAmmo > 0;
            case Weapon.Type.HEAVY:
                return heavyAmmo > 0;
        }
        return true;
    }
    
    /// <summary>
    /// Negative counts are first raised to 0. On copies that are not the owner, a non-empty slot
    /// returns true without spending, since the owner's count arrives by streaming. An empty slot
    /// hides the weapon's consumable part and returns false.
    /// </summary>
    public bool SpendAmmo(Weapon.Type forGunType) {
        if (forGunType == Weapon.Type.MELEE) {
            return true;
        }
        if (lightAmmo < 0) {
            lightAmmo = 0;
        }
        if (mediumAmmo < 0) {
            mediumAmmo = 0;
        }
        if (heavyAmmo < 0) {
            heavyAmmo = 0;
        }
        switch (forGunType) {
            case Weapon.Type.LIGHT:
                if (lightAmmo <= 0) {
                    HideConsumableWeapon();
                    return false;
                }
                if (photonView.isMine) {
                    lightAmmo--;
                    if (lightAmmo <= 0) {
                        HideConsumableWeapon();
                    }
                    if (this == myPlayer) {
                        UIManager.Instance().UpdateAmmo(Weapon.Type.LIGHT, lightAmmo, smgCapacity, smgBonusCapacity);
                    }
                }
                return true;
            case Weapon.Type.MEDIUM:
                if (mediumAmmo <= 0) {
                    HideConsumableWeapon();
                    return false;
                }
                if (photonView.isMine) {
                    mediumAmmo--;
                    if (mediumAmmo <= 0) {
                        HideConsumableWeapon();
                    }
                    if (this == myPlayer) {
                        UIManager.Instance().UpdateAmmo(Weapon.Type.MEDIUM, mediumAmmo, shotgunCapacity, shotgunBonusCapacity);
                    }
                }
                return true;
            case Weapon.Type.HEAVY:
                if (heavyAmmo <= 0) {
                    HideConsumableWeapon();
                    return false;
                }
                if (photonView.isMine) {
                    heavyAmmo--;
                    if (heavyAmmo <= 0) {
                        HideConsumableWeapon();
                    }
                    if (this == myPlayer) {
                        UIManager.Instance().UpdateAmmo(Weapon.Type.HEAVY, heavyAmmo, rifleCapacity, rifleBonusCapacity);
                    }
                }
                return true;
        }
        return true;
    }

    /// <summary>
    /// Owner only. Asks the master client for the pickup when a weapon of that type is carried and
    /// below capacity; otherwise the local human's UI is told why it was refused.
    /// </summary>
    public void TryGetAmmo(AmmoPickup ammoPickup)
    {
        if (!photonView.isMine || ammoPickup == null || ammoPickup.IsHidden()) {
            return;
        }
        if (IsOnDino()) {
            return;
        }
        switch (ammoPickup.ammoType)
        {
            case Weapon.Type.LIGHT:
                if (lightDescriptor != null) {
                    if (lightAmmo < smgCapacity + smgBonusCapacity) {
                        ammoPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, this.photonView.viewID);
                    } else if (AiPhotonViewId() < 0) {
                        UIManager.Instance().DidDenyAmmo(Weapon.Type.LIGHT);
                    }
                } else if (AiPhotonViewId() < 0) {
                    UIManager.Instance().DidDenyAmmoNoWeapon(Weapon.Type.LIGHT);
                }
                break;
            case Weapon.Type.MEDIUM:
                if (mediumDescriptor != null) {
                    if (mediumAmmo < shotgunCapacity + shotgunBonusCapacity) {
                        ammoPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, this.photonView.viewID);
                    } else if (AiPhotonViewId() < 0) {
                        UIManager.Instance().DidDenyAmmo(Weapon.Type.MEDIUM);
                    }
                } else if (AiPhotonViewId() < 0) {
                    UIManager.Instance().DidDenyAmmoNoWeapon(Weapon.Type.MEDIUM);
                }
                break;
            case Weapon.Type.HEAVY:
                if (heavyDescriptor != null) {
                    if (heavyAmmo < rifleCapacity + rifleBonusCapacity) {
                        ammoPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, this.photonView.viewID);
                    } else if (AiPhotonViewId() < 0) {
                        UIManager.Instance().DidDenyAmmo(Weapon.Type.HEAVY);
                    }
                } else if (AiPhotonViewId() < 0) {
                    UIManager.Instance().DidDenyAmmoNoWeapon(Weapon.Type.HEAVY);
                }
                break;
        }
    }

    /// <summary>
    /// Grant from the master client: adds the ammo, clamps to capacity, shows only the amount
    /// actually gained, reveals the consumable part if that weapon is in hand, and records the
    /// pickup id for later drops even when nothing was gained.
    /// </summary>
    [PunRPC]
    protected void GiveAmmo(int ammoType, int ammoAmount, Vector3 position, int pickupViewId) {
        if (!photonView.isMine) {
            return;
        }
        Weapon.Type type = (Weapon.Type)ammoType;
        int prevAmmo;
        int showAmmo = ammoAmount;
        switch (type) {
            case Weapon.Type.LIGHT:
                prevAmmo = lightAmmo;
                lightAmmo += ammoAmount;
                if (lightAmmo > smgCapacity + smgBonusCapacity) {
                    lightAmmo = smgCapacity + smgBonusCapacity;
                }
                // Worked case: 80 of 90 plus 30 clamps to 90, so 10 is shown.
                showAmmo = lightAmmo - prevAmmo;
                if (lightAmmo > 0 && weapon != null && weapon.type == Weapon.Type.LIGHT) {
                    ShowConsumableWeapon();
                }
                if (AiPhotonViewId() < 0) {
                    UIManager.Instance().UpdateAmmo(Weapon.Type.LIGHT, lightAmmo, smgCapacity, smgBonusCapacity);
                    if (showAmmo > 0) {
                        PrefabFactory.Instance.CreatePickupUI(AmmoPickupUI.IndicatorType.SMG, showAmmo, position);
                        UIManager.Instance().DidGetAmmo(Weapon.Type.LIGHT);
                    }
                }
                if (!smgAmmoPickupIds.Contains(pickupViewId)) {
                    smgAmmoPickupIds.Add(pickupViewId);
                }
                break;
            case Weapon.Type.MEDIUM:
                prevAmmo = mediumAmmo;
                mediumAmmo += ammoAmount;
                if (mediumAmmo > shotgunCapacity + shotgunBonusCapacity) {
                    mediumAmmo = shotgunCapacity + shotgunBonusCapacity;
                }
                showAmmo = mediumAmmo - prevAmmo;
                if (mediumAmmo > 0 && weapon != null && weapon.type == Weapon.Type.MEDIUM) {
                    ShowConsumableWeapon();
                }
                if (AiPhotonViewId() < 0) {
                    UIManager.Instance().UpdateAmmo(Weapon.Type.MEDIUM, mediumAmmo, shotgunCapacity, shotgunBonusCapacity);
                    if (showAmmo > 0) {
                        PrefabFactory.Instance.CreatePickupUI(AmmoPickupUI.IndicatorType.SHOTGUN, showAmmo, position);
                        UIManager.Instance().DidGetAmmo(Weapon.Type.MEDIUM);
                    }
                }
                if (!shotgunAmmoPickupIds.Contains(pickupViewId)) {
                    shotgunAmmoPickupIds.Add(pickupViewId);
                }
                break;
            case Weapon.Type.HEAVY:
                prevAmmo = heavyAmmo;
                heavyAmmo += ammoAmount;
                if (heavyAmmo > rifleCapacity + rifleBonusCapacity) {
                    heavyAmmo = rifleCapacity + rifleBonusCapacity;
                }
                showAmmo = heavyAmmo - prevAmmo;
                if (heavyAmmo > 0 && weapon != null && weapon.type == Weapon.Type.HEAVY) {
                    ShowConsumableWeapon();
                }
                if (AiPhotonViewId() < 0) {
                    UIManager.Instance().UpdateAmmo(Weapon.Type.HEAVY, heavyAmmo, rifleCapacity, rifleBonusCapacity);
                    if (showAmmo > 0) {
                        PrefabFactory.Instance.CreatePickupUI(AmmoPickupUI.IndicatorType.RIFLE, showAmmo, position);
                        UIManager.Instance().DidGetAmmo(Weapon.Type.HEAVY);
                    }
                }
                if (!rifleAmmoPickupIds.Contains(pickupViewId)) {
                    rifleAmmoPickupIds.Add(pickupViewId);
                }
                break;
        }
    }

    /// <summary>
    /// Accepted only below capacity; a full player gets nothing and the id is not recorded.
    /// </summary>
    [PunRPC]
    protected void GiveHealthPickup(int pickupViewId) {
        if (photonView.isMine && healthPacks < healthPackCapacity) {
            healthPacks++;
            if (AiPhotonViewId() < 0) {
                UIManager.Instance().UpdateHealthPacks(healthPacks, healthPackCapacity);
                UIManager.Instance().DidChangeHealthPickups(healthPacks);
                MissionsManager.Instance().EquippedItem(MissionGoal.EQUIP_HEALTH, Rarity.COMMON, pickupViewId);
            }
            if (!healthPickupIds.Contains(pickupViewId)) {
                healthPickupIds.Add(pickupViewId);
            }
        }
    }

    [PunRPC]
    protected void GiveGrenadePickup(int pickupViewId) {
    }

    /// <summary>
    /// Five slots in head, face, body, legs, feet order; the backpack is left out.
    /// </summary>
    public Clothing.ClothingComboDescriptor[] ClothingDescriptors() {
        return new Clothing.ClothingComboDescriptor[] { headDescriptor, faceDescriptor, bodyDescriptor, legsDescriptor, feetDescriptor };
    }

    public Weapon.WeaponDescriptor[] GunDescriptors() {
        return new Weapon.WeaponDescriptor[] { meleeDescriptor, lightDescriptor, mediumDescriptor, heavyDescriptor };
    }

    public bool HasHealthPackSpace() {
        return healthPacks < healthPackCapacity;
    }

    /// <summary>
    /// Decides whether an AI should go for a pickup. Weapons and clothing are worth it when the
    /// slot is empty (Rarity.COUNT marks empty); otherwise desperation above 0.7 takes any higher
    /// rarity, above 0.3 needs at least two levels higher, and lower desperation declines. Ammo
    /// counts below capacity, and a crate counts if any item inside does.
    /// </summary>
    public bool IsPickupWorthwhile(IWorldPickup iPickup, float desperation) {
        if (iPickup == null) {
            return false;
        }
        if (iPickup.GetWorldDinosaur() != null) {
            return true;
        }
        WorldPickup wPickup = iPickup.GetWorldPickup();
        if (wPickup == null) {
            return false;
        }

        Rarity compareRarity;
        WeaponPickup weaponPickup;
        ClothingPickup clothingPickup;
        AmmoPickup ammoPickup;
        CratePickup cratePickup;
        if (wPickup is WeaponPickup) {
            weaponPickup = (WeaponPickup)wPickup;
            compareRarity = Rarity.COUNT;
            if (weaponPickup.gunDescriptor == null) {
                return false;
            }
            switch (weaponPickup.gunDescriptor.type) {
                case Weapon.Type.MELEE:
                    if (meleeDescriptor != null) {
                        compareRarity = meleeDescriptor.rarity;
                    }
                    break;
                case Weapon.Type.LIGHT:
                    if (lightDescriptor != null) {
                        compareRarity = lightDescriptor.rarity;
                    }
                    break;
                case Weapon.Type.MEDIUM:
                    if (mediumDescriptor != null) {
                        compareRarity = mediumDescriptor.rarity;
                    }
                    break;
                case Weapon.Type.HEAVY:
                    if (heavyDescriptor != null) {
                        compareRarity = heavyDescriptor.rarity;
                    }
                    break;
            }
            if (compareRarity == Rarity.COUNT) {
                return true;
            }
            if (desperation > 0.7f) {
                return (int)weaponPickup.gunDescriptor.rarity > (int)compareRarity;
            } else if (desperation > 0.3f) {
                return (int)weaponPickup.gunDescriptor.rarity > (int)compareRarity + 1;
            } else {
                return false;
            }
        } else if (wPickup is ClothingPickup) {
            clothingPickup = (ClothingPickup)wPickup;
            compareRarity = Rarity.COUNT;
            if (clothingPickup.descriptor == null) {
                return false;
            }
            switch (clothingPickup.descriptor.type) {
                case Clothing.Type.HEAD_ARMOR:
                    if (headDescriptor != null) {
                        compareRarity = headDescriptor.rarity;
                    }
                    break;
                case Clothing.Type.MASK:
                    if (faceDescriptor != null) {
                        compareRarity = faceDescriptor.rarity;
                    }
                    break;
                case Clothing.Type.BODY_ARMOR:
                    if (bodyDescriptor != null) {
                        compareRarity = bodyDescriptor.rarity;
                    }
                    break;
                case Clothing.Type.LEG_ARMOR:
                    if (legsDescriptor != null) {
                        compareRarity = legsDescriptor.rarity;
                    }
                    break;
                case Clothing.Type.SHOES:
                    if (feetDescriptor != null) {
                        compareRarity = feetDescriptor.rarity;
                    }
                    break;
                case Clothing.Type.BACKPACK:
                    if (backpackDescriptor != null) {
                        compareRarity = backpackDescriptor.rarity;
                    }
                    break;
            }
            if (compareRarity == Rarity.COUNT) {
                return true;
            }
            if (desperation > 0.7f) {
                return (int)clothingPickup.descriptor.rarity > (int)compareRarity;
            } else if (desperation > 0.3f) {
                return (int)clothingPickup.descriptor.rarity > (int)compareRarity + 1;
            } else {
                return false;
            }
        } else if (wPickup is AmmoPickup) {
            ammoPickup = (AmmoPickup)wPickup;
            switch (ammoPickup.ammoType) {
                case Weapon.Type.LIGHT:
                    return lightAmmo < smgCapacity + smgBonusCapacity;
                case Weapon.Type.MEDIUM:
                    return mediumAmmo < shotgunCapacity + shotgunBonusCapacity;
                case Weapon.Type.HEAVY:
                    return heavyAmmo < rifleCapacity + rifleBonusCapacity;
            }
        } else if (wPickup is HealthPickup) {
            // Desperation 0.5 with capacity 2 rounds to 1, so only an empty bag counts; 0.25 gives
            // 0.5, which rounds to 0, so never.
            return healthPacks < Mathf.RoundToInt(desperation * healthPackCapacity);
        } else if (wPickup is GrenadePickup) {
            return grenades < Mathf.RoundToInt(desperation * grenadeCapacity);
        } else if (wPickup is CratePickup) {
            cratePickup = (CratePickup)wPickup;
            foreach (var pItem in cratePickup.contents) {
                if (IsPickupWorthwhile(pItem, desperation)) {
                    return true;
                }
            }
        }
        return false;
    }

    public void HideConsumableWeapon()
    {
        if (weapon != null)
        {
            weapon.ShowConsumableObject(false);
        }
    }

    public void ShowConsumableWeapon()
    {
        if (weapon != null)
        {
            weapon.ShowConsumableObject(true);
        }
    }

    /// <summary>
    /// Also true while the AR freeze is on.
    /// </summary>
    public bool MovementLocked() {
        if (ArMatchManager.freeze) {
            return true;
        }
        if (_mounting || _lunging || _emoting) {
            return true;
        }
        return false;
    }

    public class LastingEffect {
        public FireEffect.LastingEffectType effectType;
        public int shooterId;
        public int shooterAiPhotonViewId;
        public float timeRemaining;
    }

    public enum VisualEffectType {
        COIN_PICKUP,
        HEALTH_PICKUP,
        XP_PICKUP,
        LEVEL_UP,
        PERK_SELECT,
        CROWN_SHOW,
        CROWN_HIDE
    };

    /// <summary>
    /// NONE is set after emotes so that any next state counts as a change.
    /// </summary>
    public enum AnimationState
    {
        IDLE,
        IDLE_SHOOT,
        WALK_LEFT,
        WALK_RIGHT,
        WALK_FORWARD,
        WALK_BACKWARD,
        RUN,
        THROW,
        PICKUPGUN,
        PICKUPOTHER,
        LANDING,
        HEALING,

        RIDE_DINO,
        MOUNT_DINO,
        DISMOUNT_DINO,
        HEAL_DINO,

        NONE
    }

}

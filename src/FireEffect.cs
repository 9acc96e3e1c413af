/*
 * Runs one player's attacks, either as continuous fire polled in Update while the effect is
 * playing, or as one-off attacks that first check cooldown and spend ammo in
 * GetOneOffAttackParameters and then run in DoOneOffAttack. Each shot goes through one of two
 * coroutines. DoMelee sweeps a fan of raycasts and reports player hits over RPC; CastProjectiles
 * spawns pooled bullet tracers or effect projectiles, either in a fixed fan or in a random cone. A
 * dinosaur set through SetDino turns every attack into melee using the dinosaur's reach, damage
 * and period. The nextAttack timer and the doingAttack flag are shared by Update, the one-off path
 * and both coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FireEffect : MonoBehaviour
{
    public enum LastingEffectType
    {
        NONE = 0,
        FIRE = 1,
        TAR = 2,
        HEALTH_DRAIN_GIVE = 3,
        HEALTH_DRAIN_TAKE = 4,
        LASER = 5,
        /// <summary>
        /// COUNT equals the number of entries above it.
        /// </summary>
        COUNT = 6,
    }

    /// <summary>
    /// Tracer prefabs, picked in CastProjectiles by the descriptor's projectileType: BULLET_LONG,
    /// BULLET_SHORT, or the standard one for anything else that reaches the tracer branch.
    /// </summary>
    [SerializeField]
	private BulletTracer tracer_standard;
    [SerializeField]
	private BulletTracer tracer_short;
    [SerializeField]
	private BulletTracer tracer_long;

    [SerializeField]
    private NetworkedPlayer shooter;
    /// <summary>
    /// Layers hit by the melee sweep rays; any hit collider that is not a registered player stops
    /// that ray as an obstacle.
    /// </summary>
    [SerializeField]
    private LayerMask meleeMask;

    // Disable warning on variables that are exposed to the editor.
    #pragma warning disable 0649

    [HideInInspector]
	public Transform attackOrigin;
    [HideInInspector]
    public ParticleSystem muzzleFlash;

    #pragma warning restore 0649

    [SerializeField]
    private Material meleeDebugMat;

    public enum SpecialType
    {
        STANDARD,
        AREA_PROJECTILES,
        AREA_WAVE,
        SHIELD_CAPTAIN,
        SHIELD_LIMELIGHT,
        DRAIN_FABFEM,
    }

    /// <summary>
    /// A dinosaur always uses the melee animation. A gun with no animation trigger, or no gun at
    /// all, shoots. Any gun with a trigger also gets the melee animation, and CastProjectiles uses
    /// this to choose between DoMeleeAnimation and DoWeaponAnimation.
    /// </summary>
    public E_ATTACK_ANIMATION_TYPE AttackAnimationType()
    {
        if (dino != null)
        {
            return E_ATTACK_ANIMATION_TYPE.MELEE;
        }
        else if (gunDescriptor == null || string.IsNullOrEmpty(gunDescriptor.animationTrigger))
        {
            return E_ATTACK_ANIMATION_TYPE.SHOOT;
        }
        return E_ATTACK_ANIMATION_TYPE.MELEE;
    }

    /// <summary>
    /// Built in Start from the "Obstacles" layer and used only for the melee line-of-sight check.
    /// </summary>
    private LayerMask obstacleMask;
    /// <summary>
    /// When true, melee hits on non-teammates send the MeleeHitCheck RPC, and tracers and
    /// projectiles are created with this flag set.
    /// </summary>
    public bool isAuthority;
    private bool isPlaying;
    private Weapon.WeaponDescriptor gunDescriptor;
    private BaseDinosaur dino;
    private bool isSilenced;

    /// <summary>
    /// Scratch buffers handed to every BulletTracer.Cast call, so all tracers from this component
    /// share the same ten-slot array and list.
    /// </summary>
    RaycastHit[] raycastHitsArray = new RaycastHit[10];
    List<RaycastHit> raycastHitsSorted = new List<RaycastHit>();

    /// <summary>
    /// RaycastNonAlloc writes at most ten hits per melee ray into this array. meleeHits collects
    /// the players already struck in the current swing, so a player is counted once even if several
    /// rays cross them.
    /// </summary>
    RaycastHit[] meleeResults = new RaycastHit[10];
    List<NetworkedPlayer> meleeHits = new List<NetworkedPlayer>();
    List<RaycastHit> sortedMeleeHits = new List<RaycastHit>();
    /// <summary>
    /// Hit points of non-player colliders that stopped a melee ray; only the one nearest the attack
    /// origin gets an impact effect.
    /// </summary>
    List<Vector3> obstacleTerminationPts = new List<Vector3>();

    // Cached player colliders so we can pass them when spawning
    // local projectiles. Those should ignore the collider of the
    // player shooting them.
    Collider[] _playerColliders;
    /// <summary>
    /// Filled lazily on the first read. While shooter is null it stays null and the lookup is tried
    /// again on the next read.
    /// </summary>
    Collider[] playerColliders
    {
        get
        {
            if (_playerColliders == null)
            {
                if (shooter != null)
                {
                    _playerColliders = shooter.GetComponents<Collider>();
                }
            }
            return _playerColliders;
        }
    }
    /// <summary>
    /// Set by StartEffect and read by the single-shot spread: the random cone grows from zero to
    /// its full angle over the first two seconds after this time.
    /// </summary>
    private float shootStartTime;

    private void Start()
    {
        obstacleMask = 1 << LayerMask.NameToLayer("Obstacles");

        // Make sure at least some are created initially
        Vector3 initPos = Vector3.zero + Vector3.down * 100.0f;
        for (int i = 0; i < 10; ++i)
		{
            var instance = ObjectPoolManager.CreatePooled(tracer_standard.gameObject, initPos, Quaternion.identity);
            BulletTracer tracer = instance.GetComponent<BulletTracer>();
            tracer.shooter = shooter;
            tracer.damage = 0.0f;
            tracer.silenced = false;

            tracer.gunDescriptor = gunDescriptor;
            tracer.Init();
            tracer.Cast(isAuthority, raycastHitsArray, raycastHitsSorted);
        }
    }

    public void SetAttackOrigin(Transform origin)
    {
        attackOrigin = origin;
    }

    public bool IsPlaying()
    {
        // Despite the name, this is more like a check to see if we're in
        // continuous fire mode for weapons that aren't single-fire.
        return isPlaying;
    }

    public bool DoingAttack()
    {
        return doingAttack;
    }

    /// <summary>
    /// The first automatic shot waits 0.25 s after fire starts, and spread ramp-up is measured from
    /// this call.
    /// </summary>
    public void StartEffect()
    {
        isPlaying = true;
        nextAttack = Time.time + 0.25f;
        shootStartTime = Time.time;
        shotNum = 1;
    }

    /// <summary>
    /// Clears the cooldown at once, so a one-off attack or a new StartEffect is not blocked by the
    /// remaining automatic-fire period.
    /// </summary>
    public void StopEffect()
    {
        isPlaying = false;
        nextAttack = Time.time;
    }

    /// <summary>
    /// Flash throttle shared with Update and DoOneOffAttackBursts: LimitFlash pushes the next
    /// allowed visibility flash 0.5 s out.
    /// </summary>
    public bool CanShowFlash()
    {
        return Time.time >= nextVisFlash;
    }
    public void LimitFlash()
    {
        nextVisFlash = Time.time + 0.5f;
    }

    private float nextAttack;

    private float lastAimUpTime;

    int shotNum;
    float lastShootTime;

    /// <summary>
    /// Earliest time another visibility flash may be added.
    /// </summary>
    private float nextVisFlash;

    /// <summary>
    /// Aiming up blocks fire every frame and refreshes lastAimUpTime, so after release the shooter
    /// must wait 0.25 s. For example, releasing at t=5.00 allows the next shot only after t=5.25,
    /// and only if nextAttack has also passed.
    /// </summary>
    private void Update()
    {
        if (isPlaying)
        {
            if (shooter.aimingUp)
            {
                lastAimUpTime = Time.time;
                return;
            }

            if (Time.time > nextAttack)
            {
                if (Time.time > lastAimUpTime + 0.25f)
                {
                    if (dino != null)
                    {
                        StartCoroutine(DoMelee(null));
                    }
                    else
                    {
                        if (gunDescriptor == null)
                        {
                            return;
                        }
                        // SpendAmmo returning false sends control to the dry-fire branch.
                        if (shooter.SpendAmmo(gunDescriptor.type))
                        {
                            if (Time.time >= nextVisFlash)
                            {
                                // The visibility flash is added only for other players, but the
                                // 0.5 s throttle advances either way.
                                if ((shooter != null) && (shooter != NetworkedPlayer.myPlayer))
                                {
                                    VisibilityController.AddFlash(shooter, shooter.transform.position, 0.1f, 0.03f);
                                }
                                nextVisFlash = Time.time + 0.5f;
                            }
                            switch (gunDescriptor.type)
                            {
                                case Weapon.Type.MELEE:
                                    StartCoroutine(DoMelee(gunDescriptor));
                                    SoundManager.PlaySoundAt(gunDescriptor.shotSound, transform.position, gunDescriptor.shotVolume);
                                    break;
                                default:
                                    StartCoroutine(CastProjectiles(gunDescriptor));
                                    SoundManager.PlaySoundAt(gunDescriptor.shotSound, transform.position, gunDescriptor.shotVolume);
                                    // The muzzle flash plays only for hitscan weapons
                                    // (projectileType NONE) that are not silenced, have a flash
                                    // assigned, and pass the ArCullTest at the attack origin.
                                    if ((gunDescriptor.projectileType == E_EFFECTTYPE.NONE) && (!isSilenced) && (muzzleFlash != null) && PlayAreaWall.ArCullTest(attackOrigin.position))
                                    {
                                        muzzleFlash.Play();
                                    }
                                    break;
                            }
                            shotNum++;
                            lastShootTime = Time.time;
                        }
                        else
                        {
                            // Dry fire resets the burst counter. For the local player the UI is
                            // told, and a gun switch is tried at most once every 2 s counted from
                            // the last shot or switch attempt.
                            shotNum = 0;
                            SoundManager.PlaySoundAt(GameSound.Gameplay_DryFire, transform.position, gunDescriptor.shotVolume);

                            if (shooter == NetworkedPlayer.myPlayer)
                            {
                                UIManager.Instance().DidDryFire(gunDescriptor.type);
                                if (Time.time > lastShootTime + 2f)
                                {
                                    lastShootTime = Time.time;
                                    shooter.TrySwitchGun();
                                }
                            }
                        }
                    }
                    if (dino == null)
                    {
                        // Wraps the shot counter at the burst size; with 3 bursts it runs 1, 2, 0,
                        // 1 and so on.
                        shotNum = shotNum % gunDescriptor.bursts;
                    }
                    // Set after every attempt, including dry fire, so an empty gun clicks once per
                    // period.
                    nextAttack = Time.time + AttackPeriod();
                }
            }
        }
        else
        {
            shotNum = 0;
        }
    }

    /// <summary>
    /// Cache key for BurstOnOneOffAttack, compared by reference, so the base-id test runs again
    /// only when a different descriptor object is assigned.
    /// </summary>
    private Weapon.WeaponDescriptor burstDescriptor;
    private bool _burstOnOneOffAttack;
    /// <summary>
    /// Only the three listed base ids get extra rounds on a one-off attack. This needs a non-null
    /// gunDescriptor, which GetOneOffAttackParameters checks before calling it.
    /// </summary>
    private bool BurstOnOneOffAttack()
    {
        if (gunDescriptor != burstDescriptor)
        {
            _burstOnOneOffAttack = (string.Equals(gunDescriptor.baseId, "ak74") || string.Equals(gunDescriptor.baseId, "uzi") || string.Equals(gunDescriptor.baseId, "laserCannon"));
            burstDescriptor = gunDescriptor;
        }
        return _burstOnOneOffAttack;
    }

    public bool GetOneOffAttackParameters(out Vector3 origin, out Vector3 direction, out int numBursts)
    {
        // The out values are assigned before any early return, so callers always get defined
        // values. The direction is flattened to the horizontal plane but not renormalised.
        origin = attackOrigin.position;
        direction = attackOrigin.forward;
        direction.y = 0.0f;
        numBursts = 1;

        // Don't attack if the player's dead, etc
        if ((shooter == null) || (Time.time <= nextAttack) || (Time.time <= lastAimUpTime + 0.25f))
        {
            return false;
        }

        // Check for melee
        if (shooter.IsOnDino())
        {
            return true;
        }

        // Check for projectiles (gun, melee)
        if (gunDescriptor == null)
        {
            return false;
        }
        if (!shooter.SpendAmmo(gunDescriptor.type))
        {
            return false;
        }

        // Burst shtuff, have to spend the ammo here...
        if (BurstOnOneOffAttack())
        {
            if (shooter.SpendAmmo(gunDescriptor.type))
            {
                ++numBursts;
            }
            if (shooter.SpendAmmo(gunDescriptor.type))
            {
                ++numBursts;
            }
        }

        return true;
    }

    /// <summary>
    /// Blocks further attacks for the whole sequence, for example 3 bursts × 0.2 s = 0.6 s. Each
    /// burst's coroutine also writes nextAttack when it starts, so the value that holds is the one
    /// from the most recent burst.
    /// </summary>
    public void DoOneOffAttack(int numBursts)
    {
        nextAttack = Time.time + AttackPeriod() * numBursts;
        StartCoroutine(DoOneOffAttackBursts(numBursts));
    }

    /// <summary>
    /// Wind-up delay before each one-off shot's melee or projectile coroutine acts.
    /// </summary>
    const float oneOffDelay = 0.12f;
    private NetworkedPlayer meleeHit;

    private float meleeReach;
    private float meleeCloseBreadth;
    private float meleeFarBreadth;
    private Vector3 meleeCloseLeft;
    private Vector3 meleeCloseRight;
    private Vector3 meleeFarLeft;
    private Vector3 meleeFarRight;
    private Vector3 meleeBasePt;
    private float meleeRayParamStep;
    private Vector3 meleeClose;
    private Vector3 meleeFar;

    /// <summary>
    /// Added only to gun melee reach, not to dinosaur reach.
    /// </summary>
    const float meleeBackStep = 0.5f;

    /// <summary>
    /// Starts one melee or projectile coroutine per burst and waits one attack period between
    /// starts, applying the same sound, muzzle-flash and visibility-flash rules as Update on each
    /// burst.
    /// </summary>
    private System.Collections.IEnumerator DoOneOffAttackBursts(int numBursts)
    {
        for (int i = 0; i < numBursts; ++i)
        {
            if ((gunDescriptor != null && gunDescriptor.type == Weapon.Type.MELEE) || dino != null)
            {
                // Melee.
                if ((dino == null) && (gunDescriptor != null))
                {
                    SoundManager.PlaySoundAt(gunDescriptor.shotSound, transform.position, gunDescriptor.shotVolume);
                }
                StartCoroutine(DoMelee(gunDescriptor, oneOffDelay));
            }
            else if (gunDescriptor != null)
            {
                // projectiles, light/beam or special effect objects.
                if ((gunDescriptor.projectileType == E_EFFECTTYPE.NONE) && (!isSilenced) && (muzzleFlash != null) && PlayAreaWall.ArCullTest(attackOrigin.position))
                {
                    muzzleFlash.Play();
                }
                SoundManager.PlaySoundAt(gunDescriptor.shotSound, transform.position, gunDescriptor.shotVolume);
                StartCoroutine(CastProjectiles(gunDescriptor, oneOffDelay));
            }

            if (Time.time >= nextVisFlash)
            {
                if ((shooter != null) && (shooter != NetworkedPlayer.myPlayer))
                {
                    VisibilityController.AddFlash(shooter, shooter.transform.position, 0.1f, 0.03f);
                }
                nextVisFlash = Time.time + 0.5f;
            }

            yield return new WaitForSeconds(AttackPeriod());
        }
    }

    /// <summary>
    /// Set true when either coroutine starts and cleared on each of its exit paths. Overlapping
    /// coroutines share it, so the first one to finish clears it.
    /// </summary>
    bool doingAttack = false;
    /// <summary>
    /// Runs in phases: mark the attack and push the cooldown, wait the start delay, play the
    /// wind-up (dinosaur lunge or gun animation), give up if the shooter died, build the sweep
    /// trapezoid, cast the rays, show an obstacle impact, then flush the network queue.
    /// </summary>
    private System.Collections.IEnumerator DoMelee(Weapon.WeaponDescriptor descriptor, float startDelay = 0.0f)
    {
        doingAttack = true;
        nextAttack = Time.time + AttackPeriod() + startDelay;
        yield return new WaitForSeconds(startDelay);
        if (dino != null)
        {
            if (!dino.CanAttack())
            {
                doingAttack = false;
                yield break;
            }
            if (shooter != null)
            {
                shooter.DoLunge(dino.lungeDistance, dino.lungeSpeed);
                shooter.DoMeleeAnimation(string.Empty);
            }
            yield return new WaitForSeconds(dino.attackAnimationDelay);
        }
        else if (descriptor != null)
        {
            // Light, medium and heavy guns are handled by CastProjectiles, so they end melee at
            // once; CastProjectiles rejects every other type in the same way.
            switch (descriptor.type)
            {
                case Weapon.Type.LIGHT:
                case Weapon.Type.HEAVY:
                case Weapon.Type.MEDIUM:
                    doingAttack = false;
                    yield break;
                default:
                    if (shooter != null)
                    {
                        shooter.DoMeleeAnimation(descriptor.animationTrigger);
                    }
                    yield return new WaitForSeconds(descriptor.animationDelay);
                    break;
            }
        }
        else
        {
            doingAttack = false;
            yield break;
        }

        // The shooter can die or be removed during the wind-up wait.
        if ((shooter == null) || shooter.isDead)
        {
            doingAttack = false;
            yield break;
        }

        if (dino != null)
        {
            meleeReach = dino.attackReach * GameController.GlobalWeaponRangeMultiplier;
            meleeCloseBreadth = dino.attackCloseBreadth;
            meleeFarBreadth = dino.attackFarBreadth;
        }
        else if (descriptor != null)
        {
            meleeReach = descriptor._actualMeleeReach * GameController.GlobalWeaponRangeMultiplier + meleeBackStep; // add a constant meleeBackStep to give us some visual buffer zone for shooting the targets in case they teleport in.
            meleeCloseBreadth = descriptor._actualMeleeCloseBreadth;
            meleeFarBreadth = descriptor._actualMeleeFarBreadth;
        }
        else
        {
            doingAttack = false;
            yield break;
        }

        // The sweep runs at a fixed world height of 0.75, whatever the shooter's height.
        meleeBasePt = transform.position;
        meleeBasePt.y = 0.75f;
        // The near edge is closeBreadth wide and centred on the shooter. The far edge is
        // meleeReach ahead and farBreadth wide, which together form a trapezoid.
        meleeCloseLeft = meleeBasePt - transform.right.normalized * (meleeCloseBreadth / 2.0f);
        meleeCloseRight = meleeBasePt + transform.right.normalized * (meleeCloseBreadth / 2.0f);

        meleeFarLeft = meleeBasePt + transform.forward.normalized * meleeReach - transform.right.normalized * (meleeFarBreadth / 2.0f);
        meleeFarRight = meleeBasePt + transform.forward.normalized * meleeReach + transform.right.normalized * (meleeFarBreadth / 2.0f);

        // Roughly one ray per 0.4 units of far width, with a minimum of three steps. A farBreadth
        // of 2.0 gives 5 steps of 0.2, so t = 0, 0.2, … up to about 1.
        meleeRayParamStep = 1.0f / Mathf.Max(3.0f, Mathf.Round(meleeFarBreadth / 0.4f));
        obstacleTerminationPts.Clear();
        meleeHits.Clear();

        // Each ray goes from a point on the near edge toward the matching point on the far edge,
        // limited to meleeReach.
        for (float t = 0.0f; t <= 1.0f; t += meleeRayParamStep)
        {
            bool terminate = false;
            meleeClose = Vector3.Lerp(meleeCloseLeft, meleeCloseRight, t);
            meleeFar = Vector3.Lerp(meleeFarLeft, meleeFarRight, t);

            sortedMeleeHits.Clear();
            int numResults = Physics.RaycastNonAlloc(new Ray(meleeClose, meleeFar - meleeClose), meleeResults, meleeReach, meleeMask);
            if (numResults > 0)
            {
                if (numResults > meleeResults.Length)
                {
                    numResults = meleeResults.Length;
                }
                for (int i = 0; i < numResults; ++i)
                {
                    sortedMeleeHits.Add(meleeResults[i]);
                }
                // RaycastNonAlloc does not order its results, so they are sorted nearest first.
                sortedMeleeHits.Sort((x, y)=>
                {
                    return x.distance.CompareTo(y.distance);
                });
                // Walks hits from nearest to farthest. A collider with no registered player ends
                // the ray as an obstacle. The first new player, other than the shooter, with a
                // clear obstacle-free line from the base point ends the ray as a hit. Players
                // already hit, the shooter, and players behind obstacles are passed over.
                for (int i = 0; i < sortedMeleeHits.Count; ++i)
                {
                    if (ColliderDictionaryManager.Instance.TryGet(sortedMeleeHits[i].collider, out meleeHit))
                    {
                        if (!meleeHits.Contains(meleeHit))
                        {
                            if (meleeHit != shooter)
                            {
                                // Check LOS to meleehit
                                if (!Physics.Linecast(meleeBasePt, new Vector3(meleeHit.transform.position.x, meleeBasePt.y, meleeHit.transform.position.z), obstacleMask))
                                {
                                    meleeHits.Add(meleeHit);
                                    terminate = true;
                                    // Teammates still stop the ray, but only a non-teammate hit on
                                    // the authority sends the RPC. The hit point is sent in the
                                    // target's local space, and the damage is the raw descriptor
                                    // or dinosaur value, not the multiplied damage field.
                                    if ((isAuthority) && (!shooter.IsTeammate(meleeHit)))
                                    {
                                        meleeHit.photonView.RPC("MeleeHitCheck", PhotonTargets.All, ((dino != null) ? dino.attackDamage : descriptor._actualDamage), meleeHit.transform.InverseTransformPoint(sortedMeleeHits[i].point), transform.forward, shooter.photonView.viewID, (shooter.AiPhotonViewId()), (int)((dino != null) ? dino.attackImpactEffect : descriptor.meleeImpactEffect),
                                            ((dino != null) ? Weapon.Effect.NORMAL : descriptor.effect));
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        obstacleTerminationPts.Add(sortedMeleeHits[i].point);
                        terminate = true;
                        break;
                    }
                }
            }
        }

        // Only one impact effect is spawned, at the obstacle point closest to the attack origin.
        // When no dinosaur is set, descriptor is non-null here because the earlier checks exit
        // otherwise.
        if (obstacleTerminationPts.Count > 0)
        {
            // find closest
            Vector3 closestPt = obstacleTerminationPts[0];
            float closestDistSqr = Vector3.SqrMagnitude(obstacleTerminationPts[0] - attackOrigin.position);
            float d;
            for (int i = 1; i < obstacleTerminationPts.Count; ++i)
            {
                d = Vector3.SqrMagnitude(obstacleTerminationPts[i] - attackOrigin.position);
                if (d < closestDistSqr)
                {
                    closestPt = obstacleTerminationPts[i];
                    closestDistSqr = d;
                }
            }
            // Always show melee obstacle, regardless of AR culling, since there is no way to tell how far away the initial fire is from the impact
            EffectsManager.Instance.CreateEffect((dino != null) ? dino.attackImpactEffect : descriptor.meleeImpactEffect, closestPt, Quaternion.identity);
        }
        // Flushes the queued melee RPCs now instead of waiting for Photon's next send.
        if (isAuthority && (meleeHits.Count > 0))
        {
            PhotonNetwork.SendOutgoingCommands();
        }

        doingAttack = false;
    }
    private float damage;

    private float castStartTime;
    private float totalCastTime;

    /// <summary>
    /// Only light, medium and heavy guns get past the type switch. The coroutine plays the
    /// animation, waits its delay, hides the consumable, fires, waits out the rest of the period,
    /// then shows the consumable again if ammo remains.
    /// </summary>
    private System.Collections.IEnumerator CastProjectiles(Weapon.WeaponDescriptor descriptor, float startDelay = 0.0f)
    {
        doingAttack = true;
        nextAttack = Time.time + AttackPeriod() + startDelay;
        yield return new WaitForSeconds(startDelay);
        switch (descriptor.type)
        {
            case Weapon.Type.LIGHT:
            case Weapon.Type.HEAVY:
            case Weapon.Type.MEDIUM:
                break;
            default:
                doingAttack = false;
                yield break;
        }

        castStartTime = Time.time;
        if (shooter != null)
        {
            if (AttackAnimationType() != E_ATTACK_ANIMATION_TYPE.SHOOT)
            {
                shooter.DoMeleeAnimation(descriptor.animationTrigger);
            }
            else
            {
                shooter.DoWeaponAnimation();
            }
        }
        yield return new WaitForSeconds(descriptor.animationDelay);

        if ((shooter == null) || shooter.isDead)
        {
            doingAttack = false;
            yield break;
        }

        shooter.HideConsumableWeapon();

        // Position and rotation are captured once, so every burst leaves from the same pose even
        // if the shooter moves during the 0.1 s gaps.
        Vector3 startPosition = attackOrigin.position;
        Quaternion startRotation = transform.rotation;

        // With one or fewer spread shots, projectiles are fired one after another as bursts;
        // otherwise every spread shot is fired in the same frame as a fan.
        if (descriptor.spreadShots <= 1)
        {
            for (int i = 0; i < descriptor.bursts; ++i)
            {
                switch (descriptor.projectileType)
                {
                    case E_EFFECTTYPE.NONE:
                    case E_EFFECTTYPE.BULLET_LONG:
                    case E_EFFECTTYPE.BULLET_SHORT:
                        var tracer = (descriptor.projectileType == E_EFFECTTYPE.BULLET_LONG) ? tracer_long : (descriptor.projectileType == E_EFFECTTYPE.BULLET_SHORT) ? tracer_short : tracer_standard;
                        // Multi-burst guns use a fixed fan from -angle to +angle: 3 bursts at
                        // angle 10 give -10, 0 and +10 degrees. A single burst gets a random yaw
                        // within ±angle scaled by time since StartEffect over 2 s, so at 0.5 s the
                        // cone is ±25% of the angle.
                        var instance = ObjectPoolManager.CreatePooled(tracer.gameObject, startPosition,
                                                                    (descriptor.bursts > 1) ?
                                                                    startRotation * Quaternion.Euler(0.0f, ((i / (float)(descriptor.bursts - 1)) - 0.5f) * descriptor._actualAngle * 2.0f, 0.0f)
                                                                    :
                                                                    startRotation * Quaternion.Euler(0.0f, UnityEngine.Random.Range(-1.0f, 1.0f) * (descriptor._actualAngle * Mathf.Clamp01(Mathf.InverseLerp(0.0f, 2.0f, Time.time - shootStartTime))), 0.0f)
                                                                    );

                        BulletTracer pooledTracer = instance.GetComponent<BulletTracer>();
                        if (pooledTracer != null)
                        {
                            pooledTracer.shooter = shooter;
                            // Tracers take the multiplied damage computed in SetGunDescriptor,
                            // while effect projectiles below take the descriptor's raw
                            // _actualDamage.
                            pooledTracer.damage = damage;
                            pooledTracer.silenced = descriptor.silenced;
                            pooledTracer.gunDescriptor = descriptor;
                            pooledTracer.Init();
                            pooledTracer.Cast(isAuthority, raycastHitsArray, raycastHitsSorted);
                        }
                        break;

                    // Short laser bursts all fly straight ahead; only the single-burst case gets
                    // the random cone.
                    case E_EFFECTTYPE.PROJECTILE_LASERSHORT:
                        EffectsManager.Instance.CreateProjectile(descriptor.projectileType, startPosition,
                                                                    (descriptor.bursts > 1) ?
                                                                    startRotation * Quaternion.Euler(0.0f, 0.0f, 0.0f)
                                                                    :
                                                                    startRotation * Quaternion.Euler(0.0f, UnityEngine.Random.Range(-1.0f, 1.0f) * (descriptor._actualAngle * Mathf.Clamp01(Mathf.InverseLerp(0.0f, 2.0f, Time.time - shootStartTime))), 0.0f)
                                                                    , isAuthority, shooter, descriptor._actualDamage, playerColliders);
                        break;

                    default:
                        EffectsManager.Instance.CreateProjectile(descriptor.projectileType, startPosition,
                                                                    (descriptor.bursts > 1) ?
                                                                    startRotation * Quaternion.Euler(0.0f, ((i / (float)(descriptor.bursts - 1)) - 0.5f) * descriptor._actualAngle * 2.0f, 0.0f)
                                                                    :
                                                                    startRotation * Quaternion.Euler(0.0f, UnityEngine.Random.Range(-1.0f, 1.0f) * (descriptor._actualAngle * Mathf.Clamp01(Mathf.InverseLerp(0.0f, 2.0f, Time.time - shootStartTime))), 0.0f)
                                                                    , isAuthority, shooter, descriptor._actualDamage, playerColliders);
                        break;
                }
                // The 0.1 s gap applies only between multiple bursts, and it counts toward
                // totalCastTime.
                if (descriptor.bursts > 1)
                {
                    yield return new WaitForSeconds(0.1f);
                }
            }
        }
        else
        {
            // Spread shots use the same evenly spaced fan as bursts: 5 shots at angle 15 give -15,
            // -7.5, 0, 7.5 and 15 degrees.
            for (int i = 0; i < descriptor.spreadShots; ++i)
            {
                switch (descriptor.projectileType)
                {
                    case E_EFFECTTYPE.NONE:
                    case E_EFFECTTYPE.BULLET_LONG:
                    case E_EFFECTTYPE.BULLET_SHORT:
                        var tracer = (descriptor.projectileType == E_EFFECTTYPE.BULLET_LONG) ? tracer_long : (descriptor.projectileType == E_EFFECTTYPE.BULLET_SHORT) ? tracer_short : tracer_standard;
                        var instance = ObjectPoolManager.CreatePooled(tracer.gameObject, startPosition, startRotation * Quaternion.Euler(0.0f, ((i / (float)(descriptor.spreadShots - 1)) - 0.5f) * descriptor._actualAngle * 2.0f, 0.0f));

                        BulletTracer pooledTracer = instance.GetComponent<BulletTracer>();
                        if (pooledTracer != null)
                        {
                            pooledTracer.shooter = shooter;
                            pooledTracer.damage = damage;
                            pooledTracer.silenced = descriptor.silenced;
                            pooledTracer.gunDescriptor = descriptor;
                            pooledTracer.Init();
                            pooledTracer.Cast(isAuthority, raycastHitsArray, raycastHitsSorted);
                        }
                        break;

                    default:
                        Debug.LogFormat("Projectile {0}", i);
                        EffectsManager.Instance.CreateProjectile(descriptor.projectileType, startPosition, startRotation * Quaternion.Euler(0.0f, ((i / (float)(descriptor.spreadShots - 1)) - 0.5f) * descriptor._actualAngle * 2.0f, 0.0f), isAuthority, shooter, descriptor._actualDamage, playerColliders);
                        break;
                }
            }
        }

        // Covers the animation delay and any burst gaps since castStartTime.
        totalCastTime = Time.time - castStartTime;

        // Waits for whatever is left of the gun's period after the animation and bursts before
        // showing the consumable again; this is never negative. It reads the descriptor the shot
        // was cast with, even if the gun was switched mid-cast.
        yield return new WaitForSeconds(Mathf.Max(0.0f, descriptor._actualPeriod - totalCastTime));
        // The consumable reappears only if the shooter is still alive and has ammo for this weapon
        // type.
        if ((shooter != null) && shooter.IsAlive() && shooter.CheckAmmo(descriptor.type))
        {
            shooter.ShowConsumableWeapon();
        }

        doingAttack = false;
    }

    /// <summary>
    /// Caches the silenced flag and the per-type damage used by tracers. Types other than the four
    /// listed keep a multiplier of 1; for example, _actualDamage 20 with a 1.5 multiplier gives 30.
    /// A null descriptor leaves the previous damage value in place.
    /// </summary>
    public void SetGunDescriptor(Weapon.WeaponDescriptor descriptor)
    {
        gunDescriptor = descriptor;
        isSilenced = false;
        if ((gunDescriptor != null) && (gunDescriptor.silenced))
        {
            isSilenced = true;
        }

        if (gunDescriptor != null)
        {
            float dmgMult = 1.0f;
            switch (gunDescriptor.type)
            {
                case Weapon.Type.MELEE:
                    dmgMult = ServerSideSettings.CurrentSettings().pistolDamageMultiplier;
                    break;
                case Weapon.Type.LIGHT:
                    dmgMult = ServerSideSettings.CurrentSettings().smgDamageMultiplier;
                    break;
                case Weapon.Type.MEDIUM:
                    dmgMult = ServerSideSettings.CurrentSettings().shotgunDamageMultiplier;
                    break;
                case Weapon.Type.HEAVY:
                    dmgMult = ServerSideSettings.CurrentSettings().rifleDamageMultiplier;
                    break;
            }
            damage = gunDescriptor._actualDamage * dmgMult;
        }

        // Resetting this holds off the automatic gun switch on dry fire for 2 s after equipping.
        lastShootTime = Time.time;
    }

    /// <summary>
    /// Passing null returns attacks to the gun descriptor.
    /// </summary>
    public void SetDino(BaseDinosaur dino)
    {
        this.dino = dino;
    }

    /// <summary>
    /// Dinosaur damage takes priority, then the gun's raw damage without the server multiplier, and
    /// 0 when neither is set.
    /// </summary>
    private float AttackDamage()
    {
        if (dino != null)
        {
            return dino.attackDamage;
        }
        return gunDescriptor != null ? gunDescriptor._actualDamage : 0.0f;
    }

    /// <summary>
    /// The period comes from the dinosaur, then the gun, with a 0.1 s fallback when neither is set.
    /// </summary>
    private float AttackPeriod()
    {
        if (dino != null)
        {
            return dino.attackPeriod;
        }
        return gunDescriptor != null ? gunDescriptor._actualPeriod : 0.1f;
    }
}

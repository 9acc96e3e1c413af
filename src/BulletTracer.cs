/*
 * Drives one pooled bullet tracer from firing to release. Init resets state and starts a
 * three-second fallback release. Cast must follow Init, because Init zeroes the speed that Cast
 * sets. Cast does the whole hit test at once: it raycasts along forward, sorts the hits nearest
 * first, and lets the first hit that is neither ignored nor the shooter decide damage, mission
 * credit and where the tracer stops. Update then only animates, moving the tracer until it either
 * passes the scaled range and fizzles or crosses the plane through the impact point. Timers
 * running WaitThenDestroy, kept in destroyJobs, clear the effects and return the object to the
 * pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BulletTracer : MonoBehaviour {
    public enum BulletType {
        BASIC,
        SEEKING,
        BASIC_EXPLOSIVE,
        SEEKING_EXPLOSIVE,
        BASIC_PIERCING,
        SEEKING_PIERCING,
        BASIC_EXPLOSIVE_PIERCING,
        SEEKING_EXPLOSIVE_PIERCING
    }

    [SerializeField]
    private LayerMask layerMask;
    [SerializeField]
    protected float speed = 1f;
    [SerializeField]
    protected float timeToLive = 3f;

    [SerializeField]
    protected GameObject destroyEffect;

    [HideInInspector]
    public NetworkedPlayer shooter;

    /// <summary>
    /// Base range; every use multiplies it by GameController.GlobalWeaponRangeMultiplier, so range
    /// 10 with a multiplier of 1.5 gives 15.
    /// </summary>
    public float range;

    /// <summary>
    /// Sent with each HitCheck RPC as is; this class does not scale it.
    /// </summary>
    [HideInInspector]
    public float damage;

    [SerializeField]
    private Animator animator;

    /// <summary>
    /// Current travel speed: zero after Init, speed once Cast runs, a fifth of that after fizzling,
    /// and zero again once the impact plane is crossed. Update's range and plane checks only run
    /// while it is non-zero.
    /// </summary>
    protected float adjustedSpeed;

    /// <summary>
    /// True from Init until the tracer goes back to the pool. WaitThenDestroy checks it after
    /// waiting, so only the first timer to finish releases the object.
    /// </summary>
    private bool inUse;
    /// <summary>
    /// Set when the tracer passes its range; after that, crossing the impact plane only stops it,
    /// with no snap, sound or impact effect.
    /// </summary>
    private bool rangedOut;

    /// <summary>
    /// Slot 0 holds Init's fallback timer and slot 1 the range or impact timer from Update; on
    /// release every slot is killed and cleared.
    /// </summary>
    protected Job[] destroyJobs = new Job[3];

    [SerializeField]
    private Vector3 defaultLocalScale;

    [SerializeField]
    private GameObject basicEffect;

    [SerializeField]
    private GameObject rangeEndEffect;

    [SerializeField]
    protected GameSound hitSound = GameSound.Gameplay_Player_Hurt;

    public float hitVolume = 0.5f;

    [SerializeField]
    private TrailRenderer trailRenderer;
    
    [SerializeField]
    private Gradient regularGradient;
    
    [SerializeField]
    private Gradient silencedGradient;
    
    [HideInInspector]
    public Weapon.WeaponDescriptor gunDescriptor;

    [HideInInspector]
    public bool silenced;

    /// <summary>
    /// Where the tracer snaps to and where the impact effect spawns: the first valid hit point, or
    /// 100 units ahead when nothing was hit.
    /// </summary>
    private Vector3 explosionPoint = Vector3.zero;

    /// <summary>
    /// False only when Cast hits nothing and ArCullTest fails for the bullet position; it then
    /// suppresses the range-end effect and is passed to ImpactEffect.Impact.
    /// </summary>
    private bool doesRender = true;

    private TrailRenderer[] _trailRenderers;
    /// <summary>
    /// Cached on first use, like the arrays below. GetComponentsInChildren without includeInactive
    /// leaves out children that are inactive at that moment, so children added or activated later
    /// are not picked up.
    /// </summary>
    private TrailRenderer[] trailRenderers {
        get {
            if (_trailRenderers == null) {
                _trailRenderers = GetComponentsInChildren<TrailRenderer>();
            }
            return _trailRenderers;
        }
    }

    private TrailRenderer[] _basicTrailRenderers;
    private TrailRenderer[] basicTrailRenderers {
        get {
            if (_basicTrailRenderers == null) {
                _basicTrailRenderers = basicEffect.GetComponentsInChildren<TrailRenderer>();
            }
            return _basicTrailRenderers;
        }
    }

    private TrailRenderer[] _rangeTrailRenderers;
    private TrailRenderer[] rangeTrailRenderers {
        get {
            if (_rangeTrailRenderers == null) {
                _rangeTrailRenderers = rangeEndEffect.GetComponentsInChildren<TrailRenderer>();
            }
            return _rangeTrailRenderers;
        }
    }

    private ParticleSystem[] _particleSystems;
    private ParticleSystem[] particleSystems {
        get {
            if (_particleSystems == null) {
                _particleSystems = GetComponentsInChildren<ParticleSystem>();
            }
            return _particleSystems;
        }
    }

    private ParticleSystem[] _basicParticleSystems;
    private ParticleSystem[] basicParticleSystems {
        get {
            if (_basicParticleSystems == null) {
                _basicParticleSystems = basicEffect.GetComponentsInChildren<ParticleSystem>();
            }
            return _basicParticleSystems;
        }
    }

    private ParticleSystem[] _rangeParticleSystems;
    private ParticleSystem[] rangeParticleSystems {
        get {
            if (_rangeParticleSystems == null) {
                _rangeParticleSystems = rangeEndEffect.GetComponentsInChildren<ParticleSystem>();
            }
            return _rangeParticleSystems;
        }
    }

    // Use this for initialization
    protected virtual void Start() {}

    public virtual void Init() {
        distanceTravelled = 0;
        adjustedSpeed = 0;
        hitPlayer = false;
        // Fallback release three seconds after Init that leaves particles running until then;
        // whichever destroyJobs timer finishes first returns the tracer to the pool.
        destroyJobs[0] = new Job(WaitThenDestroy(3, false));
        inUse = true;
        rangedOut = false;
        basicEffect.SetActive(true);
        foreach (var trail in basicTrailRenderers) {
            trail.enabled = true;
        }
        foreach (var part in basicParticleSystems) {
            part.Play();
        }
        rangeEndEffect.SetActive(false);

        if (silenced) {
            trailRenderer.colorGradient = silencedGradient;
        } else {
            trailRenderer.colorGradient = regularGradient;
        }
        trailRenderer.widthMultiplier = 0f;
        
        animator.SetTrigger("idle");
    }

    private bool hitPlayer;

    /// <summary>
    /// Plane whose normal is the shot direction, through the impact point; GetSide is true once a
    /// position lies past that point along the shot.
    /// </summary>
    private Plane endPlane;
    private Vector3 towardTarget;
    private Quaternion steerToward;

    protected float distanceTravelled;
    private int firstFrame;

    private NetworkedPlayer seekTarget;
    private float nextTargetAcquire;

    // Update is called once per frame
    protected virtual void Update() {
        // Distance moved this frame, e.g. speed 50 at 0.02 s per frame moves 1 unit; with a scaled
        // range of 15, the sixteenth such frame brings distanceTravelled to 16 and takes the
        // fizzle branch.
        float moveDist = Time.deltaTime * adjustedSpeed;
        var moveDelta = transform.forward * moveDist;
        distanceTravelled += moveDist;

        float range = this.range * GameController.GlobalWeaponRangeMultiplier;
        
        // Range is checked before the impact plane, so a shot whose hit lies beyond range fizzles
        // before reaching it.
        if (adjustedSpeed != 0 && distanceTravelled > range && !rangedOut) {
            destroyJobs[1] = new Job(WaitThenDestroy(0.2f, false));
            animator.SetTrigger("fizzle");
            rangedOut = true;
            // The tracer keeps drifting at 20% speed while the 0.2-second fizzle timer runs.
            adjustedSpeed *= 0.2f;
            if (doesRender) {
                rangeEndEffect.SetActive(true);
                foreach (var part in rangeParticleSystems) {
                    part.Play();
                }
            }
        } else if (adjustedSpeed != 0 && endPlane.GetSide(transform.position+moveDelta)) {
            adjustedSpeed = 0;
            if (rangeEndEffect.activeSelf) {
                foreach (var part in rangeParticleSystems) {
                    part.Stop();
                }
            }
            if (!rangedOut) {
                // The tracer halts short of the hit point on its last step, so it is placed
                // exactly on it.
                transform.position = explosionPoint;
                // Stops all particle systems at once, then releases after timeToLive seconds.
                destroyJobs[1] = new Job(WaitThenDestroy(timeToLive));
                // Cast sets hitPlayer for a player hit only when doesHit was true, so the hurt
                // sound plays only on those hits.
                if (hitPlayer) {
                    SoundManager.PlaySoundAt(hitSound, explosionPoint, hitVolume);
                }
                if (destroyEffect != null) {
                    GameObject destroyEffectInstance = ObjectPoolManager.CreatePooled(destroyEffect, explosionPoint, transform.rotation);
                    if (destroyEffectInstance != null) {
                        ImpactEffect impactEffect = destroyEffectInstance.GetComponent<ImpactEffect>();
                        if (impactEffect != null) {
                            impactEffect.Impact(doesRender);
                        }
                    }
                }
            }
        } else {
            transform.position += moveDelta;
        }
    }

    /// <summary>
    /// Picks the nearest other player within 30 degrees of the flight direction and closer than the
    /// range still left. For example, a scaled range of 15 after 5 units travelled allows targets
    /// under 10 units away. Leaves seekTarget null when no player qualifies.
    /// </summary>
    private void AcquireTarget() {
        NetworkedPlayer target = null;
        float smallestDist = Mathf.Infinity;
        Vector3 targetDir;
        
        float range = this.range * GameController.GlobalWeaponRangeMultiplier;

        foreach (var other in MatchManager.Instance().NetworkedPlayers()) {
            if (other == shooter || other == null) {
                continue;
            }
            targetDir = other.transform.position - transform.position;
            // Height is ignored, so a player above or below still counts as ahead.
            targetDir.y = 0;
            if (Vector3.Angle(transform.forward, targetDir) > 30) {
                continue;
            }
            if (targetDir.magnitude < range - distanceTravelled) {
                if (targetDir.magnitude < smallestDist) {
                    target = other;
                    smallestDist = targetDir.magnitude;
                }
            }
        }

        seekTarget = target;
    }

    bool doesHit = false;

    /// <summary>
    /// hitResultsList and hitResultsSortList are buffers owned by the caller and reused across
    /// shots; only the first hitCount entries of hitResultsList are read, and RaycastNonAlloc drops
    /// hits beyond its length.
    /// </summary>
    public virtual void Cast(bool doesHit, RaycastHit[] hitResultsList, List<RaycastHit> hitResultsSortList, Collider[] ignore = null) {
        this.doesHit = doesHit;
        doesRender = true;
        rangedOut = false;
        adjustedSpeed = speed;
        
        float range = this.range * GameController.GlobalWeaponRangeMultiplier;

        // Starts half a unit behind the tracer and reaches range plus 2; hit.distance is measured
        // from that shifted origin, and the range checks below use it.
        var hitCount = Physics.RaycastNonAlloc(transform.position-transform.forward*0.5f, transform.forward, hitResultsList, range+2, layerMask);
        
        hitResultsSortList.Clear();
        for (int i = 0; i < hitCount; i++) {
            hitResultsSortList.Add(hitResultsList[i]);
        }
        
        // RaycastNonAlloc returns hits in no set order, so they are sorted by distance for the
        // loop below to handle the nearest first.
        hitResultsSortList.Sort((RaycastHit h1, RaycastHit h2) => {
            if (h1.distance < h2.distance) {
                return -1;
            } else if (h1.distance > h2.distance) {
                return 1;
            } else {
                return 0;
            }
        });

        // The loop ends at the first hit that survives the ignore and shooter checks, whether or
        // not that hit deals damage, so a wall stops the shot.
        for (int i = 0; i < hitResultsSortList.Count; i++) {
            var hit = hitResultsSortList[i];
            bool skip = false;
            if (ignore != null && ignore.Length > 0) {
                for (int j = 0; j < ignore.Length; j++) {
                    if (ignore[j] == hit.collider) {
                        skip = true;
                        break;
                    }
                }
            }

            if (skip) {
                continue;
            }

            // Maps the collider to its player; any other collider gives null.
            if (!ColliderDictionaryManager.Instance.TryGet(hit.collider, out NetworkedPlayer hitPlayer)) {
                hitPlayer = null;
            }

            if (hitPlayer != null && hitPlayer == shooter) {
                continue;
            }

            if (doesHit) {
                if (hitPlayer != null && hitPlayer != shooter &&
                    hitPlayer.photonView != null &&
                    shooter != null && shooter.photonView != null) {
                    this.hitPlayer = true;
                    // A player hit beyond range still ends the loop below, but it credits and
                    // damages nothing.
                    if (hit.distance < range) {
                        // Defaults to PISTOL_KILLS when there is no descriptor or its type is not
                        // listed.
                        MissionGoal mGoal = MissionGoal.PISTOL_KILLS;

                        if (gunDescriptor != null) {
                            switch (gunDescriptor.type) {
                                case Weapon.Type.MELEE:
                                    mGoal = MissionGoal.PISTOL_KILLS;
                                    break;
                                case Weapon.Type.LIGHT:
                                    mGoal = MissionGoal.SMG_KILLS;
                                    break;
                                case Weapon.Type.MEDIUM:
                                    mGoal = MissionGoal.SHOTGUN_KILLS;
                                    break;
                                case Weapon.Type.HEAVY:
                                    mGoal = MissionGoal.RIFLE_KILLS;
                                    break;
                            }
                        }

                        // Only the local player's shots report mission progress; a victim whose
                        // view has no owner is reported against the master client.
                        if (shooter == NetworkedPlayer.myPlayer) {
                            MissionsManager.Instance().HitPlayer((hitPlayer.photonView.owner != null) ? hitPlayer.photonView.owner : PhotonNetwork.masterClient, hitPlayer.AiPhotonViewId(), mGoal);
                        }

                        // Teammates get no HitCheck, but SendOutgoingCommands still flushes queued
                        // Photon messages right away.
                        if (!shooter.IsTeammate(hitPlayer)) {
                            hitPlayer.photonView.RPC("HitCheck", PhotonTargets.All, damage, transform.position,
                                transform.forward, shooter.photonView.viewID, shooter.AiPhotonViewId(),
                                gunDescriptor != null ? gunDescriptor.effect : Weapon.Effect.NORMAL);
                        }
                        PhotonNetwork.SendOutgoingCommands();
                    }
                } else {
                    // A non-player collider may belong to a HologramEnemy on a parent object,
                    // which is hit only inside range.
                    HologramEnemy holo = hit.collider.gameObject.GetComponentInParent<HologramEnemy>();
                    if (holo != null && hit.distance < range) {
                        holo.Hit();
                    }
                }
            }

            explosionPoint = hit.point;
            endPlane = new Plane(transform.forward, hit.point);
            return;
        }

        // With no valid hit, the tracer heads for a point 100 units ahead, so with a scaled range
        // under 100 it fizzles before reaching it.
        explosionPoint = transform.position + transform.forward * 100;
        endPlane = new Plane(transform.forward, explosionPoint);

        if (PlayAreaWall.ArCullTest(transform.position)) {
            doesRender = true;
        } else {
            doesRender = false;
        }

        // Hidden shots turn off their trails and particles at once; Init turns them back on for
        // the next use.
        if (!doesRender) {
            foreach (var trail in basicTrailRenderers) {
                trail.enabled = false;
            }
            foreach (var part in basicParticleSystems) {
                part.Stop();
            }
        }
    }

    /// <summary>
    /// Shared release routine. inUse is checked only after the wait, so later timers find it false
    /// and do nothing. The timer that does release also kills every job in destroyJobs.
    /// </summary>
    protected IEnumerator WaitThenDestroy(float waitTime, bool stopParticles = true) {
        if (this == null) {
            yield break;
        }
        if (gameObject == null) {
            yield break;
        }
        if (stopParticles) {
            foreach (var part in particleSystems) {
                part.Stop();
            }
        }
        yield return new WaitForSeconds(waitTime);
        if (inUse) {
            foreach (var part in particleSystems) {
                if (part == null) {
                    continue;
                }
                part.Stop();
                part.Clear();
            }
            foreach (var trail in trailRenderers) {
                if (trail == null) {
                    continue;
                }
                trail.Clear();
                trail.enabled = false;
            }
            if (trailRenderer != null) {
                trailRenderer.widthMultiplier = 0f;
            }
            if (this == null) {
                yield break;
            }
            if (gameObject == null) {
                yield break;
            }
            ObjectPoolManager.DestroyPooled(gameObject);
            inUse = false;
            for (int i = 0; i < destroyJobs.Length; i++) {
                if (destroyJobs[i] != null) {
                    destroyJobs[i].Kill();
                }
                destroyJobs[i] = null;
            }
        }
    }

    void OnDestroy() {
        StopAllCoroutines();
    }
}

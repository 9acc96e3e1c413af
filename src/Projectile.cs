/*
 * This pooled projectile is reset by Init on each reuse. Init sets its lifetime from range and
 * speed, its launch velocity, its ignored colliders and its visuals. FixedUpdate keeps two physics
 * steps of motion history, spins and curves the flight, and ends the flight once recycleTime
 * passes. OnCollisionEnter handles contacts: damage RPCs for players are sent only from the
 * authority instance, and world hits either end the flight or bounce it. Cleanup always goes
 * through DelayThenDestroyPooled, which hides and freezes the object and waits for its particles.
 * DestroyPooled then returns it to the pool and restores the ignored collisions. hitPlayers makes
 * sure each player is damaged at most once per flight.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Projectile : MonoBehaviour
{
    [SerializeField]
    float speed = 1f;
    [SerializeField]
    float startCurveSpeed;
    [SerializeField]
    float curveSpeedRateOfChange;
    [SerializeField]
    Transform spinTransform;
    [SerializeField]
    Vector3 spinRate;
    [SerializeField]
    Vector3 startAngle = Vector3.zero;
    [SerializeField]
    float range = 8f;
    [SerializeField]
    Vector3 startAngularVelocity = Vector3.zero;
    [SerializeField]
    bool doesBounce;
    [SerializeField]
    bool doesPassThroughPlayers;
    [SerializeField]
    float areaOfEffectRadius;
    [SerializeField]
    E_EFFECTTYPE worldImpactEffect;
    [SerializeField]
    E_EFFECTTYPE playerImpactEffect;
    [SerializeField]
    E_EFFECTTYPE areaOfEffectWorldEffect;
    [SerializeField]
    E_EFFECTTYPE areaOfEffectPlayerEffect;
    [SerializeField]
    Weapon.Effect effect;
    [SerializeField]
    GameSound bounceSound;
    NetworkedPlayer shooter;
    /// <summary>
    /// Only when this is true does the instance send damage RPCs. Other instances only show
    /// effects.
    /// </summary>
    bool isAuthority;

    float damage;
    float curveSpeed;
    /// <summary>
    /// Time.time at which the flight ends. Init sets it from range and speed, bounces can bring it
    /// earlier, and DestroyPooled sets it to infinity.
    /// </summary>
    float recycleTime;
    LayerMask playerMask;
    LayerMask obstacleMask;
    /// <summary>
    /// Colliders whose collisions with this projectile are turned off. DestroyPooled turns them
    /// back on, and Init clears the list.
    /// </summary>
    readonly List<Collider> ignoreColliders = new List<Collider>();

    Rigidbody _rigidbody;
    /// <summary>
    /// Looked up on first use and cached. The child arrays below are gathered only once, so
    /// children added later are never included.
    /// </summary>
    Rigidbody rigidbody
    {
        get
        {
            if (_rigidbody == null)
            {
                _rigidbody = GetComponent<Rigidbody>();
            }
            return _rigidbody;
        }
    }
    Collider _collider;
    Collider collider
    {
        get
        {
            if (_collider == null)
            {
                _collider = GetComponent<Collider>();
            }
            return _collider;
        }
    }
    ParticleSystem[] _particleSystems;
    ParticleSystem[] particleSystems
    {
        get
        {
            if(_particleSystems == null)
            {
                _particleSystems = GetComponentsInChildren<ParticleSystem>();
            }
            return _particleSystems;
        }
    }
    TrailRenderer[] _trailRenderers;
    TrailRenderer[] trailRenderers
    {
        get
        {
            if(_trailRenderers == null)
            {
                _trailRenderers = GetComponentsInChildren<TrailRenderer>();
            }
            return _trailRenderers;
        }
    }
    MeshRenderer[] _meshRenderers;
    MeshRenderer[] meshRenderers
    {
        get
        {
            if(_meshRenderers == null)
            {
                _meshRenderers = GetComponentsInChildren<MeshRenderer>();
            }
            return _meshRenderers;
        }
    }
    bool active;
    /// <summary>
    /// Two steps of history. The "last" fields hold the state at the start of the current
    /// FixedUpdate, and the "lastLast" fields hold the state one step earlier. They are used to
    /// rewind after passing through a player.
    /// </summary>
    Quaternion curveStep;
    Vector3 lastPosition;
    Quaternion lastRotation;
    Vector3 lastVelocity;
    Vector3 lastAngularVelocity;
    Vector3 lastLastPosition;
    Quaternion lastLastRotation;
    Vector3 lastLastVelocity;
    Vector3 lastLastAngularVelocity;
    /// <summary>
    /// Players already damaged this flight, by direct hit or by area effect. The list is cleared in
    /// Init.
    /// </summary>
    readonly List<NetworkedPlayer> hitPlayers = new List<NetworkedPlayer>();
    /// <summary>
    /// Set by OnCollisionEnter for pass-through projectiles, so that the next FixedUpdate undoes
    /// the collision response.
    /// </summary>
    bool collidedWithPlayer;
    NetworkedPlayer hitPlayer;
    NetworkedPlayer hitPlayer_aoe;
    /// <summary>
    /// Buffer for the overlap query, so at most 10 colliders are examined per blast.
    /// </summary>
    readonly Collider[] areaOfEffectResults = new Collider[10];
    /// <summary>
    /// At least 1 second. Awake raises it to the longest particle duration so effects can finish
    /// before the object is pooled.
    /// </summary>
    float destroyDelay = 1f;
    float lastBounceSound;
    /// <summary>
    /// True from the start of DelayThenDestroyPooled until the end of DestroyPooled. While set, it
    /// stops spinning, curving and repeated cleanup.
    /// </summary>
    bool destroying;

    private void Awake()
    {
        // Single-layer bit masks. For example, layer 8 gives 256.
        playerMask = 1 << LayerMask.NameToLayer("Players");
        obstacleMask = 1 << LayerMask.NameToLayer("Obstacles");

        foreach (ParticleSystem ps in particleSystems)
        {
            destroyDelay = Mathf.Max(destroyDelay, ps.main.duration);
        }
    }

    public void Init(bool isAuthority, NetworkedPlayer shooter, float damage, Collider[] ignoreColliders)
    {
        this.isAuthority = isAuthority;
        this.shooter = shooter;
        this.damage = damage;

        // Lifetime equals distance divided by speed. For example, range 8 and speed 4 with both
        // multipliers at 1 gives 2 seconds of flight.
        float _range = range * GameController.GlobalWeaponRangeMultiplier;
        float _speed = speed * GameController.GlobalWeaponSpeedMultiplier;

        recycleTime = Time.time + _range / _speed;
        // Rotate works relative to the spawn orientation, so startAngle is added on top of it
        // before the forward velocity is taken.
        transform.Rotate(startAngle);
        if (spinTransform != null)
        {
            spinTransform.localRotation = Quaternion.identity;
        }
        rigidbody.velocity = transform.forward * _speed;
        // startAngularVelocity is authored in local space and converted to world space here.
        rigidbody.angularVelocity = transform.TransformDirection(startAngularVelocity);
        curveSpeed = startCurveSpeed;
        this.ignoreColliders.Clear();
        // Duplicates are skipped so that each collider is ignored only once and stored only once.
        for (int i = 0; i < ignoreColliders.Length; i++)
        {
            if (!this.ignoreColliders.Contains(ignoreColliders[i]))
            {
                Physics.IgnoreCollision(collider, ignoreColliders[i], true);
                this.ignoreColliders.Add(ignoreColliders[i]);
            }
        }
        foreach(MeshRenderer r in meshRenderers)
        {
            r.enabled = true;
        }
        foreach(ParticleSystem ps in particleSystems)
        {
            ps.Play();
        }
        foreach(TrailRenderer tr in trailRenderers)
        {
            tr.enabled = true;
        }
        active = true;
        hitPlayers.Clear();
    }

    private void FixedUpdate()
    {
        // The history shifts before anything changes the body in this step.
        lastLastPosition = lastPosition;
        lastPosition = transform.position;
        lastLastRotation = lastRotation;
        lastRotation = transform.rotation;
        lastLastVelocity = lastVelocity;
        lastVelocity = rigidbody.velocity;
        lastLastAngularVelocity = lastAngularVelocity;
        lastAngularVelocity = rigidbody.angularVelocity;

        // The contact happened during the last physics step, so restoring the state from before
        // that step removes the collision response. Because that player's colliders are now
        // ignored, the projectile carries on through them.
        if (collidedWithPlayer)
        {
            transform.position = lastLastPosition;
            transform.rotation = lastLastRotation;
            rigidbody.velocity = lastLastVelocity;
            rigidbody.angularVelocity = lastLastAngularVelocity;
            collidedWithPlayer = false;
        }

        if(spinTransform != null && !destroying)
        {
            spinTransform.localRotation = Quaternion.Euler(spinRate * Time.fixedDeltaTime) * spinTransform.localRotation;
        }

        // Facing and velocity both turn about the world Y axis by curveSpeed degrees per second.
        // For example, at 90 and a 0.02-second step, each step turns 1.8 degrees.
        if (Mathf.Abs(curveSpeed) > 0 && !destroying)
        {
            curveStep = Quaternion.Euler(0, curveSpeed * Time.fixedDeltaTime, 0);
            rigidbody.MoveRotation(curveStep * transform.rotation);
            rigidbody.velocity = curveStep * rigidbody.velocity;
        }

        if (Mathf.Abs(curveSpeedRateOfChange) > 0)
        {
            // curveSpeed changes linearly. For example, a start of 0 and a rate of 30 gives 30
            // degrees per second after 1 second.
            curveSpeed += curveSpeedRateOfChange * Time.fixedDeltaTime;
        }

        // The flight has timed out. A muted impact effect is spawned, the area effect runs, and
        // cleanup begins. destroying is set before the coroutine first yields, so this block runs
        // only once.
        if (Time.time >= recycleTime && !destroying)
        {
            GameObject newEffect = Singleton<EffectsManager>.Instance.CreateEffect(worldImpactEffect, transform.position, Quaternion.identity);
            if (newEffect != null)
            {
                ImpactEffect impact = newEffect.GetComponent<ImpactEffect>();
                if (impact != null)
                {
                    impact.muted = true;
                }
            }
            DoAreaOfEffect();
            StartCoroutine(DelayThenDestroyPooled());
        }
    }

    private void OnCollisionEnter(Collision other)
    {
        // Colliders registered to a NetworkedPlayer count as player hits. Every other collider is
        // treated as world geometry.
        if (ColliderDictionaryManager.Instance.TryGet(other.collider, out hitPlayer))
        {
            // Contacts with the shooter are ignored completely.
            if (hitPlayer != shooter)
            {
                // This runs before the direct-hit check. A player the blast reaches is therefore
                // already in hitPlayers and receives no separate direct-hit damage.
                if(areaOfEffectRadius > 0)
                {
                    DoAreaOfEffect();
                }
                if (isAuthority && !hitPlayers.Contains(hitPlayer) && !hitPlayer.IsTeammate(shooter))
                {
                    // The RPC goes to all clients. It carries the contact point in the target's
                    // local space, the flight direction, the shooter's ids and the impact effect.
                    // Teammates and players already hit are skipped.
                    hitPlayer.photonView.RPC("MeleeHitCheck", PhotonTargets.All, damage, hitPlayer.transform.InverseTransformPoint(other.contacts[0].point), rigidbody.velocity.normalized, shooter.photonView.viewID, shooter.AiPhotonViewId(), (int)playerImpactEffect, effect);
                }
                if (!hitPlayers.Contains(hitPlayer))
                {
                    hitPlayers.Add(hitPlayer);
                    // Pass-through: collisions with all of that player's colliders are turned off,
                    // and the next FixedUpdate rewinds the collision response.
                    if (doesPassThroughPlayers)
                    {
                        IgnorePlayer(hitPlayer);
                        collidedWithPlayer = true;
                    }
                }
                // Otherwise, any non-shooter player contact ends the flight, including a teammate
                // who took no damage.
                if (!doesPassThroughPlayers)
                {
                    StartCoroutine(DelayThenDestroyPooled());
                }
            }
        }
        else
        {
            if (!doesBounce)
            {
                // World hit without bounce: impact effect, area effect, then cleanup.
                Singleton<EffectsManager>.Instance.CreateEffect(worldImpactEffect, transform.position, Quaternion.identity);
                DoAreaOfEffect();
                StartCoroutine(DelayThenDestroyPooled());
            }
            else
            {
                PlayBounceSound();
                Singleton<EffectsManager>.Instance.CreateEffect(worldImpactEffect, transform.position, Quaternion.identity);
                // Each bounce limits the remaining life to 0.5 seconds. For example, 3 seconds
                // left becomes 0.5, while 0.2 seconds left stays as it is.
                if (Time.time + 0.5f < recycleTime)
                {
                    recycleTime = Time.time + 0.5f;
                }
            }
        }
    }

    void IgnorePlayer(NetworkedPlayer player)
    {
        if (player == null) { return; }
        // Colliders already in the list are skipped, so repeat contacts do not grow it.
        for (int i = 0; i<player.colliders.Length; i++)
        {
            if(!ignoreColliders.Contains(player.colliders[i]))
            {
                Physics.IgnoreCollision(collider, player.colliders[i], true);
                ignoreColliders.Add(player.colliders[i]);
            }
        }
    }

    void DoAreaOfEffect()
    {
        // A radius of 0 turns off both the visual and the damage. Otherwise the visual is scaled
        // to the radius.
        if (areaOfEffectRadius == 0) { return; }
        GameObject aoeEffect = Singleton<EffectsManager>.Instance.CreateEffect(areaOfEffectWorldEffect, transform.position, Quaternion.identity);
        if(aoeEffect!= null)
        {
            aoeEffect.transform.localScale = Vector3.one * areaOfEffectRadius;
        }
        if (isAuthority)
        {
            // Only players' colliders are gathered; results are limited to the 10-slot buffer, so extra colliders in range are skipped.
            int numHits = Physics.OverlapSphereNonAlloc(transform.position, areaOfEffectRadius, areaOfEffectResults, playerMask);
            if (numHits > areaOfEffectResults.Length)
            {
                numHits = areaOfEffectResults.Length;
            }
            for (int i = 0; i < numHits; i++)
            {
                // Players already damaged this flight, whether by a direct hit or an earlier
                // blast, are skipped.
                if (ColliderDictionaryManager.Instance.TryGet(areaOfEffectResults[i], out hitPlayer_aoe) && !hitPlayers.Contains(hitPlayer_aoe))
                {
                    if (hitPlayer_aoe != null && !hitPlayer_aoe.IsTeammate(shooter))
                    {
                        // Damage lands only if no obstacle lies between the blast centre and a
                        // point 0.6 units above the player's origin.
                        if (!Physics.Linecast(transform.position, hitPlayer_aoe.transform.position + Vector3.up * 0.6f, obstacleMask)) // Use player center for cast target
                        {
                            // A shooter who is caught in the blast and passes the teammate check
                            // takes a tenth of the damage. For example, 50 becomes 5.
                            hitPlayer_aoe.photonView.RPC("MeleeHitCheck", PhotonTargets.All, hitPlayer_aoe != shooter ? damage : damage * 0.1f, hitPlayer_aoe.transform.position, (hitPlayer_aoe.transform.position - transform.position).normalized, shooter.photonView.viewID, shooter.AiPhotonViewId(), (int)areaOfEffectPlayerEffect, effect);
                            hitPlayers.Add(hitPlayer_aoe);
                        }
                    }
                }
            }
        }
    }

    void PlayBounceSound()
    {
        // Bounce sounds are limited to one per 0.2 seconds.
        if (Time.time - lastBounceSound < 0.2f) { return; }
        SoundManager.PlaySoundAt(bounceSound, transform.position, 1f);
        lastBounceSound = Time.time;
    }

    IEnumerator DelayThenDestroyPooled()
    {
        // The flag is set before the first yield, so a second call, even in the same frame,
        // returns at once.
        if (destroying) { yield break; }
        destroying = true;
        // The object is hidden and frozen but kept alive for destroyDelay so that spawned
        // particles can finish.
        collider.enabled = false;
        rigidbody.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation;
        foreach (MeshRenderer r in meshRenderers)
        {
            r.enabled = false;
        }
        foreach (TrailRenderer tr in trailRenderers)
        {
            tr.enabled = false;
        }
        foreach (ParticleSystem ps in particleSystems)
        {
            ps.Stop();
        }
        yield return new WaitForSeconds(destroyDelay);
        DestroyPooled();
    }

    void DestroyPooled()
    {
        // These resets happen before the active check, so they apply even if the object is already
        // inactive.
        collidedWithPlayer = false;
        collider.enabled = true;
        rigidbody.constraints = RigidbodyConstraints.None;
        recycleTime = float.PositiveInfinity;
        // Guards against returning the same object to the pool twice.
        if (!active) { return; }
        active = false;
        ObjectPoolManager.DestroyPooled(gameObject);
        if(ignoreColliders != null)
        {
            // Restores every collision turned off during this flight. The list itself is cleared
            // on the next Init.
            foreach(Collider c in ignoreColliders)
            {
                if(c != null)
                {
                    Physics.IgnoreCollision(collider, c, false);
                }
            }
        }
        foreach (ParticleSystem ps in particleSystems)
        {
            if(ps != null)
            {
                ps.Clear();
            }
        }
        destroying = false;
    }
}

/*
 * Combat and animation body of a ridden dinosaur, holding state shared by its methods: health,
 * which Damage draws down and mirrors into the WorldDinosaur linked by SetWorldCounterpart;
 * nextAttackTime, which DoAttackAnimation pushes forward and CanAttack checks; and animationState,
 * which AnimTransition uses to skip repeated triggers. Health mirroring only happens once
 * SetWorldCounterpart has been called.
 */
using UnityEngine;

// The rideable body of a dinosaur, instantiated under its rider from WorldDinosaur.basePrefab:
// its health soaks the rider's damage and its bite is the rider's attack.
public class BaseDinosaur : MonoBehaviour
{
	public float health = 1f;
	public E_NAV_GROUP navGroup = E_NAV_GROUP.SMALL;
	public float navRadius = 1f;
	public float hitboxRadius = 1f;
	public float movementMultiplier = 1.5f;
	public float turnRate = 360f;
	public float preferredDistance = 2f;
	public Transform saddleTransform;
	public float saddleOffset;
	public float attackDamage = 0.2f;
	public float attackPeriod = 1f;
	public float attackReach = 2f;
	public float attackCloseBreadth = 1f;
	public float attackFarBreadth = 2f;
	public float attackAnimationDelay = 0.2f;
	public E_EFFECTTYPE attackImpactEffect = E_EFFECTTYPE.IMPACT;
	public float lungeDistance = 2f;
	public float lungeSpeed = 10f;
	[SerializeField] GameObject ragdollPrefab;

	WorldDinosaur worldCounterpart;
	float nextAttackTime;
	NetworkedPlayer.AnimationState animationState = NetworkedPlayer.AnimationState.NONE;

	/// <summary>
	/// Looked up afresh on every access rather than cached, and null when no child has an Animator,
	/// which is why each caller checks it.
	/// </summary>
	Animator animator { get { return GetComponentInChildren<Animator>(); } }

	public void SetWorldCounterpart(WorldDinosaur dino)
	{
		worldCounterpart = dino;
	}

	// Takes the hit; returns true when this one finished the dinosaur (the rider must get off).
	// realDamage is what gets past the dinosaur to the rider.
	public bool Damage(float amount, out float realDamage)
	{
		// Only damage beyond the remaining health passes through: with health 0.3, a hit of 0.5
		// gives realDamage 0.2 and health 0, while a hit of 0.2 gives realDamage 0 and health 0.1.
		realDamage = Mathf.Max(0f, amount - health);
		health = Mathf.Max(0f, health - amount);
		// Without a counterpart the damage still applies here, but nothing outside sees the new
		// health.
		if (worldCounterpart != null)
			worldCounterpart.currentHealth = health;
		return health <= 0f;
	}

	public bool CanAttack()
	{
		// nextAttackTime starts at 0, so the first attack is allowed at once; a dinosaur at zero
		// health can never attack.
		return health > 0f && Time.time >= nextAttackTime;
	}

	public void DoAttackAnimation(bool lunging)
	{
		// The cooldown starts when the animation is requested: with attackPeriod 1 at time 10,
		// CanAttack turns true again at 11.
		nextAttackTime = Time.time + attackPeriod;
		if (animator != null)
			animator.SetTrigger(lunging ? "LungeAttack" : "Attack");
	}

	public void AnimTransition(NetworkedPlayer.AnimationState state, bool force)
	{
		// force replays the trigger for the state already held.
		if (state == animationState && !force)
			return;
		animationState = state;
		// States not listed, such as NONE, still update animationState but fire no trigger.
		string trigger = null;
		switch (state)
		{
			case NetworkedPlayer.AnimationState.IDLE:
			case NetworkedPlayer.AnimationState.IDLE_SHOOT:
				trigger = "idle";
				break;
			case NetworkedPlayer.AnimationState.WALK_FORWARD:
			case NetworkedPlayer.AnimationState.WALK_BACKWARD:
			case NetworkedPlayer.AnimationState.WALK_LEFT:
			case NetworkedPlayer.AnimationState.WALK_RIGHT:
				trigger = "walk";
				break;
			case NetworkedPlayer.AnimationState.RUN:
				trigger = "run";
				break;
		}
		if (trigger != null && animator != null)
			animator.SetTrigger(trigger);
	}

	public void ToggleColliders(bool on)
	{
		// The true argument includes inactive children, so colliders switched off while inactive
		// are toggled too.
		foreach (Collider c in GetComponentsInChildren<Collider>(true))
			c.enabled = on;
	}

	public void DropRagdoll(Vector3 velocity, Vector3 position, Quaternion rotation)
	{
		if (ragdollPrefab == null)
			return;
		GameObject ragdoll = Instantiate(ragdollPrefab, position, rotation);
		// Every body gets the same velocity so the ragdoll carries on as one piece; it is removed
		// after five seconds.
		foreach (Rigidbody body in ragdoll.GetComponentsInChildren<Rigidbody>())
			body.velocity = velocity;
		Destroy(ragdoll, 5f);
	}
}

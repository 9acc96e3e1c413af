/*
 * Rigs a character body by reparenting the head, weapon, emote effect and clothing onto named
 * pivot transforms, and also plays sounds, fades material colors and hands limbs over to a
 * ragdoll. TakeDamage pushes the body, the legs and a generated head damage pivot away from their
 * rest poses, and Update eases them back each frame unless the parent NetworkedPlayer reports
 * movement locked. The rest positions are recorded in Start, and the head's rest rotation is set
 * in SetHead or RigHead. RigAimUpPivot must run before RigWeapon, which searches aimUpPivot for
 * old weapons. LateUpdate applies the aim-up rotation on top of the pose the Animator wrote that
 * frame.
 */
using UnityEngine;
using System.Collections;

public class Body : BodyPart
{
	/// <summary>
	/// Set by ResolveAttackTransform to the child AttackTransform with the highest priority, or
	/// null when there is none.
	/// </summary>
	public Transform attackTransform;
	public Transform headPivot;
	public Transform bodyPivot;
	public Transform bodyPivotAnim;
	public Transform legsPivot;
	[SerializeField] private GameObject[] rightArmParts;
	/// <summary>
	/// Right-arm target passed to Clothing.Rig only when RigAimUpPivot has not found an aim-up
	/// pivot.
	/// </summary>
	[SerializeField] private Transform rightArmPivot;
	[SerializeField] private Transform leftArmPivot;
	[SerializeField] private Transform rightLegPivot;
	[SerializeField] private Transform leftLegPivot;
	[SerializeField] private Transform weaponPivot;
	/// <summary>
	/// Picks the healing sound, and is passed on to weapon and clothing rigging.
	/// </summary>
	[SerializeField] private bool male;

	private Animator anim;

	/// <summary>
	/// Selects the footstep sound in PlayFootStep, and stays grass until something else sets it.
	/// </summary>
	[HideInInspector] public SurfaceType surfaceType = SurfaceType.Grass;

	public enum Sex {
		MALE,
		FEMALE,
		NON_BINARY
	}

	private NetworkedPlayer _networkedPlayer;
	/// <summary>
	/// Found in the parents on first use and cached. If no NetworkedPlayer is found, the search
	/// runs again on each access.
	/// </summary>
	private NetworkedPlayer networkedPlayer {
		get {
			if (_networkedPlayer == null) {
				_networkedPlayer = GetComponentInParent<NetworkedPlayer>();
			}
			return _networkedPlayer;
		}
	}

	/// <summary>
	/// Records the rest local positions that TakeDamage offsets from and that Update returns to.
	/// base.Start loads the unlocked flag first.
	/// </summary>
	protected override void Start() {
		base.Start();
		if (bodyPivot != null) defaultBodyPosition = bodyPivot.transform.localPosition;
		if (legsPivot != null) defaultLegsPosition = legsPivot.transform.localPosition;
    }

	/// <summary>
	/// ResetPickup and Landed use this Animator, so they need one on this same object.
	/// </summary>
	private void Awake() {
		anim = GetComponent<Animator>();
	}

	[SerializeField] Head head;

	public int selectAnimType;
	public ParticleSystem menuMuzzle;

	/// <summary>
	/// Puts a new head_pivot_damage transform between headPivot and the head, so damage tilts turn
	/// the head without touching the pivot above it. This only happens when a head_pivot_anim child
	/// exists; otherwise the head is stored but not reparented.
	/// </summary>
	public void SetHead(Head h) {
		head = h;

		if (head != null) {
			Transform headPivotAnim = Util.FindDeepChild(transform, "head_pivot_anim");
			if (headPivotAnim != null) {
				GameObject damagePivot = new GameObject("head_pivot_damage");
				headPivot_damage = damagePivot.transform;
				headPivot_damage.SetParent(headPivot);
				headPivot_damage.localPosition = Vector3.zero;
				headPivot_damage.localRotation = Quaternion.identity;
				headPivot_damage.localScale = Vector3.one;

				// Identity is the rest rotation that Update eases back to after TakeDamage tilts
				// the head.
				defaultHeadRotation = headPivot_damage.localRotation;

				head.transform.SetParent(headPivot_damage);
				head.transform.localPosition = Vector3.zero;
				head.transform.localScale = Vector3.one;
				head.transform.localRotation = Quaternion.identity;
			}
		}

		Util.MaximizeBoundsForAR(gameObject);
	}

	private Quaternion aimUpRotation = Quaternion.identity;
	private Quaternion aimUpRotationTarget = Quaternion.identity;
	private Transform aimUpPivot;
	private Transform armRightFemale;
	/// <summary>
	/// Finds the arm pivot that LateUpdate rotates for aiming and that RigWeapon and RigClothing
	/// attach to. It also turns off shadow receiving on all child renderers, inactive ones
	/// included.
	/// </summary>
	public void RigAimUpPivot() {
		aimUpPivot = Util.FindDeepChild(transform, "arm_right_pivot");
		armRightFemale = Util.FindDeepChild(transform, "arm_right_female");
		MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>(true);
		for (int i = 0; i < meshRenderers.Length; i++) {
			meshRenderers[i].receiveShadows = false;
		}
	}

	private Weapon weapon;
	/// <summary>
	/// Recycles weapons already under the aim-up pivot, snaps the new weapon to the arm bone with
	/// an identity local pose (the female arm if it exists), then moves it under weaponPivot.
	/// aimUpPivot must already be set by RigAimUpPivot.
	/// </summary>
	public void RigWeapon(Weapon newWeapon) {
		foreach(Weapon riggedWeapon in aimUpPivot.GetComponentsInChildren<Weapon>()) {
			riggedWeapon.Recycle();
		}
		newWeapon.HideIcon();
		newWeapon.transform.SetParent(armRightFemale != null ? armRightFemale : aimUpPivot);
		newWeapon.transform.localScale = Vector3.one;
		newWeapon.transform.localRotation = Quaternion.identity;
		newWeapon.transform.localPosition = Vector3.zero;
		// worldPositionStays true keeps the pose taken from the arm while the weapon moves under
		// weaponPivot.
		newWeapon.transform.SetParent(weaponPivot, true);

		newWeapon.RigClothing(bodyPivot, male);

		foreach(LaserPointer pointer in newWeapon.GetComponentsInChildren<LaserPointer>()) {
			pointer.Show();
		}

		// Runs after the weapon has joined the hierarchy, so its AttackTransforms are included in
		// the search.
		ResolveAttackTransform();

		weapon = newWeapon;

		HideWeaponTrail();
        Util.MaximizeBoundsForAR(this.gameObject);
	}

    private EmoteEffect emoteEffect;
    /// <summary>
    /// Allows at most one effect per body. Returns null when the prefab is null or an effect is
    /// already rigged; otherwise returns the new instance placed at the body's origin.
    /// </summary>
    public EmoteEffect RigEmoteEffect(EmoteEffect effectPrefab) {
        if(effectPrefab == null || emoteEffect != null) { return null; }
        
        emoteEffect = Instantiate(effectPrefab);

        emoteEffect.transform.SetParent(transform);
        emoteEffect.transform.localPosition = Vector3.zero;
        emoteEffect.transform.localRotation = Quaternion.identity;
        emoteEffect.transform.localScale = Vector3.one;

        return emoteEffect;
    }
    public void PlayEmoteEffect() {
        if(emoteEffect != null) { emoteEffect.Play(); }
    }

    /// <summary>
    /// Does the same rigging as SetHead. Each call creates another head_pivot_damage object under
    /// headPivot.
    /// </summary>
    public void RigHead(Head head) {
		this.head = head;

		if (this.head != null) {
			Transform headPivotAnim = Util.FindDeepChild(transform, "head_pivot_anim");
			if (headPivotAnim != null) {
				GameObject damagePivot = new GameObject("head_pivot_damage");
				headPivot_damage = damagePivot.transform;
				headPivot_damage.SetParent(headPivot);
				headPivot_damage.localPosition = Vector3.zero;
				headPivot_damage.localRotation = Quaternion.identity;
				headPivot_damage.localScale = Vector3.one;

				defaultHeadRotation = headPivot_damage.localRotation;

				head.transform.SetParent(headPivot_damage);
				head.transform.localPosition = Vector3.zero;
				head.transform.localScale = Vector3.one;
				head.transform.localRotation = Quaternion.identity;
			}
		}

		Util.MaximizeBoundsForAR(gameObject);
	}

	public void ShowNormalHead() {
		if (head != null) {
			head.ShowNormalHead();
		}
	}

	public void ShowShootingHead() {
		if (head != null) {
			head.ShowShootingHead();
		}
	}

	public void ShowBlink1Head( ) {
		if (head != null) {
			head.ShowBlink1Head();
		}
	}

	public void ShowBlink2Head() {
		if (head != null) {
			head.ShowBlink2Head();
		}
	}

    public void ShowWeaponTrail() {
        if(weapon != null) {
            weapon.WeaponTrailOn();
        }
    }

    public void HideWeaponTrail() {
        if(weapon != null) {
            weapon.WeaponTrailOff();
        }
    }

    /// <summary>
    /// Lines the ragdoll up with this body and detaches it into world space. Each limb found by
    /// name (legs, head, arms, torso) is then moved onto the ragdoll bone with the same name, given
    /// an identity local pose, and that bone gets the velocity. A limb missing on either side is
    /// skipped.
    /// </summary>
    public void Ragdollify(Transform ragdollTransform, Vector3 velocity) {
		if (transform == null) return;

		ragdollTransform.SetParent(transform);
		ragdollTransform.localPosition = Vector3.zero;
		ragdollTransform.localScale = Vector3.one;
		if (bodyPivot != null) ragdollTransform.rotation = bodyPivot.rotation;
		// Detaching with worldPositionStays leaves the ragdoll where the body was, but it no
		// longer follows the body.
		ragdollTransform.SetParent(null, true);

		// Legs

		Transform ragdollLeg_left = Util.FindDeepChild(ragdollTransform, "leg_left_pivot");
		Transform legLeft = Util.FindDeepChild(transform, "leg_left_pivot");
		if (ragdollLeg_left != null && legLeft != null) {
			legLeft.SetParent(ragdollLeg_left, true);
			legLeft.localPosition = Vector3.zero;
			legLeft.localRotation = Quaternion.identity;
			legLeft.localScale = Vector3.one;

			// Each matching ragdoll bone needs a Rigidbody for this line.
			ragdollLeg_left.GetComponent<Rigidbody>().velocity = velocity;
        }

		Transform ragdollLeg_right = Util.FindDeepChild(ragdollTransform, "leg_right_pivot");
		Transform legRight = Util.FindDeepChild(transform, "leg_right_pivot");
		if (ragdollLeg_right != null && legRight != null) {
			legRight.SetParent(ragdollLeg_right, true);
			legRight.localPosition = Vector3.zero;
			legRight.localRotation = Quaternion.identity;
			legRight.localScale = Vector3.one;

			ragdollLeg_right.GetComponent<Rigidbody>().velocity = velocity;
        }

		Transform ragdollHead = Util.FindDeepChild(ragdollTransform, "head_pivot_anim");
		Transform head = Util.FindDeepChild(transform, "head_pivot_anim");
		if (ragdollHead != null && head != null) {
			head.SetParent(ragdollHead, true);
			head.localPosition = Vector3.zero;
			head.localRotation = Quaternion.identity;
			head.localScale = Vector3.one;

			// The head gets 10% more speed; for example, a velocity of (0,5,0) becomes (0,5.5,0).
			ragdollHead.GetComponent<Rigidbody>().velocity = velocity * 1.1f;
        }

		Transform ragdollArmLeft = Util.FindDeepChild(ragdollTransform, "arm_left_pivot");
		Transform armLeft = Util.FindDeepChild(transform, "arm_left_pivot");
		if (ragdollArmLeft != null && armLeft != null) {
			armLeft.SetParent(ragdollArmLeft, true);
			armLeft.localPosition = Vector3.zero;
			armLeft.localRotation = Quaternion.identity;
			armLeft.localScale = Vector3.one;

			ragdollArmLeft.GetComponent<Rigidbody>().velocity = velocity;
        }

		Transform ragdollArmRight = Util.FindDeepChild(ragdollTransform, "arm_right_pivot");
		Transform armRight = Util.FindDeepChild(transform, "arm_right_pivot");
		if (ragdollArmRight != null && armRight != null) {
			armRight.SetParent(ragdollArmRight, true);
			armRight.localPosition = Vector3.zero;
			armRight.localRotation = Quaternion.identity;
			armRight.localScale = Vector3.one;

			ragdollArmRight.GetComponent<Rigidbody>().velocity = velocity;
        }

		Transform ragdollBody = Util.FindDeepChild(ragdollTransform, "body_pivot");
		Transform body = Util.FindDeepChild(transform, "body_pivot");
		if (ragdollBody != null && body != null) {
			body.SetParent(ragdollBody, true);
			body.localPosition = Vector3.zero;
			body.localRotation = Quaternion.identity;
			body.localScale = Vector3.one;

			ragdollBody.GetComponent<Rigidbody>().velocity = velocity;
        }

		// Nulling these stops Update, TakeDamage and LateUpdate from moving limbs the ragdoll now
		// holds. The damage and aim pivots are reset to identity before they are dropped.
		bodyPivot = null;
		legsPivot = null;
		if (headPivot_damage != null) headPivot_damage.localRotation = Quaternion.identity;
		headPivot_damage = null;
		if (aimUpPivot != null) aimUpPivot.localRotation = Quaternion.identity;
		aimUpPivot = null;
	}

	/// <summary>
	/// Adds the same force and torque once per frame until timeout seconds pass or the Rigidbody is
	/// gone. For example, a timeout of 0.5 at 60 fps gives about 30 pushes.
	/// </summary>
	IEnumerator ApplyForceOverTime(Rigidbody rb, Vector3 force, Vector3 torque, float timeout) {
		float timeoutTime = Time.time + timeout;

		while (rb != null && Time.time < timeoutTime) {
			rb.AddForce(force);
			rb.AddTorque(torque);
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Waits for one end of frame, then snaps each non-null transform back to an identity local
	/// pose.
	/// </summary>
	IEnumerator WaitThenFixRagdoll( Transform[] transforms ) {
		yield return new WaitForEndOfFrame();
		for (int i = 0; i < transforms.Length; i++) {
			if (transforms[i] != null) {
				transforms[i].localPosition = Vector3.zero;
				transforms[i].localRotation = Quaternion.identity;
				transforms[i].localScale = Vector3.one;
			}
		}
	}

	/// <summary>
	/// Stores the id as the selected body only when Start read the part as unlocked.
	/// </summary>
	public override bool Select() {
		if (!unlocked) {
			return false;
		}
		PlayerPrefs.SetString("selectedBody", id);
		return true;
	}

	private bool isBlue;
	// The running fade, stopped when the other one starts.
	private Coroutine blueFade;

	/// <summary>
	/// isBlue flips at once, so repeated calls do nothing until UnBlueify. A fade running the other
	/// way is stopped first, so the two fades never write colors in the same frame.
	/// </summary>
	public void Blueify(float overTime) {
		if (!isBlue) {
			if (blueFade != null) StopCoroutine(blueFade);
			blueFade = StartCoroutine(BlueifyOverTime(overTime));
			isBlue = true;
		}
	}

	/// <summary>
	/// Fades every active child renderer from white to cyan; a time of zero or less sets cyan at
	/// once. With a time of 2, delta is 0.5 per second, so t reaches 1 after about two seconds.
	/// </summary>
	IEnumerator BlueifyOverTime(  float time ) {
		MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
		if (time <= 0) {
			foreach(MeshRenderer mr in meshRenderers) {
				mr.material.color = Color.cyan;
			}
			yield break;
		}

		float t = 0;

		float delta = 1.0f / time;

		while (t < 1) {
			foreach (MeshRenderer mr in meshRenderers) {
				if (mr != null) {
					mr.material.color = Color.Lerp(Color.white, Color.cyan, t);
				}
			}

			t += Time.deltaTime * delta;
			yield return new WaitForEndOfFrame();
		}

		// The loop ends with its last lerp below t = 1, so exact cyan is set here.
		foreach (MeshRenderer mr in meshRenderers) {
			mr.material.color = Color.cyan;
		}
		yield break;
	}

	public void ResumeAnimations() {
		NetworkedPlayer player = networkedPlayer;
		if (player != null)
			player.ResumeAnimations();
	}

	public void ResetPickup() {
		anim.SetBool("PickingUp", false);
	}

	public void Landed()
	{
		anim.SetBool("InAir", false);
	}

	/// <summary>
	/// Mirrors Blueify and runs only while the body is blue.
	/// </summary>
	public void UnBlueify(float overTime) {
		if (isBlue) {
			if (blueFade != null) StopCoroutine(blueFade);
			blueFade = StartCoroutine(UnBlueifyOverTime(overTime));
			isBlue = false;
		}
	}

	/// <summary>
	/// Fades from cyan back to white, with the same timing and zero-time shortcut as
	/// BlueifyOverTime.
	/// </summary>
	IEnumerator UnBlueifyOverTime(float time) {
		MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
		if (time <= 0) {
			foreach (MeshRenderer mr in meshRenderers) {
				mr.material.color = Color.white;
			}
			yield break;
		}

		float t = 0;

		float delta = 1.0f / time;

		while (t < 1) {
			foreach (MeshRenderer mr in meshRenderers) {
				if (mr != null) {
					mr.material.color = Color.Lerp(Color.cyan, Color.white, t);
				}
			}

			t += Time.deltaTime * delta;
			yield return new WaitForEndOfFrame();
		}

		foreach (MeshRenderer mr in meshRenderers) {
			mr.material.color = Color.white;
		}
		yield break;
    }

	/// <summary>
	/// Returns the Body component of the object from PrefabFactory, or null when the factory
	/// returns nothing or the object has no Body.
	/// </summary>
	public static Body Create( bool male ) {

		Body body = null;

		GameObject bodyPrefab = PrefabFactory.Instance.CreateBodyPrefab(male);

		if( bodyPrefab != null ) {
			body = bodyPrefab.GetComponent<Body>();
			if (body != null) {
				return body;
			}
		}

		return body;
	}

	private bool stepTick;

	/// <summary>
	/// stepTick alternates on each call, so SurfaceToGameSound gets true and false on alternate
	/// steps.
	/// </summary>
	public void PlayFootStep() {
		SoundManager.PlaySoundAt(FootstepZone.SurfaceToGameSound(surfaceType, stepTick), transform.position, 0.8f);
		stepTick = !stepTick;
	}

	public void PlayParachuteSound() {
		SoundManager.PlaySoundAt(GameSound.Gameplay_ParachuteClose, transform.position, 1f);
	}

	public void PlayHealingSound() {
        if(male) {
			SoundManager.PlaySoundAt(GameSound.Gameplay_MaleHealing, transform.position, 1);
        }
        else {
			SoundManager.PlaySoundAt(GameSound.Gameplay_FemaleHealing, transform.position, 1);
        }
	}

	/// <summary>
	/// Scans all AttackTransform children, inactive ones included, and keeps the first one with the
	/// strictly highest priority, so a tie goes to the earlier one. Starting from -1 means negative
	/// priorities are never chosen. If the winner sits under a Weapon, that weapon's muzzle is
	/// moved to it and the player's FireEffect is pointed at the moved particle system.
	/// </summary>
	private void ResolveAttackTransform() {

		attackTransform = null;

		int choosenPriority = -1;

		// Find the highest priority attack transform on the body
		foreach(AttackTransform at in GetComponentsInChildren<AttackTransform>(true)) {
			if(at.priority > choosenPriority) {
				attackTransform = at.transform;
				choosenPriority = at.priority;
			}
		}

		if(attackTransform != null) {
			// Move the Muzzle to Match the Transform
			Weapon weapon = attackTransform.GetComponentInParent<Weapon>();
			if(weapon != null) {
				// The attackTransform is parented to the weapon
				ParticleSystem movedMuzzle = weapon.MoveMuzzle(attackTransform);

				// Tell Players Muzzle Flash World Prefabs About this
				NetworkedPlayer player = networkedPlayer;
				if(player != null) {
					// Move the Muzzle Flash to Match the Transform
					FireEffect localMuzzleFlash = player.GetComponentInChildren<FireEffect>();
					if(localMuzzleFlash != null) {
						localMuzzleFlash.muzzleFlash = movedMuzzle;
					}
				}
			}
		}
	}

	/// <summary>
	/// Damage is mapped from 0–20 onto 0–1 and clamped to 0.1–1. Damage 10 gives 0.5, so a unit
	/// direction shifts the body and legs by 0.1 units and tilts the head by 7.5 degrees. Damage of
	/// 20 or more caps at 0.2 units and 15 degrees.
	/// </summary>
	public void TakeDamage( float damage, Vector3 direction ) {

		Vector3 recoilOffset = direction.normalized * Mathf.Clamp( Mathf.InverseLerp( 0, 20, damage ), 0.1f, 1f ) * 0.2f;
		// Offsets are taken from the rest position, so a new hit replaces the last push instead of
		// adding to it. The world recoil is converted into this body's local space.
		if (bodyPivot != null) bodyPivot.localPosition = defaultBodyPosition + transform.InverseTransformDirection(recoilOffset);
		if (legsPivot != null) legsPivot.localPosition = defaultLegsPosition + transform.InverseTransformDirection(recoilOffset);

		if (headPivot_damage != null) {
			headPivot_damage.localRotation = defaultHeadRotation;
			// The tilt axis is perpendicular to the hit and to up. A straight vertical or zero
			// direction gives a zero axis and no tilt.
			headPivot_damage.Rotate( Vector3.Cross( direction, Vector3.up ).normalized * Mathf.Clamp( Mathf.InverseLerp( 0, 20, damage ), 0.1f, 1f ) * -15, Space.World );
		}
	}

	private Vector3 defaultBodyPosition;
	private Vector3 defaultLegsPosition;
	private Quaternion defaultHeadRotation;
	private Transform headPivot_damage;
	/// <summary>
	/// While movement is locked, nothing recovers. Otherwise the body and legs return at 2 units
	/// per second, which clears the 0.2 maximum in 0.1 s. The head turns back at 120 degrees per
	/// second, which clears a 15-degree tilt in 0.125 s.
	/// </summary>
	void Update( ) {
		if (networkedPlayer != null && networkedPlayer.MovementLocked()) {
			return;
        }

		if (bodyPivot != null && bodyPivot.localPosition != defaultBodyPosition) {
			bodyPivot.localPosition = Vector3.MoveTowards( bodyPivot.localPosition, defaultBodyPosition, 2.0f * Time.deltaTime );
		}

		if (legsPivot != null && legsPivot.localPosition != defaultLegsPosition) {
			legsPivot.localPosition = Vector3.MoveTowards( legsPivot.localPosition, defaultLegsPosition, 2.0f * Time.deltaTime );
		}

		if (headPivot_damage != null && headPivot_damage.localRotation != defaultHeadRotation) {
			headPivot_damage.localRotation = Quaternion.RotateTowards( headPivot_damage.localRotation, defaultHeadRotation, 120f * Time.deltaTime );
		}
	}

	/// <summary>
	/// While movement is locked, an emoting player's torso and legs are held at identity rotation
	/// and aiming is skipped. Otherwise aimUpRotation turns toward its target at 900 degrees per
	/// second, which covers the 90-degree aim-up in 0.1 s, and is multiplied onto the arm pivot's
	/// current rotation.
	/// </summary>
	void LateUpdate( ) {
		if (networkedPlayer != null && networkedPlayer.MovementLocked()) {
			if (networkedPlayer._emoting && bodyPivot != null && legsPivot != null) {
				bodyPivot.localRotation = Quaternion.identity;
				legsPivot.localRotation = Quaternion.identity;
			}
			return;
		}

		if (aimUpPivot != null) {
			if (aimUpRotation != aimUpRotationTarget) {
				aimUpRotation = Quaternion.RotateTowards(aimUpRotation, aimUpRotationTarget, 900f * Time.deltaTime);
			}

			if (aimUpRotation != Quaternion.identity) {
				aimUpPivot.localRotation = aimUpRotation * aimUpPivot.localRotation;
			}
		}
	}

	/// <summary>
	/// The target is -90 degrees around local X, and LateUpdate eases toward it.
	/// </summary>
	public void AimUp() {
		aimUpRotationTarget = Quaternion.Euler(-90,0,0);
	}

	public void AimDown() {
		aimUpRotationTarget = Quaternion.identity;
	}

    /// <summary>
    /// Searches by name on every call instead of caching the result.
    /// </summary>
    public Transform RightArmPivot() {
        return Util.FindDeepChild(transform, "arm_right_pivot");
    }

    /// <summary>
    /// Plays the menu muzzle, including child particle systems, with a 2D fire sound. Does nothing
    /// when no muzzle is assigned.
    /// </summary>
    public void menuMuzzleEffect()
    {
		if (menuMuzzle != null)
		{
			menuMuzzle.Play(true);

			SoundManager.PlaySound2D(GameSound.Gameplay_Fire_1911, 0.3f);
		}
	}

	/// <summary>
	/// Destroys every ClothingPart object under the body, inactive ones included. Unity destroys
	/// them at the end of the frame.
	/// </summary>
	public void ClearClothing() {
		ClothingPart[] clothingParts = GetComponentsInChildren<ClothingPart>( true );
		for (int i = 0; i < clothingParts.Length; i++) {
			Destroy( clothingParts[i].gameObject );
		}
	}

	/// <summary>
	/// In game, a starter hat's type is changed to head armor on the passed clothing before
	/// rigging. With no head yet, rigging is handed to a coroutine. The aim-up pivot is preferred
	/// over rightArmPivot for the right arm.
	/// </summary>
	public void RigClothing( Clothing clothing, bool purgeExistingItems, bool inGame = true ) {
		if (inGame && clothing.isStarterItem) {
			if (clothing.type == Clothing.Type.HAT) {
				clothing.type = Clothing.Type.HEAD_ARMOR;
			}
		}
		if (head != null) {
			if (headPivot_damage != null) {
				Quaternion originalRotation = headPivot_damage.localRotation; // store current animation rotation
				headPivot_damage.localRotation = Quaternion.identity; // reset to default rotation for proper headgear placement
				clothing.Rig( headPivot, head.NormalTransform(), head.ShootingTransform(), bodyPivot, aimUpPivot != null ? aimUpPivot : rightArmPivot, leftArmPivot, rightLegPivot, leftLegPivot, male, purgeExistingItems, false );
				headPivot_damage.localRotation = originalRotation; // restore animation rotation
				Util.MaximizeBoundsForAR(gameObject);
			} else {
				clothing.Rig( headPivot, head.NormalTransform(), head.ShootingTransform(), bodyPivot, aimUpPivot != null ? aimUpPivot : rightArmPivot, leftArmPivot, rightLegPivot, leftLegPivot, male, purgeExistingItems, false );
				Util.MaximizeBoundsForAR(gameObject);
			}
		}
		else {
			StartCoroutine(WaitForHeadThenRigClothing(clothing, purgeExistingItems, inGame));
		}
	}

    /// <summary>
    /// Polls at each end of frame until head is set, then calls RigClothing again, which now takes
    /// the immediate path.
    /// </summary>
    IEnumerator WaitForHeadThenRigClothing(Clothing clothing, bool purgeExistingItems, bool inGame) {
		while (head == null) {
			yield return new WaitForEndOfFrame();
        }
		RigClothing(clothing, purgeExistingItems, inGame);
    }
}

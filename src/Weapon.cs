using System;
using UnityEngine;

// A weapon model. Its prefab's descriptor is the template (base stats); Generate rolls a weapon
// of the prefab's rarity from it, CreateFromDescriptor rebuilds one from a rolled descriptor.
public class Weapon : MonoBehaviour
{
	// MELEE fills the pistol slot; the values are the HUD's gun button numbers.
	public enum Type { MELEE, LIGHT, HEAVY, MEDIUM }

	public enum Effect { NORMAL, STUN, DINO }

	[Serializable]
	public class WeaponDescriptor
	{
		public string baseId;
		public Type type;
		public Rarity rarity;
		public Effect effect;
		public E_EFFECTTYPE projectileType;
		public E_EFFECTTYPE meleeImpactEffect = E_EFFECTTYPE.IMPACT;
		public GameSound shotSound;
		public float shotVolume = 1f;
		public bool silenced;
		public bool isReward;
		public int bursts = 1;
		public int spreadShots = 1;
		public int capacity;
		public int worldCounterpartId = -1;
		public string animationTrigger;
		public float animationDelay;
		// 0..1 each; a rarity rolls within its third (COMMON 0-1/3, UNCOMMON 1/3-2/3, RARE 2/3-1).
		public float damageStat;
		public float rateOfFireStat;
		// Damage and seconds between attacks after the stats are applied; the rest as on the prefab.
		public float _actualDamage = 0.1f;
		public float _actualPeriod = 0.5f;
		public float _actualAngle = 5f;
		public float _actualMeleeReach = 1.5f;
		public float _actualMeleeCloseBreadth = 0.5f;
		public float _actualMeleeFarBreadth = 1.5f;

		public WeaponDescriptor Clone() { return (WeaponDescriptor)MemberwiseClone(); }
	}

	// The pistol every player starts with.
	public static WeaponDescriptor defaultDescriptor = new WeaponDescriptor
	{
		baseId = "1911", type = Type.MELEE, shotSound = GameSound.Gameplay_Fire_1911,
		_actualDamage = 0.1f, _actualPeriod = 0.5f, _actualMeleeReach = 3f,
	};

	public WeaponDescriptor descriptor = new WeaponDescriptor();
	public bool needsAnimatorRebind;
	[SerializeField] GameObject icon;
	[SerializeField] GameObject consumableObject;
	[SerializeField] ParticleSystem muzzle;
	[SerializeField] Vector3 slotEulerAngles;
	[SerializeField] GunAttachment[] defaultAttachments = new GunAttachment[0];

	WeaponDescriptor template;
	ClothingPart[] clothingParts;

	public Type type { get { return descriptor.type; } }

	void Awake()
	{
		template = descriptor;
		clothingParts = GetComponentsInChildren<ClothingPart>(true);
	}

	public static Weapon CreateFromDescriptor(WeaponDescriptor descriptor)
	{
		GameObject go = descriptor != null ? PrefabFactory.Instance.CreateWeaponPrefab(descriptor.baseId) : null;
		Weapon weapon = go != null ? go.GetComponent<Weapon>() : null;
		if (weapon == null)
			return null;
		weapon.descriptor = descriptor;
		foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
			r.enabled = true; // a pooled model may come back from a hidden pickup
		return weapon;
	}

	// Rolls damage and rate of fire within the rarity's third; rarer weapons also carry more.
	public void Generate()
	{
		WeaponDescriptor rolled = (template ?? descriptor).Clone();
		float low = Mathf.Min((int)rolled.rarity, 2) / 3f;
		rolled.damageStat = UnityEngine.Random.Range(low, low + 1f / 3f);
		rolled.rateOfFireStat = UnityEngine.Random.Range(low, low + 1f / 3f);
		rolled._actualDamage *= 1f + rolled.damageStat;
		rolled._actualPeriod /= 1f + rolled.rateOfFireStat;
		rolled.capacity += Mathf.RoundToInt(rolled.capacity * low);
		rolled.worldCounterpartId = -1;
		rolled.isReward = false;
		descriptor = rolled;
	}

	public void Recycle()
	{
		foreach (ClothingPart part in clothingParts ?? new ClothingPart[0])
			if (part != null)
				part.transform.SetParent(transform, false);
		ObjectPoolManager.DestroyPooled(gameObject);
	}

	public void Animate()
	{
		Animation anim = GetComponent<Animation>();
		if (anim != null)
		{
			anim.Rewind();
			anim.Play();
		}
	}

	// Wearable parts (holsters, straps) go onto the body pivot while the weapon is held.
	public void RigClothing(Transform body, bool male)
	{
		foreach (ClothingPart part in clothingParts ?? new ClothingPart[0])
		{
			part.transform.SetParent(body, false);
			part.gameObject.SetActive(true);
		}
	}

	public void HideClothingParts()
	{
		foreach (ClothingPart part in GetComponentsInChildren<ClothingPart>(true))
			part.gameObject.SetActive(false);
	}

	public void ShowIcon() { if (icon != null) icon.SetActive(true); }

	public void HideIcon() { if (icon != null) icon.SetActive(false); }

	// The round or magazine that is visibly used up by an attack.
	public void ShowConsumableObject(bool show) { if (consumableObject != null) consumableObject.SetActive(show); }

	public bool IsDefaultAttachment(GunAttachment attachment) { return Array.IndexOf(defaultAttachments, attachment) >= 0; }

	public Quaternion SlotRotation() { return Quaternion.Euler(slotEulerAngles); }

	public ParticleSystem MoveMuzzle(Transform to)
	{
		if (muzzle == null)
			muzzle = GetComponentInChildren<ParticleSystem>();
		if (muzzle != null)
		{
			muzzle.transform.SetParent(to, false);
			muzzle.transform.localPosition = Vector3.zero;
			muzzle.transform.localRotation = Quaternion.identity;
		}
		return muzzle;
	}

	public void WeaponTrailOn() { SetTrails(true); }

	public void WeaponTrailOff() { SetTrails(false); }

	void SetTrails(bool on)
	{
		foreach (TrailRenderer trail in GetComponentsInChildren<TrailRenderer>(true))
		{
			trail.Clear();
			trail.enabled = on;
		}
	}
}

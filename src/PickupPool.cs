using UnityEngine;

// Hands the master client new weapon and ammo pickups (scene objects from their Resources
// prefabs), at most max of each per match; past that the pool is empty and gives null.
public class PickupPool : MonoBehaviour
{
	public static PickupPool Instance { get; private set; }

	[SerializeField] int maxWeaponPickups = 200;
	[SerializeField] int maxAmmoPickups = 200;
	int weaponPickups, ammoPickups;

	void Awake() { Instance = this; }

	public WeaponPickup NewWeaponPickup()
	{
		WeaponPickup pickup = weaponPickups < maxWeaponPickups ? WorldPickup.Spawn<WeaponPickup>("Prefabs/WeaponPickup") : null;
		if (pickup != null)
			weaponPickups++;
		return pickup;
	}

	public AmmoPickup NewAmmoPickup()
	{
		AmmoPickup pickup = ammoPickups < maxAmmoPickups ? WorldPickup.Spawn<AmmoPickup>("Prefabs/AmmoPickup") : null;
		if (pickup != null)
			ammoPickups++;
		return pickup;
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;

// Creates heads, bodies, weapons, clothing, ragdolls and pickup indicators from its prefab entries.
// Weapons, clothing and indicators come from the object pool (give them back with Recycle or
// ObjectPoolManager.DestroyPooled); heads, bodies and ragdolls are plain instances.
public class PrefabFactory : MonoBehaviour
{
	[Serializable]
	public class PrefabEntry
	{
		public string id;
		public GameObject prefab;
	}

	public static PrefabFactory Instance { get; private set; }

	public PrefabEntry[] headEntries = new PrefabEntry[0];
	public PrefabEntry[] weaponEntries = new PrefabEntry[0];
	public PrefabEntry[] clothingEntries = new PrefabEntry[0];
	[SerializeField] GameObject maleBody;
	[SerializeField] GameObject femaleBody;
	[SerializeField] GameObject ragdoll;
	[SerializeField] GameObject pickupUI;
	// ItemMaterial swaps materials[i] for itemMaterials[i] on items lying in the world.
	[SerializeField] Material[] materials = new Material[0];
	[SerializeField] Material[] itemMaterials = new Material[0];

	readonly Dictionary<Color, Material> skins = new Dictionary<Color, Material>();

	void Awake() { Instance = this; }

	static GameObject Prefab(PrefabEntry[] entries, string id)
	{
		foreach (PrefabEntry e in entries)
			if (e.id == id)
				return e.prefab;
		return null;
	}

	static string RandomId(List<PrefabEntry> entries)
	{
		return entries.Count > 0 ? entries[UnityEngine.Random.Range(0, entries.Count)].id : null;
	}

	List<PrefabEntry> Weapons(Predicate<Weapon.WeaponDescriptor> match)
	{
		return new List<PrefabEntry>(Array.FindAll(weaponEntries, e => e.prefab != null && e.prefab.GetComponent<Weapon>() != null && match(e.prefab.GetComponent<Weapon>().descriptor)));
	}

	public GameObject CreateHeadPrefab(string id)
	{
		GameObject prefab = Prefab(headEntries, id);
		return prefab != null ? Instantiate(prefab) : null;
	}

	public string RandomHeadPrefabId()
	{
		return RandomId(new List<PrefabEntry>(headEntries));
	}

	public GameObject CreateBodyPrefab(bool male)
	{
		GameObject prefab = male ? maleBody : femaleBody;
		return prefab != null ? Instantiate(prefab) : null;
	}

	public GameObject CreateRagdoll()
	{
		return ragdoll != null ? Instantiate(ragdoll) : null;
	}

	public GameObject CreateWeaponPrefab(string id)
	{
		return ObjectPoolManager.CreatePooled(Prefab(weaponEntries, id), Vector3.zero, Quaternion.identity);
	}

	// A random weapon of that rarity (COUNT: any), never the starting pistol.
	public GameObject CreateWeaponPrefab(Rarity rarity)
	{
		return CreateWeaponPrefab(RandomId(Weapons(d => d.baseId != Weapon.defaultDescriptor.baseId && (rarity == Rarity.COUNT || d.rarity == rarity))));
	}

	public string RandomLightPrefabId()
	{
		return RandomId(Weapons(d => d.type == Weapon.Type.LIGHT));
	}

	public GameObject CreateClothingPrefab(string id)
	{
		return ObjectPoolManager.CreatePooled(Prefab(clothingEntries, id), Vector3.zero, Quaternion.identity);
	}

	public List<string> AllClothingIds(Clothing.Type type)
	{
		List<string> ids = new List<string>();
		foreach (PrefabEntry e in clothingEntries)
			if (e.prefab != null && e.prefab.GetComponent<Clothing>() != null && e.prefab.GetComponent<Clothing>().type == type)
				ids.Add(e.id);
		return ids;
	}

	public void CreatePickupUI(AmmoPickupUI.IndicatorType type, int amount, Vector3 position)
	{
		GameObject ui = ObjectPoolManager.CreatePooled(pickupUI, position, Quaternion.identity);
		if (ui != null)
			ui.GetComponent<AmmoPickupUI>().Indicate(type, amount);
	}

	public Material ItemMaterial(Material material)
	{
		int i = Array.IndexOf(materials, material);
		return i >= 0 && i < itemMaterials.Length && itemMaterials[i] != null ? itemMaterials[i] : material;
	}

	// One shared skin material per colour, made from the first material it is asked with.
	public Material SkinMaterial(Color color, Material material)
	{
		Material skin;
		if (!skins.TryGetValue(color, out skin) || skin == null)
		{
			skins[color] = skin = new Material(material);
			skin.color = color;
		}
		return skin;
	}
}

/*
 * Networked ground pickup for a clothing item: the owner builds a random descriptor in
 * CreateRandom and sends it as JSON through the SetUp RPC, so every client decodes the same item
 * and builds its model from the first part that has a world model. SetUp also registers the pickup
 * with the arena and sets isSetUp last; only then does OnPhotonPlayerConnected forward the same
 * JSON to players joining later. RecoverSetup covers an owner whose pickup was never set up, and
 * PickUp hands the descriptor's JSON to the picker through GiveTo.
 */
using System.Collections.Generic;
using UnityEngine;

// Clothing or armour on the ground; the master hands it to whoever picks it up.
public class ClothingPickup : WorldPickup
{
	const string prefabPath = "Prefabs/ClothingPickup";
	/// <summary>
	/// HAT is left out, so random drops are never hats; types the factory has no ids for are
	/// filtered out later.
	/// </summary>
	static readonly Clothing.Type[] droppedTypes = { Clothing.Type.HEAD_ARMOR, Clothing.Type.MASK, Clothing.Type.BODY_ARMOR, Clothing.Type.LEG_ARMOR, Clothing.Type.SHOES, Clothing.Type.BACKPACK };

	[SerializeField] Transform modelParent;
	[HideInInspector] public Clothing.ClothingComboDescriptor descriptor;
	GameObject model;

	public static ClothingPickup CreateRandom(Rarity rarity)
	{
		ClothingPickup pickup = Spawn<ClothingPickup>(prefabPath);
		if (pickup != null)
		{
			pickup.photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(RandomDescriptor(rarity)));
			pickup.isHidden = false;
		}
		return pickup;
	}

	// A random item of a type the factory has clothing for; armour stat for armour, speed for
	// shoes, both rolled within the rarity's third (COUNT: any rarity).
	static Clothing.ClothingComboDescriptor RandomDescriptor(Rarity rarity)
	{
		if (rarity == Rarity.COUNT)
			rarity = (Rarity)Random.Range(0, (int)Rarity.COUNT);
		List<Clothing.Type> types = new List<Clothing.Type>();
		foreach (Clothing.Type t in droppedTypes)
			if (PrefabFactory.Instance.AllClothingIds(t).Count > 0)
				types.Add(t);
		Clothing.ClothingComboDescriptor descriptor = new Clothing.ClothingComboDescriptor { rarity = rarity };
		// With no usable type the descriptor keeps the enum's first type and no parts, so SetUp
		// builds no model.
		if (types.Count == 0)
			return descriptor;
		descriptor.type = types[Random.Range(0, types.Count)];
		List<string> ids = PrefabFactory.Instance.AllClothingIds(descriptor.type);
		descriptor.clothingParts = new[] { new Clothing.ClothingDescriptor { id = ids[Random.Range(0, ids.Count)] } };
		// Each rarity owns a third of 0..1: rarity index 2 gives low 0.667 and a stat between
		// 0.667 and 1. Backpacks get neither stat.
		float low = (int)rarity / 3f, stat = Random.Range(low, low + 1f / 3f);
		if (descriptor.type == Clothing.Type.SHOES)
			descriptor.speedStat = stat;
		else if (descriptor.type != Clothing.Type.BACKPACK)
			descriptor.armorStat = stat;
		return descriptor;
	}

	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
	{
		// Only the owner answers, only after set-up, and only to the new player.
		if (photonView.isMine && isSetUp)
			photonView.RPC("SetUp", newPlayer, JsonUtility.ToJson(descriptor));
	}

	public override void RecoverSetup()
	{
		// Fallback for an owner whose SetUp never ran: a random common item sent to everyone.
		if (photonView.isMine && !isSetUp)
			photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(RandomDescriptor(Rarity.COMMON)));
	}

	[PunRPC]
	public void SetUp(string descriptorJson)
	{
		Clothing.ClothingComboDescriptor decoded = JsonUtility.FromJson<Clothing.ClothingComboDescriptor>(descriptorJson);
		// A null decode leaves the earlier descriptor and model in place.
		if (decoded == null)
			return;
		descriptor = decoded;
		// The pickup's view id goes into the descriptor so the equipped item can point back to
		// this pickup.
		descriptor.worldCounterpartId = photonView.viewID;
		// A repeated SetUp replaces the old model instead of stacking a second one.
		if (model != null)
			Destroy(model);
		foreach (Clothing.ClothingDescriptor part in descriptor.clothingParts)
		{
			GameObject prefab = PrefabFactory.Instance.CreateClothingPrefab(part.id);
			Clothing clothing = prefab != null ? prefab.GetComponent<Clothing>() : null;
			if (clothing != null && clothing.worldModel != null)
			{
				Transform parent = modelParent != null ? modelParent : transform;
				model = Instantiate(clothing.worldModel, parent.position, parent.rotation);
				model.transform.SetParent(parent, true);
				Util.SetLayerRecursively(model, gameObject.layer);
			}
			// The factory prefab is only read for its worldModel and goes straight back to the
			// pool; the loop stops at the first part that yielded a model.
			ObjectPoolManager.DestroyPooled(prefab);
			if (model != null)
				break;
		}
		name = string.Format("{0} ({1})", descriptor.type, descriptor.rarity);
		// A hidden pickup is hidden again so the newly built model does not show.
		if (isHidden)
			Hide();
		Arena.Current().RegisterClothingPickup(this);
		isSetUp = true;
		DisableShadows();
		MaximizeBoundsForAR();
	}

	[PunRPC]
	void PickUp(int pickerId)
	{
		if (descriptor != null)
			GiveTo(pickerId, "EquipClothingWithDescriptor", JsonUtility.ToJson(descriptor));
	}

	public override void RegisterWithPlayer(NetworkedPlayer player)
	{
		// Only the local player's comparison list is updated; other players' copies ignore the
		// pickup.
		if (player != null && player == NetworkedPlayer.myPlayer)
			player.RegisterClothingForComparison(this);
	}

	public override void DeregisterWithPlayer(NetworkedPlayer player)
	{
		if (player != null && player == NetworkedPlayer.myPlayer)
			player.DeregisterClothingForComparison(this);
	}
}

using System.Collections.Generic;
using UnityEngine;

// A player's loot crate: parked hidden while the player lives, dropped where the player died with
// everything they carried (AddPickup) inside. It disappears once emptied.
public class CratePickup : WorldPickup
{
	const string prefabPath = "Prefabs/CratePickup";

	[HideInInspector] public List<WorldPickup> contents = new List<WorldPickup>();

	public static CratePickup Create()
	{
		return Spawn<CratePickup>(prefabPath);
	}

	void Start()
	{
		if (Arena.Current() != null)
			Arena.Current().RegisterCratePickup(this);
		isSetUp = true;
		DisableShadows();
	}

	// Picked-up contents leave the crate (their crateId is cleared); an emptied crate is withdrawn.
	protected override void Update()
	{
		base.Update();
		contents.RemoveAll(p => p == null || p.crateId != photonView.viewID);
		if (PhotonNetwork.isMasterClient && !isHidden && contents.Count == 0)
			isHidden = true;
	}

	[PunRPC]
	public void AddPickup(int pickupViewId)
	{
		PhotonView view = PhotonView.Find(pickupViewId);
		WorldPickup pickup = view != null ? view.GetComponent<WorldPickup>() : null;
		if (pickup == null || pickup == this || contents.Contains(pickup))
			return;
		pickup.crateId = photonView.viewID;
		pickup.isHidden = false;
		contents.Add(pickup);
		Place(pickup);
	}

	public override void Drop(Vector3 position, Quaternion rotation, bool findWalkable = true)
	{
		base.Drop(position, rotation, findWalkable);
		foreach (WorldPickup pickup in contents)
			Place(pickup);
	}

	// Hiding a crate withdraws it (it is parked until its owner dies).
	public override void Hide()
	{
		isHidden = true;
		base.Hide();
	}

	// Contents lie invisible around the crate, within 0.25 on x and z.
	void Place(WorldPickup pickup)
	{
		pickup.syncedPosition = transform.position + new Vector3(Random.Range(-0.25f, 0.25f), 0f, Random.Range(-0.25f, 0.25f));
		pickup.syncedRotation = Quaternion.identity;
		pickup.transform.position = pickup.syncedPosition;
		pickup.transform.rotation = pickup.syncedRotation;
	}

	public override void RegisterWithPlayer(NetworkedPlayer player)
	{
		foreach (WorldPickup pickup in contents)
			pickup.RegisterWithPlayer(player);
	}

	public override void DeregisterWithPlayer(NetworkedPlayer player)
	{
		foreach (WorldPickup pickup in contents)
			pickup.DeregisterWithPlayer(player);
	}
}

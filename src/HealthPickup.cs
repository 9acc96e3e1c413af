using UnityEngine;

// A health pack on the ground; the master gives it to whoever picks it up.
public class HealthPickup : WorldPickup
{
	const string prefabPath = "Prefabs/HealthPickup";

	public static HealthPickup Create()
	{
		HealthPickup pickup = Spawn<HealthPickup>(prefabPath);
		if (pickup != null)
			pickup.isHidden = false;
		return pickup;
	}

	// Every client instantiates the pickup and registers it once.
	void Start()
	{
		if (Arena.Current() != null)
			Arena.Current().RegisterHealthPickup(this);
		isSetUp = true;
		DisableShadows();
		MaximizeBoundsForAR();
	}

	[PunRPC]
	void PickUp(int pickerId)
	{
		GiveTo(pickerId, "GiveHealthPickup", photonView.viewID);
	}

	public override void RegisterWithPlayer(NetworkedPlayer player)
	{
		if (player != null && player == NetworkedPlayer.myPlayer)
			player.RegisterHealthPickupForComparison(this);
	}

	public override void DeregisterWithPlayer(NetworkedPlayer player)
	{
		if (player != null && player == NetworkedPlayer.myPlayer)
			player.DeregisterHealthPickupForComparison(this);
	}
}

using UnityEngine;

// A grenade on the ground; the master gives it to whoever picks it up.
public class GrenadePickup : WorldPickup
{
	void Start()
	{
		if (Arena.Current() != null)
			Arena.Current().RegisterGrenadePickup(this);
		isSetUp = true;
		DisableShadows();
	}

	[PunRPC]
	void PickUp(int pickerId)
	{
		GiveTo(pickerId, "GiveGrenadePickup", photonView.viewID);
	}
}

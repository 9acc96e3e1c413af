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
		if (!PhotonNetwork.isMasterClient || (isHidden && crateId == -1))
			return;
		PhotonView pickerView = PhotonView.Find(pickerId);
		NetworkedPlayer picker;
		if (pickerView != null && NetworkedPlayer.TryGetFromPhotonView(pickerView, out picker) && picker != null)
		{
			picker.photonView.RPC("GiveGrenadePickup", PhotonTargets.All, photonView.viewID);
			isHidden = true;
			Uncrate();
		}
	}
}

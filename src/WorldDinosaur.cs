using System.Collections.Generic;
using UnityEngine;

// A rideable dinosaur standing in the world. Mounting hides it (its rider carries a BaseDinosaur
// instead); dismounting drops it back with the health it had left. The master owns the state.
public class WorldDinosaur : Photon.PunBehaviour, IWorldPickup
{
	public BaseDinosaur basePrefab;
	public E_DINOTYPE dinoType = E_DINOTYPE.RAPTOR;
	public float currentHealth = 1f;
	bool isHidden, shown = true;

	void Start()
	{
		if (Arena.Current() != null)
			Arena.Current().RegisterWorldDinosaur(this);
	}

	void Update()
	{
		if (shown != isHidden)
			return;
		shown = !isHidden;
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
			r.enabled = shown;
		foreach (Collider c in GetComponentsInChildren<Collider>(true))
			c.enabled = shown;
	}

	protected void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			stream.SendNext(isHidden);
			stream.SendNext(currentHealth);
			stream.SendNext(transform.position);
			stream.SendNext(transform.rotation);
		}
		else
		{
			isHidden = (bool)stream.ReceiveNext();
			currentHealth = (float)stream.ReceiveNext();
			ForcePlacement((Vector3)stream.ReceiveNext(), (Quaternion)stream.ReceiveNext());
		}
	}

	// A player asks the master to ride; the first one gets it.
	[PunRPC]
	void Mount(int playerViewId)
	{
		if (!PhotonNetwork.isMasterClient || isHidden || dinoType == E_DINOTYPE.DILOPHOSAUR)
			return;
		PhotonView playerView = PhotonView.Find(playerViewId);
		if (playerView == null)
			return;
		isHidden = true;
		playerView.RPC("MountDino", PhotonTargets.All, photonView.viewID);
	}

	// Back into the world after a dismount; a dinosaur with no health left stays gone.
	public void Drop(Vector3 position, Quaternion rotation, float health)
	{
		currentHealth = health;
		ForcePlacement(position, rotation);
		isHidden = health <= 0f;
	}

	public void ForcePlacement(Vector3 position, Quaternion rotation)
	{
		transform.position = position;
		transform.rotation = rotation;
	}

	// Copies the pose bone by bone (matched by name) from this dinosaur to the ridden one, or back.
	public void MatchAnimations(BaseDinosaur baseDino, bool toWorld)
	{
		Transform from = toWorld ? baseDino.transform : transform, to = toWorld ? transform : baseDino.transform;
		List<Transform> bones = new List<Transform>();
		Util.GetTransformList(from, bones);
		foreach (Transform bone in bones)
		{
			Transform match = bone != from ? Util.FindDeepChild(to, bone.name) : null;
			if (match != null)
			{
				match.localPosition = bone.localPosition;
				match.localRotation = bone.localRotation;
			}
		}
	}

	public bool IsHidden()
	{
		return isHidden;
	}

	public Vector3 GetPosition()
	{
		return transform.position;
	}

	public WorldPickup GetWorldPickup()
	{
		return null;
	}

	public WorldDinosaur GetWorldDinosaur()
	{
		return this;
	}
}

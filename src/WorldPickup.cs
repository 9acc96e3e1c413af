using UnityEngine;
using UnityEngine.Rendering;

// Base of everything lying on the ground. The master client owns the state (hidden, crated,
// position); it reaches the others through the observed PhotonView. A hidden pickup is held by a
// player (or unused); a crated one is invisible at its crate but can still be collected.
public class WorldPickup : Photon.PunBehaviour, IWorldPickup
{
	[HideInInspector] public bool isHidden;
	[HideInInspector] public bool wasHidden;
	[HideInInspector] public bool isSetUp;
	[HideInInspector] public int crateId = -1;
	[HideInInspector] public Vector3 syncedPosition;
	[HideInInspector] public Quaternion syncedRotation = Quaternion.identity;
	public WorldPickupTrigger pickupTrigger;

	bool wasCrated;
	Rigidbody _rigidbody;
	protected Rigidbody rigidbody
	{
		get
		{
			if (_rigidbody == null)
				_rigidbody = GetComponent<Rigidbody>();
			return _rigidbody;
		}
	}

	// The master client creates pickups as scene objects from their Resources prefab.
	internal static T Spawn<T>(string prefabPath) where T : WorldPickup
	{
		if (!PhotonNetwork.isMasterClient)
			return null;
		GameObject go = PhotonNetwork.InstantiateSceneObject(prefabPath, Vector3.zero, Quaternion.identity, 0, null);
		return go != null ? go.GetComponent<T>() : null;
	}

	protected virtual void Update()
	{
		bool crated = crateId != -1;
		if (rigidbody != null)
			rigidbody.isKinematic = crated || isHidden || !photonView.isMine;
		if (isHidden != wasHidden || crated != wasCrated)
		{
			if (isHidden)
			{
				Hide();
			}
			else
			{
				if (crated)
				{
					Hide();
					if (pickupTrigger != null)
						pickupTrigger.Enable();
				}
				else
				{
					Show();
				}
				transform.position = syncedPosition;
				transform.rotation = syncedRotation;
			}
			wasHidden = isHidden;
			wasCrated = crated;
		}
		else if (!isHidden && !photonView.isMine)
		{
			transform.position = Vector3.Lerp(transform.position, syncedPosition, 10f * Time.deltaTime);
			transform.rotation = Quaternion.Slerp(transform.rotation, syncedRotation, 10f * Time.deltaTime);
		}
		if (PhotonNetwork.isMasterClient && transform.position.y < -100f)
			isHidden = true;
	}

	protected void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			if (!isHidden && crateId == -1)
			{
				syncedPosition = transform.position;
				syncedRotation = transform.rotation;
			}
			stream.SendNext(isHidden);
			stream.SendNext(crateId);
			stream.SendNext(syncedPosition);
			stream.SendNext(syncedRotation);
		}
		else
		{
			isHidden = (bool)stream.ReceiveNext();
			crateId = (int)stream.ReceiveNext();
			syncedPosition = (Vector3)stream.ReceiveNext();
			syncedRotation = (Quaternion)stream.ReceiveNext();
		}
	}

	// Puts the pickup on the ground, visible (master client). With findWalkable the spot moves onto
	// the nearest walkable ground within 2 units, keeping its height.
	public virtual void Drop(Vector3 position, Quaternion rotation, bool findWalkable = true)
	{
		UnityEngine.AI.NavMeshHit hit;
		if (findWalkable && NavMeshHandler.SamplePosition(position, out hit, 2f, E_NAV_GROUP.SMALL))
			position = new Vector3(hit.position.x, position.y, hit.position.z);
		Uncrate();
		syncedPosition = position;
		syncedRotation = rotation;
		transform.position = position;
		transform.rotation = rotation;
		if (rigidbody != null)
			rigidbody.velocity = Vector3.zero;
		isHidden = false;
	}

	// On the master: sends the picker the RPC that gives it this pickup, which leaves the world
	// (and its crate). Each kind's [PunRPC] PickUp(int) calls this.
	protected void GiveTo(int pickerId, string rpc, params object[] args)
	{
		if (!PhotonNetwork.isMasterClient || (isHidden && crateId == -1))
			return;
		PhotonView pickerView = PhotonView.Find(pickerId);
		NetworkedPlayer picker;
		if (pickerView != null && NetworkedPlayer.TryGetFromPhotonView(pickerView, out picker) && picker != null)
		{
			picker.photonView.RPC(rpc, PhotonTargets.All, args);
			isHidden = true;
			Uncrate();
		}
	}

	// Leaves the crate the pickup was in, if any; the crate drops it from its contents.
	public void Uncrate()
	{
		crateId = -1;
	}

	public virtual void Hide()
	{
		SetVisible(false);
	}

	public void Show()
	{
		SetVisible(true);
	}

	void SetVisible(bool visible)
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
			if (r.GetComponentInParent<LaserPointer>() == null)
				r.enabled = visible;
		foreach (Collider c in GetComponentsInChildren<Collider>(true))
			if (c.GetComponentInParent<WorldPickupTrigger>() == null)
				c.enabled = visible;
		if (pickupTrigger == null)
			pickupTrigger = GetComponentInChildren<WorldPickupTrigger>();
		if (pickupTrigger != null)
		{
			if (visible)
				pickupTrigger.Enable();
			else
				pickupTrigger.Disable();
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
		return this;
	}

	public WorldDinosaur GetWorldDinosaur()
	{
		return null;
	}

	public void DisableShadows()
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
		{
			r.shadowCastingMode = ShadowCastingMode.Off;
			r.receiveShadows = false;
		}
	}

	public void MaximizeBoundsForAR()
	{
		Util.MaximizeBoundsForAR(gameObject);
	}

	// Offers the pickup to a player who came near (comparison slots on the HUD); kinds without a
	// HUD comparison leave it to the bots' own search.
	public virtual void RegisterWithPlayer(NetworkedPlayer player)
	{
	}

	public virtual void DeregisterWithPlayer(NetworkedPlayer player)
	{
	}

	// A pickup whose setup never arrived is withdrawn by its owner.
	public virtual void RecoverSetup()
	{
		if (photonView.isMine && !isSetUp)
			isHidden = true;
	}
}

/*
 * Networked ammo pickup whose type and amount are set on every client by the SetUp RPC. The master
 * creates pickups from a pool, handles pick-ups and places pickups in crates. The owner replays
 * the setup to late joiners or recovers a missing one. Update turns the isHidden and crated flags
 * into visibility, physics and position changes.
 */
using UnityEngine;

public class AmmoPickup : WorldPickup {
	[SerializeField] GameObject smgAmmo;
	[SerializeField] GameObject shotgunAmmo;
	[SerializeField] GameObject rifleAmmo;

	[HideInInspector] public Weapon.Type ammoType;
	[HideInInspector] public int ammoAmount;

	bool isCrated = false;
	bool wasCrated = false;

	public static AmmoPickup Create (Weapon.Type forGunType) {
		// Only the master client creates pickups. Everyone else gets null.
		if (!PhotonNetwork.isMasterClient) return null;
		AmmoPickup pickup = PickupPool.Instance.NewAmmoPickup();
		if (pickup != null) {
			pickup.photonView.RPC("SetUp", PhotonTargets.All, (int)forGunType, AmmoAmount(forGunType));
			pickup.isHidden = false;
		}
		return pickup;
	}
	/// <summary>
	/// The amount per weapon class is LIGHT 50, MEDIUM 4 and HEAVY 30. Any other type gives 0.
	/// </summary>
	public static int AmmoAmount (Weapon.Type forGunType) {
		switch (forGunType) {
			case Weapon.Type.LIGHT: return 50;
			case Weapon.Type.MEDIUM: return 4;
			case Weapon.Type.HEAVY: return 30;
		}
		return 0;
	}
	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
		if (photonView.isMine) {
			// A late joiner gets the existing setup sent only to them. If no setup ever happened,
			// the owner rolls an equally weighted type and sends it to all.
			if (isSetUp) {
				this.photonView.RPC("SetUp", newPlayer, (int)ammoType, ammoAmount);
			} else if (ServerSideSettings.CurrentSettings().lootSetupRecovery_onJoin) {
				Weapon.Type randType = Util.WeightedChoice<Weapon.Type>(
					new float[] {1f, 1f, 1f},
					Weapon.Type.LIGHT, Weapon.Type.MEDIUM, Weapon.Type.HEAVY
				);
				this.photonView.RPC("SetUp", PhotonTargets.All, (int)randType, AmmoAmount(randType));
			}
		}
	}

	[PunRPC] public void SetUp(int type, int amount) {
		ammoType = (Weapon.Type) type;
		ammoAmount = amount;
		// All three models are hidden first, so exactly one shows for a known type. An unknown
		// type shows none.
		smgAmmo.gameObject.SetActive(false);
		shotgunAmmo.gameObject.SetActive(false);
		rifleAmmo.gameObject.SetActive(false);
		switch (ammoType) {
			case Weapon.Type.LIGHT: smgAmmo.gameObject.SetActive(true); break;
			case Weapon.Type.MEDIUM: shotgunAmmo.gameObject.SetActive(true); break;
			case Weapon.Type.HEAVY: rifleAmmo.gameObject.SetActive(true); break;
		}

		if (isHidden) Hide();
		Arena.Current().RegisterAmmoPickup(this);
		isSetUp = true;

		foreach (MeshRenderer meshRenderer in GetComponentsInChildren<MeshRenderer>()) {
			meshRenderer.sharedMaterial = PrefabFactory.Instance.ItemMaterial(meshRenderer.sharedMaterial);
	    }

		DisableShadows();
		MaximizeBoundsForAR();
	}

	/// <summary>
	/// Only the master acts, and a hidden pickup is ignored. This stops the same pickup being
	/// handed out twice.
	/// </summary>
	[PunRPC] void PickUp (int pickerId) {
		if (!PhotonNetwork.isMasterClient) return;
		if (isHidden) return;

		PhotonView pickerView = PhotonView.Find(pickerId);
		NetworkedPlayer player;
		if (pickerView != null && NetworkedPlayer.TryGetFromPhotonView(pickerView, out player) && player != null) {
			// Every client receives the type, amount, pickup position and this view's ID. The
			// pickup then hides and leaves any crate.
			player.photonView.RPC("GiveAmmo", PhotonTargets.All, (int)ammoType, ammoAmount, transform.position, photonView.viewID);
			isHidden = true;
			Uncrate();
		}
	}

	public void Crate(int crateId, Vector3 position) {
		if (!PhotonNetwork.isMasterClient) return;

		PhotonView crateView = PhotonView.Find(crateId);
		if (crateView != null) {
			CratePickup cratePickup = crateView.GetComponent<CratePickup>();
			if (cratePickup != null) {
				// The pickup is offset up to 0.25 units on x and z from the crate position, so
				// several items in one crate do not overlap exactly.
				this.syncedPosition = position + Vector3.right * Random.Range(-0.25f, 0.25f) + Vector3.forward * Random.Range(-0.25f, 0.25f);
				this.syncedRotation = Quaternion.identity;
				transform.position = syncedPosition;
				transform.rotation = syncedRotation;
				isHidden = false;
				this.crateId = crateId;
			}
		}
	}

	protected override void Update () {
		// A crateId of -1 means not crated.
		isCrated = (crateId != -1);
		// Physics only runs for the owner while the pickup is uncrated and visible. On other
		// clients, or while crated, the body stays kinematic and the pose comes from the synced
		// values.
		if (!isCrated && !isHidden && photonView.isMine && rigidbody.isKinematic)	rigidbody.isKinematic = false;
		else if ((isCrated || !photonView.isMine) && !rigidbody.isKinematic) {
			rigidbody.isKinematic = true;
		}
		// Work is done only when isHidden or isCrated has changed since the last frame.
		if (isHidden != wasHidden || isCrated != wasCrated) {
			if (isHidden) Hide();
			else {
				if (!isCrated) Show();
				else {
					// A crated pickup hides its visuals but re-enables its trigger. It can then
					// still be collected at the crate's location.
					Hide();
					pickupTrigger.Enable();
				}
				transform.position = syncedPosition;
				transform.rotation = syncedRotation;
			}
			wasHidden = isHidden;
			wasCrated = isCrated;
		}

		if(PhotonNetwork.isMasterClient){
			// A pickup that falls below y = -100 is hidden by the master.
			if(transform.position.y < -100f){
				isHidden = true;
			}
		}
	}

	/// <summary>
	/// This is the same random equal-weight setup as on join. It runs only for the owner and only
	/// if SetUp never happened.
	/// </summary>
	public override void RecoverSetup () {
		if (photonView.isMine && !isSetUp) {
			Weapon.Type randType = Util.WeightedChoice<Weapon.Type>(
				new float[] {1f, 1f, 1f},
				Weapon.Type.LIGHT, Weapon.Type.MEDIUM, Weapon.Type.HEAVY
			);
			this.photonView.RPC("SetUp", PhotonTargets.All, (int)randType, AmmoAmount(randType));	
		}
	}
}

/*
 * Keeps the arena's shared state for a networked match: lookup tables from colliders to the
 * pickups that own them, a mapping between a normalized (0..1, 0..1) floor grid and world space,
 * and loot spawning driven by the server settings' weighted drop rates. Pickups register their
 * child colliders here, so physics hits can be resolved back to a pickup through the static
 * dictionaries. Drop, crate and dismount requests arrive as Photon RPCs and act only on the master
 * client, which finds the target by its PhotonView id. The static tables outlive any one Arena and
 * are emptied only by PurgeColliderDictionaries.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public partial class Arena : Photon.PunBehaviour
{
	/// <summary>
	/// Outer key is the segment (0..19) from GetSegmentKey and inner key is the collider.
	/// Registration and lookup must use the same key function, or a registered collider would be
	/// searched for in the wrong segment.
	/// </summary>
	static Dictionary<int, Dictionary<Collider, IWorldPickup>> worldPickupColliderDictionary = new Dictionary<int, Dictionary<Collider, IWorldPickup>>();
	/// <summary>
	/// Typed tables sit beside the segmented one; a collider registered by a Register*Pickup method
	/// goes into both. Of these, only the ammo table has a getter in this class.
	/// </summary>
	static Dictionary<Collider, WeaponPickup> gunPickupColliderDictionary = new Dictionary<Collider, WeaponPickup>();
	static Dictionary<Collider, ClothingPickup> clothingPickupColliderDictionary = new Dictionary<Collider, ClothingPickup>();
	static Dictionary<Collider, AmmoPickup> ammoPickupColliderDictionary = new Dictionary<Collider, AmmoPickup>();
	static Dictionary<Collider, HealthPickup> healthPickupColliderDictionary = new Dictionary<Collider, HealthPickup>();
	static Dictionary<Collider, GrenadePickup> grenadePickupColliderDictionary = new Dictionary<Collider, GrenadePickup>();
	static Dictionary<Collider, CratePickup> cratePickupColliderDictionary = new Dictionary<Collider, CratePickup>();

	/// <summary>
	/// Clears every static collider table but not the per-instance pickup lists, which belong to
	/// the Arena object.
	/// </summary>
	public static void PurgeColliderDictionaries()
	{
		worldPickupColliderDictionary.Clear();
		gunPickupColliderDictionary.Clear();
		clothingPickupColliderDictionary.Clear();
		ammoPickupColliderDictionary.Clear();
		healthPickupColliderDictionary.Clear();
		grenadePickupColliderDictionary.Clear();
		cratePickupColliderDictionary.Clear();
	}

	/// <summary>
	/// Instance IDs can be negative, so the absolute value is taken before the modulo to keep the
	/// key in 0..19. Example: an ID of -4623 gives 4623, and 4623 % 20 = 3.
	/// </summary>
	static int GetSegmentKey(UnityEngine.Object o)
	{
		return Mathf.Abs(o.GetInstanceID()) % 20;
	}

	/// <summary>
	/// Creates the segment's inner dictionary on first use. If a collider is already present, the
	/// first pickup registered for it is kept and later ones are silently ignored.
	/// </summary>
	void RegisterIWorldPickupCollider(Collider c, IWorldPickup p)
	{
		int segmentKey = GetSegmentKey(c);
		if(!worldPickupColliderDictionary.ContainsKey(segmentKey))
		{
			worldPickupColliderDictionary.Add(segmentKey, new Dictionary<Collider, IWorldPickup>());
		}
		if(!worldPickupColliderDictionary[segmentKey].ContainsKey(c))
		{
			worldPickupColliderDictionary[segmentKey].Add(c, p);
		}
	}

	/// <summary>
	/// p is set to null first so the out value is defined even when the segment was never created;
	/// otherwise the inner TryGetValue sets it.
	/// </summary>
	public static bool TryGetIWorldPickupFromCollider(Collider c, out IWorldPickup p)
	{
		int segmentKey = GetSegmentKey(c);
		p = null;
		if(!worldPickupColliderDictionary.ContainsKey(segmentKey))
		{
			return false;
		}
		return worldPickupColliderDictionary[segmentKey].TryGetValue(c, out p);
	}

	public static bool TryGetAmmoPickupFromCollider(Collider c, out AmmoPickup p)
	{
		return ammoPickupColliderDictionary.TryGetValue(c, out p);
	}

	#region 	AREA MASKS
	const int outdoorMask = 47504;
	const int indoorMask = 214624;
	#endregion

	#region 	CURRENT ARENA SETUP & GETTERS

	/// <summary>
	/// Holds the most recently awoken Arena; a second Arena's Awake replaces the first.
	/// </summary>
	static Arena currentArena;

	/// <summary>
	/// Also pushes this arena's default footstep surface into FootstepZone's static field. The
	/// background colour is applied only when a camera tagged as main exists.
	/// </summary>
	void Awake ()
    {
		currentArena = this;

		FootstepZone.defaultSurface = defaultSurface;

		if(Camera.main != null)
		{
			Camera.main.backgroundColor = clearColor;		
		}
	}

	[SerializeField]
	SurfaceType defaultSurface;

	[SerializeField]
	Color clearColor;

	[SerializeField]
	AIWanderLoop aiWanderLoop;

	/// <summary>
	/// Creation of the networked player is left to the caller rather than done in Awake, so it
	/// happens only when Initialize is called.
	/// </summary>
	public void Initialize()
    {
        NetworkedPlayer.Create();
	}
	
    /// <summary>
    /// Returns null until some Arena has run Awake.
    /// </summary>
    public static Arena Current()
    {
        return currentArena;
    }

	public AIWanderLoop AiWanderLoop()
	{
		return aiWanderLoop;
	}

	#endregion

	#region 	POSITION CALCULATIONS

	/// <summary>
	/// The three transforms span the arena rectangle: origin is the (0,0) corner, right marks x = 1
	/// and forward marks y = 1.
	/// </summary>
	[SerializeField]
	public Transform origin, right, forward;

	/// <summary>
	/// Cached lazily by WorldPositionToNormalizedPosition; zero means not yet computed. Once set,
	/// they are never refreshed, so later moves of the corner transforms are not seen by that
	/// method.
	/// </summary>
	float width, depth;
	Vector3 originToRight = Vector3.zero, originToForward = Vector3.zero;

	/// <summary>
	/// Lerp from zero to an edge vector is that edge scaled by t, with t clamped to 0..1 by
	/// Vector3.Lerp. Example: (0.5, 0.25) gives origin plus half the right edge plus a quarter of
	/// the forward edge, heights included.
	/// </summary>
	public Vector3 NormalizedPositionToWorldPosition(Vector2 normalizedPosition)
	{
		return origin.position + Vector3.Lerp(Vector3.zero, right.position - origin.position, normalizedPosition.x)
							   + Vector3.Lerp(Vector3.zero, forward.position - origin.position, normalizedPosition.y);
	}

	/// <summary>
	/// Flattens the point's height, then divides the length of its projection onto each edge by
	/// that edge's length. Example: a right edge 100 long and a point 30 along it give x = 0.3. The
	/// result is built as a Vector3 with z = 0 and converted to Vector2 on return.
	/// </summary>
	public Vector2 WorldPositionToNormalizedPosition(Vector3 worldPosition)
	{
		Vector3 originRelativePosition = worldPosition - origin.position;
		originRelativePosition.y = 0;

		if(originToRight == Vector3.zero)
		{
			originToRight = right.transform.position - origin.transform.position;
		}
		if (originToForward == Vector3.zero)
		{
			originToForward = forward.transform.position - origin.transform.position;
		}
		if(width == 0)
		{
			width = originToRight.magnitude;
		}
		if(depth == 0)
		{
			depth = originToForward.magnitude;
		}

		var x = Vector3.Project(originRelativePosition, originToRight).magnitude/width;
		var y = Vector3.Project(originRelativePosition, originToForward).magnitude/depth;

		return new Vector3(x, y);
	}

	#endregion

	#region 	FUN STUFF

	/// <summary>
	/// Indexed by SpawnAreaLoot; the valid range is 0..Length-1.
	/// </summary>
	[SerializeField]
	public LootArea[] lootAreas;

	/// <summary>
	/// Returns false for an out-of-range index without spawning. The category is a weighted roll in
	/// which each drop rate lines up by position with the LootType in the second array.
	/// </summary>
	public bool SpawnAreaLoot(int index)
	{
		if (index < 0 || index >= lootAreas.Length) return false;
		lootAreas[index].SpawnLoot(
			Util.WeightedChoice<LootArea.LootType>(
				new float[] {
					ServerSideSettings.CurrentSettings().weaponDropRate,
					ServerSideSettings.CurrentSettings().clothingDropRate,
					ServerSideSettings.CurrentSettings().consumableDropRate },
				new LootArea.LootType[] {
					LootArea.LootType.WEAPONS, 
					LootArea.LootType.CLOTHING,
					LootArea.LootType.CONSUMABLES
				}));
		return true;
	}

	/// <summary>
	/// Rolls rarity and category independently, so rarity only matters when weapons or clothing
	/// come up. Each item lands at a random normalized spot snapped to walkable ground for the
	/// SMALL nav group and raised 0.5 units. Weapons are flipped upside down half the time (integer
	/// Random.Range(0, 2) yields 0 or 1) and then given a random yaw of 0..359 degrees.
	/// </summary>
	public void SpawnExtraLoot()
	{
		var rarity = Util.WeightedChoice<Rarity>(
			new float[] {
				ServerSideSettings.CurrentSettings().extra_commonDropRate,
				ServerSideSettings.CurrentSettings().extra_uncommonDropRate,
				ServerSideSettings.CurrentSettings().extra_rareDropRate },
			new Rarity[] {	
				Rarity.COMMON, 
				Rarity.UNCOMMON,
				Rarity.RARE
			});
		switch(Util.WeightedChoice<LootArea.LootType>(
			new float[] {
				ServerSideSettings.CurrentSettings().extra_weaponDropRate,
				ServerSideSettings.CurrentSettings().extra_clothingDropRate,
				ServerSideSettings.CurrentSettings().extra_consumableDropRate },
			new LootArea.LootType[] {
				LootArea.LootType.WEAPONS, 
				LootArea.LootType.CLOTHING,
				LootArea.LootType.CONSUMABLES
			}))
		{
		case LootArea.LootType.WEAPONS:
			var weapon = WeaponPickup.CreateRandom(rarity);
			// Only receives the out value; being declared in this switch section, it is still in
			// scope for the later cases.
			Vector2 result;
			if(weapon != null)
				weapon.Drop(NormalizedPositionToWalkablePosition(new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f)), out result, E_NAV_GROUP.SMALL) + Vector3.up * 0.5f,
								(UnityEngine.Random.Range(0, 2) == 0 ? Quaternion.Euler(Vector3.forward*180) : Quaternion.identity) * Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0, 360)));
			break;
		case LootArea.LootType.CLOTHING:
			var clothing = ClothingPickup.CreateRandom(rarity);
			if(clothing != null)
				clothing.Drop(NormalizedPositionToWalkablePosition(new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f)), out result, E_NAV_GROUP.SMALL) + Vector3.up * 0.5f,
								Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0, 360)));
			break;
		case LootArea.LootType.CONSUMABLES:
				// 0 means ammo and 1 means health, matching the weights ammoDropRate and
				// healthDropRate.
				var consumable_roll = Util.WeightedChoice<int>(
				new float[] {
					ServerSideSettings.CurrentSettings().ammoDropRate,
					ServerSideSettings.CurrentSettings().healthDropRate },
				new int[] {
					0, 
					1
				});
				switch(consumable_roll) {
				case 0:
					// The smg, shotgun and rifle rates weight LIGHT, MEDIUM and HEAVY ammo
					// respectively.
					var ammoType = Util.WeightedChoice<Weapon.Type>(
						new float[] {
							ServerSideSettings.CurrentSettings().smgDropRate,
							ServerSideSettings.CurrentSettings().shotgunDropRate,
							ServerSideSettings.CurrentSettings().rifleDropRate },
						new Weapon.Type[] {
							Weapon.Type.LIGHT, 
							Weapon.Type.MEDIUM,
							Weapon.Type.HEAVY
						});
					var ammo = AmmoPickup.Create(ammoType);
					if(ammo != null)
						ammo.Drop(NormalizedPositionToWalkablePosition(new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f)), out result, E_NAV_GROUP.SMALL) + Vector3.up * 0.5f,
								Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0, 360)));
					break;
				case 1:
					var health = HealthPickup.Create();
					if(health != null)
						health.Drop(NormalizedPositionToWalkablePosition(new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f)), out result, E_NAV_GROUP.SMALL) + Vector3.up * 0.5f,
								Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0, 360)));
					break;
				}
			break;
		}
	}

	/// <summary>
	/// Uses the same rarity and consumable rolls as SpawnExtraLoot, but the caller supplies the
	/// category and the position. The position is used as given (only raised 0.5 units), without
	/// snapping to walkable ground.
	/// </summary>
	public void SpawnOneLoot(LootArea.LootType type, Vector3 pos)
	{
		var rarity = Util.WeightedChoice<Rarity>(
			new float[] {
				ServerSideSettings.CurrentSettings().extra_commonDropRate,
				ServerSideSettings.CurrentSettings().extra_uncommonDropRate,
				ServerSideSettings.CurrentSettings().extra_rareDropRate },
			new Rarity[] {	
				Rarity.COMMON, 
				Rarity.UNCOMMON,
				Rarity.RARE
			});
		switch(type)
		{
		case LootArea.LootType.WEAPONS:
			var weapon = WeaponPickup.CreateRandom(rarity);
			if(weapon != null)
				weapon.Drop(pos + Vector3.up * 0.5f,
								(UnityEngine.Random.Range(0, 2) == 0 ? Quaternion.Euler(Vector3.forward*180) : Quaternion.identity) * Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0, 360)));
			break;
		case LootArea.LootType.CLOTHING:
			var clothing = ClothingPickup.CreateRandom(rarity);
			if(clothing != null)
				clothing.Drop(pos + Vector3.up * 0.5f, Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0, 360)));
			break;
		case LootArea.LootType.CONSUMABLES:
				var consumable_roll = Util.WeightedChoice<int>(
				new float[] {
					ServerSideSettings.CurrentSettings().ammoDropRate,
					ServerSideSettings.CurrentSettings().healthDropRate },
				new int[] {
					0, 
					1
				});
				switch(consumable_roll) {
				case 0:
					var ammoType = Util.WeightedChoice<Weapon.Type>(
						new float[] {
							ServerSideSettings.CurrentSettings().smgDropRate,
							ServerSideSettings.CurrentSettings().shotgunDropRate,
							ServerSideSettings.CurrentSettings().rifleDropRate },
						new Weapon.Type[] {
							Weapon.Type.LIGHT, 
							Weapon.Type.MEDIUM,
							Weapon.Type.HEAVY
						});
					var ammo = AmmoPickup.Create(ammoType);
					if(ammo != null)
						ammo.Drop(pos + Vector3.up * 0.5f, Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0, 360)));
					break;
				case 1:
					var health = HealthPickup.Create();
					if(health != null)
						health.Drop(pos + Vector3.up * 0.5f, Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0, 360)));
					break;
				}
			break;
		}
	}

	const int worldDictSegmentation = 10;

	#endregion

	#region 	PICKUP REGISTRATION

	/// <summary>
	/// Calls CreateDefault numGuns times; zero or a negative count creates nothing.
	/// </summary>
	public void MakeDefaultGunPickups(int numGuns)
	{
		for(var i = 0; i < numGuns; ++i)
		{
			WeaponPickup.CreateDefault();
		}
	}

	/// <summary>
	/// Default guns are kept in their own list but share the gun collider table, so a collider hit
	/// resolves the same way for default and spawned guns.
	/// </summary>
	public void RegisterDefaultGunPickup(WeaponPickup gunPickup)
	{
		defaultGunPickups.Add(gunPickup);

		foreach (Collider c in gunPickup.GetComponentsInChildren<Collider>())
		{
			RegisterIWorldPickupCollider(c, gunPickup);
			if (!gunPickupColliderDictionary.ContainsKey(c))
			{
				gunPickupColliderDictionary.Add(c, gunPickup);
			}
		}
	}

	/// <summary>
	/// Searched by DropGunPickup after gunPickups.
	/// </summary>
	List<WeaponPickup> defaultGunPickups = new List<WeaponPickup>();

	public void RegisterGunPickup(WeaponPickup gunPickup)
	{
		gunPickups.Add(gunPickup);

		foreach (Collider c in gunPickup.GetComponentsInChildren<Collider>())
		{
			RegisterIWorldPickupCollider(c, gunPickup);
			if (!gunPickupColliderDictionary.ContainsKey(c))
			{
				gunPickupColliderDictionary.Add(c, gunPickup);
			}
		}
	}

	/// <summary>
	/// Dinosaurs go only into the segmented table; no typed table or list is kept, so DismountDino
	/// finds them through PhotonView.Find instead.
	/// </summary>
	public void RegisterWorldDinosaur(WorldDinosaur worldDinosaur)
	{
		foreach (Collider c in worldDinosaur.GetComponentsInChildren<Collider>())
		{
			RegisterIWorldPickupCollider(c, worldDinosaur);
		}
	}

	/// <summary>
	/// Each pickup list below is scanned linearly by viewID in the matching RPC handler.
	/// </summary>
	List<WeaponPickup> gunPickups = new List<WeaponPickup>();

	public void RegisterClothingPickup(ClothingPickup clothingPickup)
	{
		clothingPickups.Add(clothingPickup);

		foreach (Collider c in clothingPickup.GetComponentsInChildren<Collider>())
		{
			RegisterIWorldPickupCollider(c, clothingPickup);
			if (!clothingPickupColliderDictionary.ContainsKey(c))
			{
				clothingPickupColliderDictionary.Add(c, clothingPickup);
			}
		}
	}

	List<ClothingPickup> clothingPickups = new List<ClothingPickup>();

	public void RegisterAmmoPickup(AmmoPickup ammoPickup)
	{
		ammoPickups.Add(ammoPickup);

		foreach (Collider c in ammoPickup.GetComponentsInChildren<Collider>())
		{
			RegisterIWorldPickupCollider(c, ammoPickup);
			if (!ammoPickupColliderDictionary.ContainsKey(c))
			{
				ammoPickupColliderDictionary.Add(c, ammoPickup);
			}
		}
	}

	List<AmmoPickup> ammoPickups = new List<AmmoPickup>();

	public void RegisterHealthPickup(HealthPickup healthPickup)
	{
		healthPickups.Add(healthPickup);

		foreach (Collider c in healthPickup.GetComponentsInChildren<Collider>())
		{
			RegisterIWorldPickupCollider(c, healthPickup);
			if (!healthPickupColliderDictionary.ContainsKey(c))
			{
				healthPickupColliderDictionary.Add(c, healthPickup);
			}
		}
	}

	List<HealthPickup> healthPickups = new List<HealthPickup>();

	public void RegisterGrenadePickup(GrenadePickup grenadePickup)
	{
		grenadePickups.Add(grenadePickup);

		foreach (Collider c in grenadePickup.GetComponentsInChildren<Collider>())
		{
			RegisterIWorldPickupCollider(c, grenadePickup);
			if (!grenadePickupColliderDictionary.ContainsKey(c))
			{
				grenadePickupColliderDictionary.Add(c, grenadePickup);
			}
		}
	}

	List<GrenadePickup> grenadePickups = new List<GrenadePickup>();

	public void RegisterCratePickup(CratePickup cratePickup)
	{
		cratePickups.Add(cratePickup);

		foreach (Collider c in cratePickup.GetComponentsInChildren<Collider>())
		{
			RegisterIWorldPickupCollider(c, cratePickup);
			if (!cratePickupColliderDictionary.ContainsKey(c))
			{
				cratePickupColliderDictionary.Add(c, cratePickup);
			}
		}
	}

	List<CratePickup> cratePickups = new List<CratePickup>();

	#endregion

	#region Networked Client-Server-Client Execution

	/// <summary>
	/// Acts only on the master client, and only on a hidden pickup whose view id matches; the first
	/// match is dropped and the search stops. Negative ids are rejected before any scan. Spawned
	/// guns are searched before default guns.
	/// </summary>
	[PunRPC]
	protected void DropGunPickup(Vector3 position, Quaternion orientation, int pickupId)
	{
		if (!PhotonNetwork.isMasterClient) return;
		if (pickupId < 0) return;
		foreach(var pickup in gunPickups)
		{
			if(pickup.IsHidden() && pickup.photonView.viewID == pickupId)
			{
				pickup.Drop(position, orientation);
				return;
			}
		}
		foreach(var pickup in defaultGunPickups)
		{
			if(pickup.IsHidden() && pickup.photonView.viewID == pickupId)
			{
				pickup.Drop(position, orientation);
				return;
			}
		}
	}

	[PunRPC]
	protected void DropClothingPickup(Vector3 position, Quaternion orientation, int pickupId)
	{
		if (!PhotonNetwork.isMasterClient) return;
		foreach(var pickup in clothingPickups)
		{
			if(pickup.IsHidden() && pickup.photonView.viewID == pickupId)
			{
				pickup.Drop(position, orientation);
				return;
			}
		}
	}

	[PunRPC]
	protected void DropAmmoPickup(Vector3 position, Quaternion orientation, int pickupId)
	{
		if (!PhotonNetwork.isMasterClient) return;
		foreach(var pickup in ammoPickups)
		{
			if(pickup.IsHidden() && pickup.photonView.viewID == pickupId)
			{
				pickup.Drop(position, orientation);
				return;
			}
		}
	}


	/// <summary>
	/// Finds the dinosaur through its PhotonView rather than a list, and passes the carried health
	/// on to Drop. A missing view or component does nothing.
	/// </summary>
	[PunRPC]
	protected void DismountDino(Vector3 position, Quaternion orientation, int dinoId, float health)
	{
		if (!PhotonNetwork.isMasterClient) return;
		var targetView = PhotonView.Find(dinoId);
		if(targetView != null)
		{
			var targetDino = targetView.GetComponent<WorldDinosaur>();
			if (targetDino != null)
			{
				targetDino.Drop(position, orientation, health);
				return;
			}
		}
	}

	/// <summary>
	/// Looks for a hidden ammo pickup by view id and hands it the crate id and position.
	/// </summary>
	[PunRPC]
	protected void CrateAmmoPickup(int pickupId, int crateId, Vector3 position)
	{
		if (!PhotonNetwork.isMasterClient) return;
		foreach(var pickup in ammoPickups)
		{
			if(pickup.IsHidden() && pickup.photonView.viewID == pickupId)
			{
				pickup.Crate(crateId, position);
				return;
			}
		}
	}

	[PunRPC]
	protected void DropHealthPickup(Vector3 position, Quaternion orientation, int pickupId)
	{
		if (!PhotonNetwork.isMasterClient) return;
		foreach(var pickup in healthPickups)
		{
			if(pickup.IsHidden() && pickup.photonView.viewID == pickupId)
			{
				pickup.Drop(position, orientation);
				return;
			}
		}
	}

	[PunRPC]
	protected void DropGrenadePickup(Vector3 position, Quaternion orientation, int pickupId)
	{
		if (!PhotonNetwork.isMasterClient) return;
		foreach(var pickup in grenadePickups)
		{
			if(pickup.IsHidden() && pickup.photonView.viewID == pickupId)
			{
				pickup.Drop(position, orientation);
				return;
			}
		}
	}

	[PunRPC]
	protected void DropCratePickup(Vector3 position, Quaternion orientation, int pickupId)
	{
		if (!PhotonNetwork.isMasterClient) return;
		foreach(var pickup in cratePickups)
		{
			if(pickup.IsHidden() && pickup.photonView.viewID == pickupId)
			{
				pickup.Drop(position, orientation);
				return;
			}
		}
	}

	[PunRPC]
	protected void DoGrenadeEffect(Vector3 position)
	{
	}

	[PunRPC]
	protected void DoGrenadeSplash(Vector3 position)
	{
	}

	/// <summary>
	/// Must be started with StartCoroutine; it waits waitTime seconds before returning the object
	/// to the pool.
	/// </summary>
	IEnumerator WaitThenDestroyPooled(GameObject pooledObject, float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		ObjectPoolManager.DestroyPooled(pooledObject);
	}

	[PunRPC]
	protected void GiveBonusGun(string descriptorJson, int recipientId, PhotonMessageInfo info)
	{
		if (!PhotonNetwork.isMasterClient) return;
		// Only the recipient's own client may ask for its bonus gun.
		var recipient = PhotonView.Find(recipientId);
		// Compares the view's owner with the actor who sent the RPC; an unknown view id is
		// rejected too.
		if (recipient == null || recipient.ownerId != info.sender.ID) return;
		var descriptor = JsonUtility.FromJson<Weapon.WeaponDescriptor>(descriptorJson);
		if(descriptor != null)
		{
			// Marks the rebuilt descriptor as a reward before the pickup is created from it.
			descriptor.isReward = true;
			Vector2 result;
			var gunObject = WeaponPickup.CreateFromDescriptor(descriptor);
			gunObject.Drop(NormalizedPositionToWalkablePosition(new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f)), out result, E_NAV_GROUP.SMALL) + Vector3.up * 0.5f,
				(UnityEngine.Random.Range(0, 2) == 0 ? Quaternion.Euler(Vector3.forward*180) : Quaternion.identity) * Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0, 360)));
			// Drops the gun at a random walkable spot first, then asks the master client, which is
			// this one, to run PickUp for the recipient.
			gunObject.photonView.RPC("PickUp", PhotonTargets.MasterClient, recipientId);
		}
	}

	/// <summary>
	/// The crate is dropped at a random walkable spot and then hidden at once. Every client is then
	/// told, through the recipient's view, the id of the new crate. An unknown recipient id spawns
	/// nothing.
	/// </summary>
	[PunRPC]
	protected void MakeCrate(int recipientId)
	{
		if (!PhotonNetwork.isMasterClient) return;
		var targetView = PhotonView.Find(recipientId);
		if(targetView == null) 
		{
			return;
		}
		Vector2 result;
		var crate = CratePickup.Create();
		crate.Drop(NormalizedPositionToWalkablePosition(new Vector2(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f)), out result, E_NAV_GROUP.SMALL) + Vector3.up * 0.5f, Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0, 360)));
		crate.Hide();
		targetView.RPC("RegisterCrate", PhotonTargets.All, crate.photonView.viewID);
	}

	#endregion
	#region test reachability

	/// <summary>
	/// Samples a 151 by 151 grid (0..150 inclusive on each axis, 22801 points), snaps each point to
	/// walkable ground and paths it to the arena centre. Each point gets an X whose arms reach 0.5
	/// units either way on x and z: green for a complete path, red for a failed or partial one,
	/// each drawn for 500 seconds.
	/// </summary>
	public void TestReachability()
	{
		Vector3 end = NormalizedPositionToWorldPosition(new Vector2(0.5f, 0.5f));
		Vector3 start;
		var path = new UnityEngine.AI.NavMeshPath();
		Vector2 _;
		float itemSize = .5f;
		for(int x = 0; x <= 150; ++x)
		{
			for(int z = 0; z <= 150; ++z)
			{
				start = NormalizedPositionToWalkablePosition(new Vector2((float)x/150, (float)z/150), out _, E_NAV_GROUP.SMALL);
				if (!NavMeshHandler.CalculatePath(start, end, E_NAV_GROUP.SMALL, path))
				{
					Debug.DrawLine(start + (Vector3.left + Vector3.back) * itemSize, start + (Vector3.right + Vector3.forward) * itemSize, Color.red, 500);
					Debug.DrawLine(start + (Vector3.left + Vector3.forward) * itemSize, start + (Vector3.right + Vector3.back) * itemSize, Color.red, 500);
				} else
				{
						Debug.DrawLine(start + (Vector3.left + Vector3.back) * itemSize, start + (Vector3.right + Vector3.forward) * itemSize, (path.status == NavMeshPathStatus.PathComplete ? Color.green: Color.red) , 500);
						Debug.DrawLine(start + (Vector3.left + Vector3.forward) * itemSize, start + (Vector3.right + Vector3.back) * itemSize, (path.status == NavMeshPathStatus.PathComplete ? Color.green: Color.red), 500);
				}
			}
		}
	}

	#endregion
}

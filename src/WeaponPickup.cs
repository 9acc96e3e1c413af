/*
 * Keeps one weapon in the world as a networked pickup. The weapon is described by a descriptor
 * that the master client creates and sends to everyone as JSON through the SetUp RPC. Each client
 * rebuilds the weapon model from that descriptor, centers it on the pickup and gives it convex
 * colliders. The owning client resends the setup to players who join, or makes a new one if no
 * setup ever arrived, and may scatter ammo nearby. Picking up goes through the master, which tells
 * the picker to equip the same descriptor and then hides this pickup.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class WeaponPickup : WorldPickup
{
    /// <summary>
    /// SetUp parents the weapon model to this holder, then moves the holder so that the model's
    /// combined render bounds sit centered on the pickup.
    /// </summary>
    [SerializeField]
    Transform gunParent;

    /// <summary>
    /// Only the master client creates pickups, and every other client gets null. If the pool
    /// returns null, no RPC is sent. The default descriptor goes out with the default flag set, so
    /// each client registers it as a default gun pickup, and the pickup starts hidden.
    /// </summary>
    public static WeaponPickup CreateDefault()
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return null;
        }

        WeaponPickup newPickup = PickupPool.Instance.NewWeaponPickup();
        if (newPickup != null)
        {
            newPickup.photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(Weapon.defaultDescriptor), true);
            newPickup.isHidden = true;
        }

        return newPickup;
    }

    /// <summary>
    /// Follows the same flow as CreateDefault, but sends the caller's descriptor as a visible,
    /// non-default gun.
    /// </summary>
    public static WeaponPickup CreateFromDescriptor(Weapon.WeaponDescriptor descriptor)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return null;
        }

        WeaponPickup newPickup = PickupPool.Instance.NewWeaponPickup();
        if (newPickup != null)
        {
            newPickup.photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(descriptor), false);
            newPickup.isHidden = false;
        }

        return newPickup;
    }

    /// <summary>
    /// Builds a temporary weapon from a prefab of the requested rarity only to get its descriptor.
    /// It sends that descriptor, then recycles the temporary weapon whether or not the pool
    /// supplied a pickup. The default COUNT value is passed to the factory unchanged.
    /// </summary>
    public static WeaponPickup CreateRandom(Rarity ofRarity = Rarity.COUNT)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return null;
        }

        GameObject prefab = PrefabFactory.Instance.CreateWeaponPrefab(ofRarity);
        Weapon genGun = prefab.GetComponent<Weapon>();
        genGun.Generate();

        WeaponPickup newPickup = PickupPool.Instance.NewWeaponPickup();
        if (newPickup != null)
        {
            newPickup.photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(genGun.descriptor), false);
            newPickup.isHidden = false;
        }

        genGun.Recycle();
        return newPickup;
    }

    /// <summary>
    /// Works like CreateRandom, except the prefab id comes from the factory's random light prefab
    /// choice instead of from a rarity.
    /// </summary>
    public static WeaponPickup CreateLight()
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return null;
        }

        GameObject prefab = PrefabFactory.Instance.CreateWeaponPrefab(PrefabFactory.Instance.RandomLightPrefabId());
        Weapon genGun = prefab.GetComponent<Weapon>();
        genGun.Generate();

        WeaponPickup newPickup = PickupPool.Instance.NewWeaponPickup();
        if (newPickup != null)
        {
            newPickup.photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(genGun.descriptor), false);
            newPickup.isHidden = false;
        }

        genGun.Recycle();
        return newPickup;
    }

    /// <summary>
    /// Runs on every client, but only the view's owner does anything. A pickup that is already set
    /// up sends its stored descriptor and default flag to the new player alone. A pickup that never
    /// got a setup is regenerated when the server setting allows it, and the new descriptor goes to
    /// all players, because none of them has one.
    /// </summary>
    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if (photonView.isMine)
        {
            // Send our setup to new entrants
            if (isSetUp)
            {
                photonView.RPC("SetUp", newPlayer, JsonUtility.ToJson(gunDescriptor), isDefaultGun);
            }
            else
            {
                if (ServerSideSettings.CurrentSettings().lootSetupRecovery_onJoin)
                {
                    // Rarity is chosen from COMMON, UNCOMMON and RARE with weights 4, 2 and 1. The
                    // generated weapon only supplies a descriptor and a type, and it is recycled
                    // at the end.
                    GameObject prefab = PrefabFactory.Instance.CreateWeaponPrefab(
                        Util.WeightedChoice<Rarity>( // good guns are rarer
                            new[]
                            {
                                4f,
                                2f,
                                1f,
                            },
                            new[]
                            {
                                Rarity.COMMON,
                                Rarity.UNCOMMON,
                                Rarity.RARE
                            }
                        )
                    );
                    Weapon genGun = prefab.GetComponent<Weapon>();
                    genGun.Generate();
                    photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(genGun.descriptor), false);
                    
                    // If they didn't also spawn with a gun
                    if (!isHidden && ServerSideSettings.CurrentSettings().ammoRecovery && genGun.type != Weapon.Type.MELEE)
                    {
                        // Check if there are already some loose rounds around first

                        bool noAmmoNearby = true;
                        // Any collider on the WorldModels layer within 1.5 units whose parent
                        // chain holds an AmmoPickup counts as nearby ammo. A single hit is enough
                        // to skip spawning more.
                        Collider[] cols = Physics.OverlapSphere(transform.position,1.5f, 1 << LayerMask.NameToLayer("WorldModels"));
                        for(int i = 0; i < cols.Length; i++)
                        {
                            AmmoPickup a = cols[i].GetComponentInParent<AmmoPickup>();
                            if(a != null)
                            {
                                noAmmoNearby = false;
                                break;
                            }
                        }

                        if(noAmmoNearby)
                        {
                            // Spawns 0, 1 or 2 ammo pickups, with weights 1, 4 and 1.
                            int numToSpawn = Util.WeightedChoice<int>(
                                new[] {
                                    1f,
                                    4f,
                                    1f
                                },
                                new[] {
                                    0,
                                    1,
                                    2
                                }
                            );

                            UnityEngine.AI.NavMeshHit hitInfo;
                            // Each ammo pickup gets a random direction and a distance of 0.7 to
                            // 1.5 units. NavMesh.Raycast returns true when the straight path from
                            // the pickup to that point is cut off on the navmesh, and such spots
                            // are skipped. Otherwise the ammo is dropped 0.25 units above the
                            // point with a random yaw.
                            for (int i = 0; i < numToSpawn; i++)
                            {
                                // Aim it at roughly where they'd be (mobiles with slow collider, etc)
                                Vector3 pos = transform.position + (Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * Vector3.forward) * UnityEngine.Random.Range(0.7f, 1.5f);
                                AmmoPickup ammoPickup = AmmoPickup.Create(genGun.type);
                                if (UnityEngine.AI.NavMesh.Raycast(transform.position, pos, out hitInfo, -1))
                                {
                                    continue;
                                }
                                ammoPickup.Drop(pos + Vector3.up * 0.25f, Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0f, 360f)), false);
                            }
                        }
                    }

                    genGun.Recycle();
                }
            }
        }
    }

    #region RPCs

    /// <summary>
    /// Holds the descriptor that SetUp applied last, with its worldCounterpartId set to this
    /// pickup's view id. This is the descriptor resent to new players and given to whoever picks
    /// the pickup up.
    /// </summary>
    [HideInInspector]
    public Weapon.WeaponDescriptor gunDescriptor;
    /// <summary>
    /// Stored so that OnPhotonPlayerConnected can resend the same default flag.
    /// </summary>
    bool isDefaultGun = false;
    /// <summary>
    /// Runs on every client that receives the RPC. If the JSON decodes, the descriptor is stored
    /// and a weapon is built from it. If building fails, the old model stays. Whatever the decode
    /// result, the method still stops lasers and particles, registers the pickup with the current
    /// arena and marks it set up.
    /// </summary>
    [PunRPC]
    public void SetUp(string descriptorJson, bool isDefaultGun)
    {
        this.isDefaultGun = isDefaultGun;

        // Get the gun descriptor
        Weapon.WeaponDescriptor decodedDescriptor = JsonUtility.FromJson<Weapon.WeaponDescriptor>(descriptorJson);
        if (decodedDescriptor != null)
        {
            gunDescriptor = decodedDescriptor;
            gunDescriptor.worldCounterpartId = photonView.viewID;

            // Create the gun based on the descriptor
            Weapon decodedGun = Weapon.CreateFromDescriptor(decodedDescriptor);
            if (decodedGun != null)
            {
                // Recycle any existing weapons we have
                Weapon[] oldWeapons = GetComponentsInChildren<Weapon>();
                // Old models are recycled before the new one is measured, so the bounds below
                // cover only the new weapon.
                foreach (Weapon oldWeapon in oldWeapons)
                {
                    oldWeapon.Recycle();
                }

                // Move to parentTransform but preserve the gun's local transform
                Quaternion rot = transform.rotation;
                // The pickup is unrotated while the model is placed and measured, so its
                // world-space bounds line up with the pickup's own axes. The saved rotation is put
                // back after the colliders are added.
                transform.rotation = Quaternion.identity;
                gunParent.localPosition = Vector3.zero;
                decodedGun.transform.SetParent(gunParent);
                decodedGun.transform.localScale = Vector3.one;
                decodedGun.transform.localRotation = Quaternion.identity;
                decodedGun.transform.localPosition = Vector3.zero;
                decodedGun.HideClothingParts();

                // Do other updating
                Bounds encapsulatedBounds = new Bounds();
                bool first = true;
                MeshRenderer[] boundsCheck = gunParent.GetComponentsInChildren<MeshRenderer>();
                // The first renderer's bounds start the box. A default Bounds is centered at the
                // origin, so encapsulating into it would stretch the box to include the origin. If
                // there are no renderers, the box stays at the origin. Each renderer's material is
                // also swapped for the factory's item version.
                foreach (MeshRenderer checkRenderer in boundsCheck)
                {
                    if (first)
                    {
                        encapsulatedBounds = checkRenderer.bounds;
                        first = false;
                    }
                    else
                    {
                        encapsulatedBounds.Encapsulate(checkRenderer.bounds);
                    }
                    checkRenderer.sharedMaterial = PrefabFactory.Instance.ItemMaterial(checkRenderer.sharedMaterial);
                }
                // Moves the holder so the bounds center lands on the pickup. For example, a pickup
                // at (0,1,0) with a bounds center at (0.3,1.2,0) moves the holder by
                // (-0.3,-0.2,0).
                Vector3 diff = transform.position - encapsulatedBounds.center;
                gunParent.position = gunParent.position + diff;

                // Activate rigidbody / collider details
                MeshFilter[] filters = gunParent.GetComponentsInChildren<MeshFilter>();
                // Every mesh gets a convex MeshCollider built from its own mesh and placed on the
                // pickup's layer.
                foreach (MeshFilter filter in filters)
                {
                    MeshCollider coll = filter.gameObject.AddComponent<MeshCollider>();
                    coll.sharedMesh = filter.sharedMesh;
                    coll.convex = true;
                    coll.gameObject.layer = gameObject.layer;
                }

                transform.rotation = rot;

                name = string.Format("{0} ({1})", decodedDescriptor.type.ToString(), decodedDescriptor.baseId);
            }

            MaximizeBoundsForAR();
        }

        // Turn off any lasers (matters if the gun was generated after archway bugs generated them)
        LaserPointer[] lasers = GetComponentsInChildren<LaserPointer>();
        foreach (LaserPointer l in lasers)
        {
            l.Hide();
        }

        // Turn off particle systems (dragon breath etc.)
        ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem sys in systems)
        {
            sys.Stop();
        }

        if(isHidden)
        {
            Hide();
        }

        // The default flag decides which arena list this pickup joins.
        if(isDefaultGun)
        {
            // Give couroutine to local arena for finding default gun pickups
            Arena.Current().RegisterDefaultGunPickup(this);
        }
        else
        {
            // Give coroutine to local arena for finding randomly generated gun pickups
            Arena.Current().RegisterGunPickup(this);
        }
        isSetUp = true;
        DisableShadows();
    }

    /// <summary>
    /// Only the master acts. A hidden pickup is refused unless crateId is not -1. The picker is
    /// found from its view id, and all clients are told to equip a copy of this descriptor. The
    /// pickup is then hidden and uncrated. If the view, the player or the JSON is missing, the
    /// pickup stays as it is.
    /// </summary>
    [PunRPC]
    void PickUp(int pickerId)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        if (isHidden && crateId == -1)
        {
            return;
        }

        PhotonView pickerView = PhotonView.Find(pickerId);
        if (pickerView != null)
        {
            NetworkedPlayer picker;
            if (NetworkedPlayer.TryGetFromPhotonView(pickerView, out picker))
            {
                if (picker != null)
                {
                    string descriptorJson = JsonUtility.ToJson(gunDescriptor);
                    if (!string.IsNullOrEmpty(descriptorJson))
                    {
                        picker.photonView.RPC("EquipGunWithDescriptor", PhotonTargets.All, descriptorJson, false);

                        isHidden = true;
                        // Notify
                        Uncrate();
                    }
                }
            }
        }
    }

    /// <summary>
    /// A delayed form of PickUp. After half a second it checks master status and visibility again,
    /// then equips and hides the same way. It has no crate exception and makes no Uncrate call.
    /// </summary>
    IEnumerator WaitThenPickUp(int pickerId)
    {
        yield return new WaitForSeconds(0.5f);

        if (!PhotonNetwork.isMasterClient)
        {
            yield break;
        }

        if (isHidden)
        {
            yield break;
        }

        PhotonView pickerView = PhotonView.Find(pickerId);
        if (pickerView != null)
        {
            NetworkedPlayer picker;
            if (NetworkedPlayer.TryGetFromPhotonView(pickerView, out picker))
            {
                if (picker != null)
                {
                    string descriptorJson = JsonUtility.ToJson(gunDescriptor);
                    if (!string.IsNullOrEmpty(descriptorJson))
                    {
                        picker.photonView.RPC("EquipGunWithDescriptor", PhotonTargets.All, descriptorJson, false);

                        isHidden = true;
                    }
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Falls back to MELEE when no descriptor has been set.
    /// </summary>
    public Weapon.Type GetGunType()
    {
        if(gunDescriptor != null)
        {
            return gunDescriptor.type;
        }

        return Weapon.Type.MELEE;
    }

    /// <summary>
    /// Only the local player's comparison list is changed. Remote players are ignored, and
    /// deregistering follows the same rule.
    /// </summary>
    public override void RegisterWithPlayer(NetworkedPlayer player)
    {
        if (player != null && player == NetworkedPlayer.myPlayer)
        {
            player.RegisterWeaponForComparison(this);
        }
    }

    public override void DeregisterWithPlayer(NetworkedPlayer player)
    {
        if (player != null && player == NetworkedPlayer.myPlayer)
        {
            player.DeregisterWeaponForComparison(this);
        }
    }

    /// <summary>
    /// Lets the owner regenerate a pickup that never got set up, and returns at once if it already
    /// is. Unlike the join path, it does not check lootSetupRecovery_onJoin. The rarity weights,
    /// the ammo scattering and the recycling of the temporary weapon match OnPhotonPlayerConnected.
    /// </summary>
    public override void RecoverSetup()
    {
        if(photonView.isMine)
        {
            if(isSetUp)
            {
                return;
            }

            GameObject prefab = PrefabFactory.Instance.CreateWeaponPrefab(
                Util.WeightedChoice<Rarity>( // good guns are rarer
                    new[]
                    {
                        4f,
                        2f,
                        1f,
                    },
                    new[]
                    {
                        Rarity.COMMON,
                        Rarity.UNCOMMON,
                        Rarity.RARE
                    }
                )
            );
            Weapon genGun = prefab.GetComponent<Weapon>();
            genGun.Generate();
            // All players receive the regenerated descriptor, the owner included.
            photonView.RPC("SetUp", PhotonTargets.All, JsonUtility.ToJson(genGun.descriptor), false);
                    

            // If they didn't also spawn with a gun
            if (!isHidden && ServerSideSettings.CurrentSettings().ammoRecovery && genGun.type != Weapon.Type.MELEE)
            {
                // Check if there are already some loose rounds around first

                bool noAmmoNearby = true;
                Collider[] cols = Physics.OverlapSphere(transform.position, 1.5f, 1 << LayerMask.NameToLayer("WorldModels"));
                for (int i = 0; i < cols.Length; i++)
                {
                    AmmoPickup a = cols[i].GetComponentInParent<AmmoPickup>();
                    if (a != null)
                    {
                        noAmmoNearby = false;
                        break;
                    }
                }

                if (noAmmoNearby)
                {
                    int numToSpawn = Util.WeightedChoice<int>(
                        new[] {
                            1f,
                            4f,
                            1f
                        },
                        new[] {
                            0,
                            1,
                            2
                        }
                    );

                    UnityEngine.AI.NavMeshHit hitInfo;
                    for (int i = 0; i < numToSpawn; i++)
                    {
                        // Aim it at roughly where they'd be (mobiles with slow collider, etc)
                        Vector3 pos = transform.position + (Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * Vector3.forward) * UnityEngine.Random.Range(0.7f, 1.5f);
                        AmmoPickup ammoPickup = AmmoPickup.Create(genGun.type);
                        if (UnityEngine.AI.NavMesh.Raycast(transform.position, pos, out hitInfo, -1))
                        {
                            continue;
                        }
                        ammoPickup.Drop(pos + Vector3.up * 0.25f, Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(0f, 360f)), false);
                    }
                }
            }

            genGun.Recycle();
        }
    }
}

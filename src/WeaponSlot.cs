/*
 * Shows the player's current weapon as a 3D model in a HUD frame, and a second frame comparing it
 * with a nearby pickup. Populate and SetComparison each build a weapon from a descriptor, measure
 * its visible renderers, center it on a target and scale it to fit between four limit markers. The
 * descriptor Populate saves is the baseline for the stat indicators in SetComparison. The stored
 * comparison pickup is what SelectComparedWeapon asks the master to pick up, and what UpdateAmmo
 * uses to size the comparison ammo bar. Short image flickers signal ammo events.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponSlot : MonoBehaviour
{
    /// <summary>
    /// The model's bounds center is moved onto this transform's position. Its parent is where the
    /// scaler and the weapon holder are reset before each new model.
    /// </summary>
    [SerializeField]
    RectTransform centerTransform;
    [SerializeField]
    RectTransform weaponParentTransform;
    [SerializeField]
    RectTransform scalerTransform;
    /// <summary>
    /// The world x and y positions of these four markers bound the area the model is shrunk to fit.
    /// </summary>
    [SerializeField]
    RectTransform leftLimit;
    [SerializeField]
    RectTransform rightLimit;
    [SerializeField]
    RectTransform bottomLimit;
    [SerializeField]
    RectTransform topLimit;
    /// <summary>
    /// Indexed by rarity value. A rarity past the end of the array leaves the background color
    /// unchanged.
    /// </summary>
    [SerializeField]
    Color[] rarityColors;
    [SerializeField]
    Color[] rarityColors_outline;
    [SerializeField]
    Image backgroundImage;

    [SerializeField]
    RectTransform comparisonCenterTransform;
    [SerializeField]
    RectTransform comparisonGunParentTransform;
    [SerializeField]
    RectTransform comparisonScalerTransform;
    [SerializeField]
    RectTransform comparisonLeftLimit;
    [SerializeField]
    RectTransform comparisonRightLimit;
    [SerializeField]
    RectTransform comparisonBottomLimit;
    [SerializeField]
    RectTransform comparisonTopLimit;
    [SerializeField]
    Image comparisonBackgroundImage;

    /// <summary>
    /// Each array must hold exactly three images, or SetStatVisual leaves it untouched.
    /// </summary>
    [SerializeField]
    Image[] damageStatImages;
    [SerializeField]
    Image[] rateOfFireStatImages;
    [SerializeField]
    Image[] accuracyStatImages;
    [SerializeField]
    Image[] capacityStatImages;


    [SerializeField]
    CanvasGroup flash;
    
    [SerializeField]
    Text ammoText;
    [SerializeField]
    Text ammoText_plus;
    [SerializeField]
    LayoutElement ammoBar;
    [SerializeField]
    Image currentAmmo;
    /// <summary>
    /// This range of total capacity is mapped onto the ammo bar width. Totals outside it are
    /// clamped to the nearest end.
    /// </summary>
    public float ammoMax = 350f;
    public float ammoMin = 150f;

    [SerializeField]
    LayoutElement comparisonAmmoBar;
    [SerializeField]
    Text comparisonAmmoText;
    /// <summary>
    /// The widest the ammo bars can get, reached at a total capacity of ammoMax or more.
    /// </summary>
    float ammoMaxWidth = 185f;
    public float ammoMinWidth = 80f;

    [SerializeField]
    GameObject ammoStripMaskObj;
    [SerializeField]
    Image moreAmmo;
    [SerializeField]
    Image fullAmmo;
    [SerializeField]
    Image dryFire;
    [SerializeField]
    Image noGunNoAmmo;

    [SerializeField]
    Animator radialAnimator;

    /// <summary>
    /// Descriptor of the last weapon Populate placed successfully. It stays null until then, and
    /// while it is null every compared stat shows as higher.
    /// </summary>
    Weapon.WeaponDescriptor currentDescriptor;
    [HideInInspector]
    public WeaponPickup currentComparisonPickup;

    /// <summary>
    /// Every animator under the slot. SetComparison switches them all at once through the Active
    /// bool.
    /// </summary>
    Animator[] animators;

    /// <summary>
    /// The ammo strip mask starts hidden and is shown only while a flicker that uses it runs.
    /// </summary>
    void Awake()
    {
        animators = GetComponentsInChildren<Animator>();
        if (ammoStripMaskObj != null)
        {
            ammoStripMaskObj.SetActive(false);
        }
    }

    /// <summary>
    /// Nothing changes if the weapon cannot be built. alreadyCarrying skips both the flash and the
    /// equip sound. The sound also waits until the local player has spawned.
    /// </summary>
    public void Populate(Weapon.WeaponDescriptor withDescriptor, bool alreadyCarrying)
    {
        Weapon newWeapon = Weapon.CreateFromDescriptor(withDescriptor);
        if(newWeapon != null)
        {
            // Update hud slot
            backgroundImage.gameObject.SetActive(true);

            if (radialAnimator != null)
            {
                // A full radial indicator is cleared when a new weapon arrives.
                if (radialAnimator.GetCurrentAnimatorStateInfo(0).IsName("RadialFull"))
                {
                    radialAnimator.SetTrigger("Clear");
                }
            }

            if (!alreadyCarrying)
            {
                flash.alpha = 1;

                // Only do this if game loaded not loading
                if (NetworkedPlayer.myPlayer != null && NetworkedPlayer.myPlayer.hasSpawned)
                {
                    SoundManager.PlaySound2D(GameSound.Gameplay_Equip_Weapon);
                }
            }

            // Recycle any existing weapons we have
            Weapon[] oldWeapons = weaponParentTransform.GetComponentsInChildren<Weapon>();
            foreach (Weapon oldWeapon in oldWeapons)
            {
                oldWeapon.Recycle();
            }

            // Turn off any lasers (matters if the gun was generated after archway bugs generated them)
            LaserPointer[] lasers = newWeapon.GetComponentsInChildren<LaserPointer>();
            foreach (LaserPointer l in lasers)
            {
                l.Hide();
            }

            // Turn off particle systems (dragon breath etc.)
            ParticleSystem[] systems = newWeapon.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem sys in systems)
            {
                sys.Stop();
            }

            // Reset my transform
            scalerTransform.SetParent(centerTransform.parent);
            scalerTransform.localScale = Vector3.one;
            scalerTransform.localPosition = Vector3.zero;
            scalerTransform.localRotation = Quaternion.identity;

            weaponParentTransform.SetParent(centerTransform.parent);
            weaponParentTransform.localPosition = Vector3.zero;

            // Move to parentTransform but preserve the gun's local transform
            newWeapon.transform.SetParent(weaponParentTransform);
            newWeapon.transform.localScale = Vector3.one;
            newWeapon.transform.localRotation = newWeapon.SlotRotation();
            newWeapon.transform.localPosition = Vector3.zero;
            newWeapon.ShowIcon();
            // Do other updating
            Bounds encapsulatedBounds = new Bounds();
            bool first = true;
            MeshRenderer[] boundsCheck = newWeapon.GetComponentsInChildren<MeshRenderer>();

            // Renderers under a ClothingPart are never measured. Any other renderer counts if it
            // has no attachment, has an active non-magazine attachment, or has a magazine that is
            // a default attachment. This filter runs before HideClothingParts, and the next loop
            // drops renderers whose own object is inactive.
            System.Collections.Generic.List<MeshRenderer> filtered = new System.Collections.Generic.List<MeshRenderer>();
            foreach(MeshRenderer checkRenderer in boundsCheck)
            {
                GunAttachment attach = checkRenderer.GetComponentInParent<GunAttachment>();
                ClothingPart part = checkRenderer.GetComponentInParent<ClothingPart>();
                if(part != null)
                {
                    continue;
                }

                if (attach == null || (attach.isActiveAndEnabled && attach.type != GunAttachment.Type.MAGAZINE) || (attach.type == GunAttachment.Type.MAGAZINE && newWeapon.IsDefaultAttachment(attach)))
                {
                    filtered.Add(checkRenderer);
                }
            }

            newWeapon.HideClothingParts(); 
            foreach (MeshRenderer checkRenderer in filtered)
            {
                if (!checkRenderer.gameObject.activeSelf)
                    continue;

                // The first kept renderer starts the box, so the default origin-centered Bounds
                // does not stretch it.
                if (first)
                {
                    encapsulatedBounds = checkRenderer.bounds;
                    first = false;
                }
                else
                {
                    encapsulatedBounds.Encapsulate(checkRenderer.bounds);
                }
            }
            filtered.Clear();

            // Moves the holder by the gap between the center marker and the bounds center, so the
            // model sits centered on the marker.
            Vector3 diff = centerTransform.position - encapsulatedBounds.center;
            weaponParentTransform.position = weaponParentTransform.position + diff;

            // The scale can only shrink the model. Width is fitted first, then height is checked
            // against the already shrunk size. For example, limits 100 wide and 40 high with
            // bounds 200 by 100 give 0.5 from the width; then 100 × 0.5 = 50 > 40, so the scale
            // becomes 0.5 × (40/50) = 0.4.
            float boundaryRectWidth = rightLimit.position.x - leftLimit.position.x;
            float boundaryRectHeight = topLimit.position.y - bottomLimit.position.y;
            float scaleFromBounds = 1;
   
            if (encapsulatedBounds.size.x > boundaryRectWidth)
            {
                scaleFromBounds = boundaryRectWidth / encapsulatedBounds.size.x;
            }

            if (encapsulatedBounds.size.y * scaleFromBounds > boundaryRectHeight)
            {
                scaleFromBounds = scaleFromBounds * (boundaryRectHeight / (encapsulatedBounds.size.y * scaleFromBounds));
            }

            // The holder keeps its world placement when reparented, so scaling the scaler shrinks
            // the already centered model as one piece.
            weaponParentTransform.SetParent(scalerTransform, true);
            scalerTransform.localScale = Vector3.one * scaleFromBounds;

            if ((int)withDescriptor.rarity < rarityColors.Length)
                backgroundImage.color = rarityColors[(int)withDescriptor.rarity];

            Util.SetLayerRecursively(newWeapon.gameObject, LayerMask.NameToLayer("UI"));
            
            // Stored only after a successful build, so a failed Populate keeps the previous
            // baseline for comparisons.
            currentDescriptor = withDescriptor;
        }
    }

    /// <summary>
    /// Passing null, or a pickup without a descriptor, deactivates the panel. The pickup is stored
    /// either way. The Active bool is set to true only on the change from no stored pickup to one.
    /// </summary>
    public void SetComparison(WeaponPickup forPickup)
    {
        Weapon comparisonGun = null;
        if(forPickup != null && forPickup.gunDescriptor != null)
        {
            comparisonGun = Weapon.CreateFromDescriptor(forPickup.gunDescriptor);
        }

        

        if (comparisonGun != null)
        {
            if (currentComparisonPickup == null)
            {
                // Activate
                foreach (Animator a in animators)
                {
                    a.SetBool("Active", true);
                }
            }

            // Recycle any existing weapons we have
            PurgeComparisonContents();

            // Turn off any lasers (matters if the gun was generated after archway bugs generated them)
            LaserPointer[] lasers = comparisonGun.GetComponentsInChildren<LaserPointer>();
            foreach (LaserPointer l in lasers)
            {
                l.Hide();
            }

            // Turn off particle systems (dragon breath etc.)
            ParticleSystem[] systems = comparisonGun.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem sys in systems)
            {
                sys.Stop();
            }

            // Reset my transform
            comparisonScalerTransform.SetParent(comparisonCenterTransform.parent);
            comparisonScalerTransform.localScale = Vector3.one;
            comparisonScalerTransform.localPosition = Vector3.zero;
            comparisonScalerTransform.localRotation = Quaternion.identity;

            comparisonGunParentTransform.SetParent(comparisonCenterTransform.parent);
            comparisonGunParentTransform.localPosition = Vector3.zero;


            // Move to parentTransform but preserve the gun's local transform
            comparisonGun.transform.SetParent(comparisonGunParentTransform);
            comparisonGun.transform.localScale = Vector3.one;
            comparisonGun.transform.localRotation = comparisonGun.SlotRotation();
            comparisonGun.transform.localPosition = Vector3.zero;
            comparisonGun.ShowIcon();
            // Do other updating
            Bounds encapsulatedBounds = new Bounds();
            bool first = true;
            MeshRenderer[] boundsCheck = comparisonGun.GetComponentsInChildren<MeshRenderer>();

            System.Collections.Generic.List<MeshRenderer> filtered = new System.Collections.Generic.List<MeshRenderer>();
            foreach (MeshRenderer checkRenderer in boundsCheck)
            {
                GunAttachment attach = checkRenderer.GetComponentInParent<GunAttachment>();
                ClothingPart part = checkRenderer.GetComponentInParent<ClothingPart>();
                if (part != null)
                {
                    continue;
                }

                if (attach == null || (attach.isActiveAndEnabled && attach.type != GunAttachment.Type.MAGAZINE) || (attach.type == GunAttachment.Type.MAGAZINE && comparisonGun.IsDefaultAttachment(attach)))
                {
                    filtered.Add(checkRenderer);
                }
            }

            comparisonGun.HideClothingParts();
            foreach (MeshRenderer checkRenderer in filtered)
            {
                if (!checkRenderer.gameObject.activeSelf)
                    continue;

                if (first)
                {
                    encapsulatedBounds = checkRenderer.bounds;
                    first = false;
                }
                else
                {
                    encapsulatedBounds.Encapsulate(checkRenderer.bounds);
                }
            }
            filtered.Clear();

            Vector3 diff = comparisonCenterTransform.position - encapsulatedBounds.center;
            comparisonGunParentTransform.position = comparisonGunParentTransform.position + diff;

            float boundaryRectWidth = comparisonRightLimit.position.x - comparisonLeftLimit.position.x;
            float boundaryRectHeight = comparisonTopLimit.position.y - comparisonBottomLimit.position.y;
            float scaleFromBounds = 1;

            if (encapsulatedBounds.size.x > boundaryRectWidth)
            {
                scaleFromBounds = boundaryRectWidth / encapsulatedBounds.size.x;
            }

            if (encapsulatedBounds.size.y * scaleFromBounds > boundaryRectHeight)
            {
                scaleFromBounds = scaleFromBounds * (boundaryRectHeight / (encapsulatedBounds.size.y * scaleFromBounds));
            }

            comparisonGunParentTransform.SetParent(comparisonScalerTransform, true);
            comparisonScalerTransform.localScale = Vector3.one * scaleFromBounds;

            // The comparison background uses the same rarityColors table as the main slot.
            if ((int)forPickup.gunDescriptor.rarity < rarityColors.Length)
                comparisonBackgroundImage.color = rarityColors[(int)forPickup.gunDescriptor.rarity];

            Util.SetLayerRecursively(comparisonGun.gameObject, LayerMask.NameToLayer("UI"));

            // Only damage and rate of fire are compared. With no current descriptor the old value
            // is negative infinity, so any finite new stat shows as higher.
            SetStatVisual(damageStatImages, (currentDescriptor != null) ? currentDescriptor.damageStat : float.NegativeInfinity,      forPickup.gunDescriptor.damageStat);
            SetStatVisual(rateOfFireStatImages, (currentDescriptor != null) ? currentDescriptor.rateOfFireStat : float.NegativeInfinity, forPickup.gunDescriptor.rateOfFireStat);
        }
        else
        {
            // Deactivate
            foreach (Animator a in animators)
            {
                a.SetBool("Active", false);
            }
        }

        currentComparisonPickup = forPickup;
    }

    /// <summary>
    /// Recycles every weapon under the comparison holder. SetComparison calls it before placing a
    /// new comparison model.
    /// </summary>
    public void PurgeComparisonContents()
    {
        Weapon[] oldWeapons = comparisonGunParentTransform.GetComponentsInChildren<Weapon>();
        foreach (Weapon oldWeapon in oldWeapons)
        {
            oldWeapon.Recycle();
        }
    }

    /// <summary>
    /// Enables exactly one of the three images: the first when the new stat is higher, the second
    /// when it is lower, and the third otherwise. For example, new 5 against old 3 shows the first
    /// image. A NaN on either side also falls through to the third image.
    /// </summary>
    void SetStatVisual(Image[] withImages, float oldStat, float newStat)
    {
        if (withImages.Length != 3)
            return;

        if (newStat > oldStat)
        {
            withImages[0].enabled = true;
            withImages[1].enabled = false;
            withImages[2].enabled = false;
        }
        else if (newStat < oldStat)
        {
            withImages[0].enabled = false;
            withImages[1].enabled = true;
            withImages[2].enabled = false;
        }
        else
        {
            withImages[0].enabled = false;
            withImages[1].enabled = false;
            withImages[2].enabled = true;
        }
        
    }

    /// <summary>
    /// Acts only when the reference is the currently compared pickup and a local player exists. The
    /// master's PickUp RPC checks the request and does the equip.
    /// </summary>
    public void SelectComparedWeapon(WeaponPickup referencePickup)
    {
        if (currentComparisonPickup != null)
        {
            if (currentComparisonPickup == referencePickup && NetworkedPlayer.myPlayer != null)
            {
                currentComparisonPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, NetworkedPlayer.myPlayer.photonView.viewID);
            }
        }
    }

    /// <summary>
    /// Each frame the alpha moves toward 0 by 5 × deltaTime of its remaining value. At 60 fps that
    /// removes about 8% of what remains per frame after Populate sets it to 1.
    /// </summary>
    void Update()
    {
        if (flash.alpha != 0)
        {
            flash.alpha = Mathf.Lerp(flash.alpha, 0f, 5f * Time.deltaTime);
        }
    }

    public void UpdateAmmo(int ammo, int capacity, int bonusCapacity)
    {
        if(!ammoText.gameObject.activeSelf)
        {
            ammoText.gameObject.SetActive(true);
        }

        if(bonusCapacity > 0)
        {
            ammoText_plus.gameObject.SetActive(true);
        }
        else
        {
            ammoText_plus.gameObject.SetActive(false);
        }

        ammoText.text = string.Format("{0}", ammo);
        float fAmmo = ammo;
        float fCap  = capacity;
        float fBonCap = bonusCapacity;

        if (currentAmmo != null)
        {
            // Fill is ammo divided by capacity plus bonus, clamped to 0–1 by InverseLerp. For
            // example, 30 ammo with 25 + 5 capacity is full, and a total of zero gives 0.
            currentAmmo.fillAmount = Mathf.InverseLerp(0f, fCap + fBonCap, fAmmo);
        }

        if (ammoBar != null)
        {
            // A total of 250 gives (250 − 150) / 200 = 0.5, so the width is 80 + 0.5 × 105 =
            // 132.5.
            ammoBar.minWidth = Mathf.Lerp(ammoMinWidth, ammoMaxWidth, Mathf.InverseLerp(ammoMin, ammoMax, fCap + fBonCap));
        }

        if (currentComparisonPickup != null)
        {
            // The comparison bar adds the player's current bonus capacity to the pickup's base
            // capacity.
            float fCmpCap = currentComparisonPickup.gunDescriptor.capacity;

            if (comparisonAmmoBar != null)
            {
                comparisonAmmoBar.minWidth = Mathf.Lerp(ammoMinWidth, ammoMaxWidth, Mathf.InverseLerp(ammoMin, ammoMax, fCmpCap + fBonCap));
            }
        }
    }

    /// <summary>
    /// Ammo gain and ammo denial flicker their image together with the ammo strip mask.
    /// </summary>
    public void GotAmmo()
    {
        StartCoroutine(Flicker(moreAmmo,ammoStripMaskObj));
    }

    public void DeniedAmmo()
    {
        StartCoroutine(Flicker(fullAmmo, ammoStripMaskObj));
    }

    public void DeniedAmmoNoWeapon()
    {
        StartCoroutine(Flicker(noGunNoAmmo));
    }
    /// <summary>
    /// Lets only one dry-fire flicker exist at a time. A new Job is created only when there is none
    /// or the previous one's running flag is false.
    /// </summary>
    Job dryFireJob;
    public void DryFired()
    {
        if(dryFire != null)
        {
            if(dryFireJob == null || !dryFireJob.running)
            {
                dryFireJob = new Job(Flicker(dryFire));
            }
        }
    }

    /// <summary>
    /// Returns at once for a null image. Otherwise it shows the image, and the mask if one is
    /// given, for 0.2 seconds, then hides both.
    /// </summary>
    System.Collections.IEnumerator Flicker(Image flickerImg, GameObject maskObj = null)
    {
        if(flickerImg == null)
            yield break;

        if(maskObj != null)
        {
            maskObj.SetActive(true);
        }

        flickerImg.enabled = true;

        yield return new WaitForSeconds(0.2f);
        flickerImg.enabled = false;

        if (maskObj != null)
        {
            maskObj.SetActive(false);
        }
    }
}

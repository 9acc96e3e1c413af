/*
 * Shows one clothing item as a 3D model inside a UI slot, and beside it a pickup the player could
 * swap to. Populate and SetComparison run the same steps on two sets of transforms. Each takes a
 * pooled world model for the first clothing part that has one, measures its renderer bounds,
 * centers it on a center marker, scales it to fit between four limit markers, and tints the
 * background by rarity. SetComparison also toggles the child animators' Active flag and compares
 * the pickup's stats against the descriptor last given to Populate, using 0 when Populate has not
 * run. SelectComparedClothing asks the master client to hand over the compared pickup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ClothingSlot : MonoBehaviour {
	/// <summary>
	/// The model's bounds are centered on this marker's position, and its parent becomes the parent
	/// of the scaler and the clothing holder during each rebuild.
	/// </summary>
	[SerializeField] private RectTransform centerTransform;
	[SerializeField] private RectTransform clothingParentTransform;
	/// <summary>
	/// The clothing holder is placed under this transform, which is then scaled and rotated as a
	/// whole, so the model grows or shrinks about the center marker.
	/// </summary>
	[SerializeField] private RectTransform scalerTransform;
	/// <summary>
	/// The four limit markers bound the fit area: width is right x minus left x and height is top y
	/// minus bottom y, in world units.
	/// </summary>
	[SerializeField] private RectTransform leftLimit;
	[SerializeField] private RectTransform rightLimit;
	[SerializeField] private RectTransform bottomLimit;
	[SerializeField] private RectTransform topLimit;
	/// <summary>
	/// Indexed by the rarity enum's int value; a rarity past the end of the array leaves the
	/// background color unchanged.
	/// </summary>
	[SerializeField] private Color[] rarityColors;
	[SerializeField] private Image backgroundImage;

	/// <summary>
	/// Second copy of the layout above, used by SetComparison for the incoming pickup.
	/// </summary>
	[SerializeField] private RectTransform comparisonCenterTransform;
	[SerializeField] private RectTransform comparisonClothingParentTransform;
	[SerializeField] private RectTransform comparisonScalerTransform;
	[SerializeField] private RectTransform comparisonLeftLimit;
	[SerializeField] private RectTransform comparisonRightLimit;
	[SerializeField] private RectTransform comparisonBottomLimit;
	[SerializeField] private RectTransform comparisonTopLimit;
	[SerializeField] private Image comparisonBackgroundImage;
	/// <summary>
	/// SetStatVisual reads each of these arrays as exactly three images: better, worse, equal.
	/// </summary>
	[SerializeField] private Image[] armorStatImages;
	[SerializeField] private Image[] speedStatImages;
	[SerializeField] private Image[] visibilityStatImages;
	[SerializeField] private Image[] capacityStatImages;
	[SerializeField] private Image[] healthStatImages;
	[SerializeField] private Image[] grenadeStatImages;
	/// <summary>
	/// Populate makes it fully opaque, and Update fades it back toward 0.
	/// </summary>
	[SerializeField] private CanvasGroup flash;
	[SerializeField] private Animator radialAnimator;

	/// <summary>
	/// Pooled model now shown in the main slot; it goes back to the pool before the next Populate
	/// builds a new one.
	/// </summary>
	private GameObject contents;
	private GameObject contents_comparison;
	private Clothing.ClothingComboDescriptor currentDescriptor;
	/// <summary>
	/// Pickup now shown in the comparison area, or null. SetComparison uses the change between null
	/// and non-null to toggle the animators, and SelectComparedClothing acts only on this pickup.
	/// </summary>
	[HideInInspector] public ClothingPickup currentComparisonPickup;
	/// <summary>
	/// Animators on this object and its active children, collected once at Awake; SetComparison
	/// sets their Active bool.
	/// </summary>
	private Animator[] animators;
	
	private void Awake() {
		animators = GetComponentsInChildren<Animator>();
	}

	/// <summary>
	/// Rebuilds the main slot for a worn combo: it clears a full radial, flashes, plays the equip
	/// sound, swaps in the new model and fits it to the limits.
	/// </summary>
	public void Populate(Clothing.ClothingComboDescriptor withDescriptor) {
		// A null descriptor, or one with no parts, leaves the slot exactly as it was, without
		// flash or sound.
		if (withDescriptor == null || withDescriptor.clothingParts.Length == 0) { return; }

		if (radialAnimator != null) {
			// Only a radial that has reached its full state gets the Clear trigger.
			if (radialAnimator.GetCurrentAnimatorStateInfo(0).IsName("RadialFull")) {
				radialAnimator.SetTrigger("Clear");
			}
		}

		backgroundImage.gameObject.SetActive(true);

		flash.alpha = 1;

		SoundManager.PlaySound2D(GameSound.Gameplay_Equip_Clothing);

		// The previous model goes back to the pool first, so the old and new models do not overlap
		// under the holder.
		if (contents != null) {
			ObjectPoolManager.DestroyPooled(contents.gameObject);
		}

		// Scaler and holder are reset to the center marker's parent with unit scale and no
		// rotation. This undoes the previous fit, including a backpack's 180° turn, so the new
		// model is measured at its natural size.
		scalerTransform.SetParent(centerTransform.parent);
		scalerTransform.localScale = Vector3.one;
		scalerTransform.position = centerTransform.position;
		scalerTransform.localRotation = Quaternion.identity;

		clothingParentTransform.SetParent(centerTransform.parent);
		clothingParentTransform.localPosition = Vector3.zero;

		List<MeshRenderer> renderers = new List<MeshRenderer>();

		// Only the first part whose prefab has a world model is shown, because the loop breaks
		// after it. The factory's prefab copy is used only to read worldModel and SlotRotation,
		// and then it goes back to the pool.
		foreach (Clothing.ClothingDescriptor part in withDescriptor.clothingParts) {
			Clothing prefab = PrefabFactory.Instance.CreateClothingPrefab(part.id).GetComponent<Clothing>();

			if (prefab != null && prefab.worldModel != null) {
				GameObject instance = ObjectPoolManager.CreatePooled(prefab.worldModel, clothingParentTransform.position, Quaternion.identity);
				if (instance != null) {
					instance.transform.SetParent(clothingParentTransform);
					instance.transform.localScale = Vector3.one;
					instance.transform.localRotation = prefab.SlotRotation();
					instance.transform.localPosition = Vector3.zero;

					foreach (MeshRenderer r in instance.GetComponentsInChildren<MeshRenderer>()) {
						renderers.Add(r);
					}

					contents = instance;
				}

				ObjectPoolManager.DestroyPooled(prefab.gameObject);
				break;
			} else if (prefab != null) {
				// Without a world model the prefab goes back to the pool too.
				ObjectPoolManager.DestroyPooled(prefab.gameObject);
			}
		}

		// Takes the union of the bounds of active renderers only, so hidden sub-meshes do not
		// widen the fit. With no active renderer, the bounds stay zero-sized at the origin.
		Bounds renderBounds = new Bounds();
		bool bFirst = true;

		foreach (MeshRenderer r in renderers) {
			if (!r.gameObject.activeSelf) { continue; }

			if (bFirst) {
				renderBounds = r.bounds;
				bFirst = false;
			} else {
				renderBounds.Encapsulate(r.bounds);
			}
		}

		renderers.Clear();

		// Moves the holder so the bounds center lands on the center marker. This must happen
		// before the holder goes under the scaler, so that scaling about the scaler's position
		// keeps the model centered.
		Vector3 offset = centerTransform.position - renderBounds.center;
		clothingParentTransform.position = clothingParentTransform.position + offset;
		
		float targetWidth = rightLimit.position.x - leftLimit.position.x;
		float targetHeight = topLimit.position.y - bottomLimit.position.y;
		float scale = 1;

		// Shrinks first: fit the width, then shrink further if the scaled height still overflows.
		// Example: a 4×3 area and 8×2 bounds give 4/8 = 0.5, and the height 2×0.5 = 1 fits, so the
		// scale is 0.5.
		if (renderBounds.size.x > targetWidth) {
			scale = targetWidth / renderBounds.size.x;
		}

		if (renderBounds.size.y * scale > targetHeight) {
			scale *= targetHeight / (renderBounds.size.y * scale);
		}

		// Grows only when no shrinking was needed. It stretches to full width if the height then
		// still fits, then tries full height if the width then still fits. Example: a 4×3 area and
		// 2×1 bounds give 2 (height 2 ≤ 3); full height would add ×1.5 and make the width 6 > 4,
		// so the scale stays 2.
		if (scale == 1) {
			if (renderBounds.size.x < targetWidth) {
				if (renderBounds.size.y * (targetWidth / renderBounds.size.x) <= targetHeight) {
					scale = targetWidth / renderBounds.size.x;
				}
			}

			if (renderBounds.size.y * scale < targetHeight) {
				if (renderBounds.size.x * scale * (targetHeight / (renderBounds.size.y * scale)) <= targetWidth) {
					scale *= targetHeight / (renderBounds.size.y * scale);
				}
			}
		}

		// Passing true keeps the centered world position, so the scale set next acts around the
		// center marker.
		clothingParentTransform.SetParent(scalerTransform, true);

		scalerTransform.localScale = Vector3.one * scale;

		// Backpacks are turned 180° about Y; other types keep the identity rotation set above.
		if (withDescriptor.type == Clothing.Type.BACKPACK) {
			scalerTransform.localRotation = Quaternion.Euler(0, 180, 0);
		}

		if ((int)withDescriptor.rarity < rarityColors.Length) {
			backgroundImage.color = rarityColors[(int)withDescriptor.rarity];
		}

		// Moves the whole fitted model onto the UI layer.
		Util.SetLayerRecursively(clothingParentTransform.gameObject, LayerMask.NameToLayer("UI"));

		// Kept so SetComparison can compare a pickup's stats against it.
		currentDescriptor = withDescriptor;
	}

	//Used for comparing worn clothing against incoming pickup
	public void SetComparison(ClothingPickup forPickup) {
		// Passing null ends the comparison: the animators get Active false only if a comparison
		// was showing. The comparison model is not returned to the pool here;
		// PurgeComparisonContents does that.
		if (forPickup == null) {
			if (currentComparisonPickup != null) {
				foreach (Animator a in animators) {
					a.SetBool("Active", false);
				}
			}
		} else {
			// A pickup without a descriptor or parts returns before currentComparisonPickup is
			// updated, so the previous comparison stays current.
			if (forPickup.descriptor == null || forPickup.descriptor.clothingParts.Length == 0) { return; }

			// Active true is set only on the switch from no comparison to one; replacing one
			// pickup with another just rebuilds the model.
			if (currentComparisonPickup == null) {
				foreach (Animator a in animators) {
					a.SetBool("Active", true);
				}
			}

			// Runs the same clear, build, center and fit steps as Populate, on the comparison
			// transforms.
			PurgeComparisonContents();

			comparisonScalerTransform.SetParent(comparisonCenterTransform.parent);
			comparisonScalerTransform.localScale = Vector3.one;
			comparisonScalerTransform.position = comparisonCenterTransform.position;
			comparisonScalerTransform.localRotation = Quaternion.identity;

			comparisonClothingParentTransform.SetParent(comparisonCenterTransform.parent);
			comparisonClothingParentTransform.localPosition = Vector3.zero;

			List<MeshRenderer> renderers = new List<MeshRenderer>();

			foreach (Clothing.ClothingDescriptor part in forPickup.descriptor.clothingParts) {
				Clothing prefab = PrefabFactory.Instance.CreateClothingPrefab(part.id).GetComponent<Clothing>();

				if (prefab != null && prefab.worldModel != null) {
					GameObject instance = ObjectPoolManager.CreatePooled(prefab.worldModel, comparisonClothingParentTransform.position, Quaternion.identity);
					if (instance != null) {
						instance.transform.SetParent(comparisonClothingParentTransform);
						instance.transform.localScale = Vector3.one;
						instance.transform.localRotation = prefab.SlotRotation();
						instance.transform.localPosition = Vector3.zero;

						foreach (MeshRenderer r in instance.GetComponentsInChildren<MeshRenderer>()) {
							renderers.Add(r);
						}

						contents_comparison = instance;
					}

					ObjectPoolManager.DestroyPooled(prefab.gameObject);
					break;
				} else if (prefab != null) {
					ObjectPoolManager.DestroyPooled(prefab.gameObject);
				}
			}

			Bounds renderBounds = new Bounds();
			bool bFirst = true;

			foreach (MeshRenderer r in renderers) {
				if (!r.gameObject.activeSelf) { continue; }

				if (bFirst) {
					renderBounds = r.bounds;
					bFirst = false;
				} else {
					renderBounds.Encapsulate(r.bounds);
				}
			}

			renderers.Clear();

			Vector3 offset = comparisonCenterTransform.position - renderBounds.center;
			comparisonClothingParentTransform.position = comparisonClothingParentTransform.position + offset;

			float targetWidth = comparisonRightLimit.position.x - comparisonLeftLimit.position.x;
			float targetHeight = comparisonTopLimit.position.y - comparisonBottomLimit.position.y;
			float scale = 1;

			if (renderBounds.size.x > targetWidth) {
				scale = targetWidth / renderBounds.size.x;
			}

			if (renderBounds.size.y * scale > targetHeight) {
				scale *= targetHeight / (renderBounds.size.y * scale);
			}

			if (scale == 1) {
				if (renderBounds.size.x < targetWidth) {
					if (renderBounds.size.y * (targetWidth / renderBounds.size.x) <= targetHeight) {
						scale = targetWidth / renderBounds.size.x;
					}
				}

				if (renderBounds.size.y * scale < targetHeight) {
					if (renderBounds.size.x * scale * (targetHeight / (renderBounds.size.y * scale)) <= targetWidth) {
						scale *= targetHeight / (renderBounds.size.y * scale);
					}
				}
			}

			comparisonClothingParentTransform.SetParent(comparisonScalerTransform, true);

			comparisonScalerTransform.localScale = Vector3.one * scale;

			if (forPickup.descriptor.type == Clothing.Type.BACKPACK) {
				comparisonScalerTransform.localRotation = Quaternion.Euler(0, 180, 0);
			}

			Util.SetLayerRecursively(comparisonClothingParentTransform.gameObject, LayerMask.NameToLayer("UI"));

			if ((int)forPickup.descriptor.rarity < rarityColors.Length) {
				comparisonBackgroundImage.color = rarityColors[(int)forPickup.descriptor.rarity];
			}

			// Stats are compared against the last Populate descriptor, or 0 when there is none.
			// Example: worn armor 3 and pickup armor 5 show the better image.
			SetStatVisual(armorStatImages, currentDescriptor != null ? currentDescriptor.armorStat : 0, forPickup.descriptor.armorStat);
			SetStatVisual(speedStatImages, currentDescriptor != null ? currentDescriptor.speedStat : 0, forPickup.descriptor.speedStat);
		}

		// Stored for both null and a valid pickup, but not after the early return above.
		currentComparisonPickup = forPickup;
	}

	/// <summary>
	/// Returns the comparison model, if there is one, to the pool.
	/// </summary>
	public void PurgeComparisonContents() {
		if (contents_comparison != null) {
			ObjectPoolManager.DestroyPooled(contents_comparison.gameObject);
		}
	}

	/// <summary>
	/// Shows exactly one image: index 0 when newStat &gt; oldStat, 1 when it is lower, 2 when
	/// equal. Arrays whose length is not 3 are left untouched.
	/// </summary>
	private void SetStatVisual(Image[] withImages, float oldStat, float newStat) {
		//Better / Worse / Equal
		if (withImages.Length != 3) { return; }

		if (newStat > oldStat) {
			Debug.LogFormat("Setting stats for {0} BETTER", this.name);
			withImages[0].enabled = true;
			withImages[1].enabled = false;
			withImages[2].enabled = false;
		} else if (newStat < oldStat) {
			Debug.LogFormat("Setting stats for {0} WORSE", this.name);
			withImages[0].enabled = false;
			withImages[1].enabled = true;
			withImages[2].enabled = false;
		} else {
			Debug.LogFormat("Setting stats for {0} EQUAL", this.name);
			withImages[0].enabled = false;
			withImages[1].enabled = false;
			withImages[2].enabled = true;
		}
	}

	/// <summary>
	/// Sends the PickUp RPC to the master client with the local player's view ID. This happens only
	/// when referencePickup is the pickup now compared and a local player exists; otherwise nothing
	/// happens.
	/// </summary>
	public void SelectComparedClothing(ClothingPickup referencePickup) {
		if (currentComparisonPickup != null && currentComparisonPickup == referencePickup &&
			NetworkedPlayer.myPlayer != null) {
			currentComparisonPickup.photonView.RPC("PickUp", PhotonTargets.MasterClient, new object[] {
				NetworkedPlayer.myPlayer.photonView.viewID
			});
		}
	}

	private void Update() {
		// Lerping by 5·deltaTime removes about that fraction of the remaining alpha each frame,
		// roughly 8% at 60 fps, so the flash fades fast and then eases off.
		if (flash.alpha != 0) {
			flash.alpha = Mathf.Lerp(flash.alpha, 0, 5 * Time.deltaTime);
		}
	}
}

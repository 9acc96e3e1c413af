using System;
using UnityEngine;

// A piece of clothing or armour. Rig takes the object over: it hangs under the head (hats, head
// armour, masks) or body pivot and its parts go onto their bones until Recycle takes them back.
public class Clothing : MonoBehaviour
{
	public enum Type { HAT, HEAD_ARMOR, MASK, BODY_ARMOR, LEG_ARMOR, SHOES, BACKPACK }

	[Serializable]
	public class ClothingDescriptor
	{
		public string id;
	}

	// One equipped item: its parts, rarity and stats (0..1 each, rolled within the rarity's third).
	[Serializable]
	public class ClothingComboDescriptor
	{
		public Type type;
		public Rarity rarity;
		public float armorStat;
		public float speedStat;
		public ClothingDescriptor[] clothingParts = new ClothingDescriptor[0];
		public int worldCounterpartId = -1;
	}

	public Type type;
	public bool isStarterItem;
	// The model shown for this item in inventory slots and on the ground.
	public GameObject worldModel;
	[SerializeField] Vector3 slotEulerAngles;

	ClothingPart[] parts;

	// Stat totals to effects: armour to damage resistance (approaching 1), speed to a speed
	// multiplier, visibility to a camera field-of-view multiplier.
	public static float ActualArmor(float armor) { return armor <= 0f ? 0f : armor / (armor + 5f); }

	public static float ActualSpeed(float speed) { return 1f + 0.1f * Mathf.Max(0f, speed); }

	public static float ActualVisibility(float visibility) { return 1f + 0.1f * Mathf.Max(0f, visibility); }

	// Gem upgrade levels add to the armour and speed totals.
	public static float ArmorBonus(int level) { return 0.25f * Mathf.Max(0, level); }

	public static float SpeedBonus(int level) { return 0.25f * Mathf.Max(0, level); }

	public Quaternion SlotRotation() { return Quaternion.Euler(slotEulerAngles); }

	public void Rig(Transform head, Transform headNormal, Transform headShooting, Transform body, Transform rightArm, Transform leftArm, Transform rightLeg, Transform leftLeg, bool male, bool purgeExisting, bool keepWorldPose)
	{
		Transform home = type <= Type.MASK && head != null ? head : body;
		if (purgeExisting)
			foreach (Transform pivot in new[] { head, body })
				if (pivot != null)
					foreach (Clothing worn in pivot.GetComponentsInChildren<Clothing>(true))
						if (worn != this && worn.type == type)
							worn.Recycle();
		if (parts == null)
			parts = GetComponentsInChildren<ClothingPart>(true);
		Transform[] bones = { head, headNormal, headShooting, body, rightArm, leftArm, rightLeg, leftLeg };
		transform.SetParent(home, keepWorldPose);
		foreach (ClothingPart part in parts)
		{
			Transform bone = part != null ? bones[Mathf.Clamp(part.bone, 0, bones.Length - 1)] : null;
			if (bone != null)
				part.transform.SetParent(bone, keepWorldPose);
		}
	}

	public void Recycle()
	{
		foreach (ClothingPart part in parts ?? new ClothingPart[0])
			if (part != null)
				part.transform.SetParent(transform, false);
		ObjectPoolManager.DestroyPooled(gameObject);
	}
}

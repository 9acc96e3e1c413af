using UnityEngine;

// A wearable piece of a Clothing or Weapon; bone indexes the pivots Clothing.Rig receives
// (0 head, 1 normal head, 2 shooting head, 3 body, 4 right arm, 5 left arm, 6 right leg, 7 left leg).
public class ClothingPart : MonoBehaviour
{
	public int bone = 3;
}

using UnityEngine;

// Marks where attacks come from; Body picks the one with the highest priority.
public class AttackTransform : MonoBehaviour
{
	public int priority;
}

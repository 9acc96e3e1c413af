using UnityEngine;
using UnityEngine.AI;

// A place in the arena where loot spawns: one item at a random walkable spot within radius.
public class LootArea : MonoBehaviour
{
	public enum LootType { WEAPONS, CLOTHING, CONSUMABLES }

	[SerializeField] float radius = 3f;

	public void SpawnLoot(LootType type)
	{
		Vector3 position = transform.position + Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Vector3.forward * Random.Range(0f, radius);
		NavMeshHit hit;
		if (NavMeshHandler.SamplePosition(position, out hit, radius, E_NAV_GROUP.SMALL))
			position = hit.position;
		Arena.Current().SpawnOneLoot(type, position);
	}
}

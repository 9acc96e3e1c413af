using System;
using UnityEngine;
using UnityEngine.AI;

// Walkable-position queries per navigation group. Every group walks the common areas; a navmesh
// area named after a group (e.g. "SMALL") is walkable only by that group.
public static class NavMeshHandler
{
	public static int AreaMask(E_NAV_GROUP group)
	{
		int mask = NavMesh.AllAreas;
		foreach (E_NAV_GROUP other in Enum.GetValues(typeof(E_NAV_GROUP)))
		{
			int area = NavMesh.GetAreaFromName(other.ToString());
			if (other != group && area >= 0)
				mask &= ~(1 << area);
		}
		return mask;
	}

	public static bool SamplePosition(Vector3 position, out NavMeshHit hit, float maxDistance, E_NAV_GROUP group)
	{
		return NavMesh.SamplePosition(position, out hit, maxDistance, AreaMask(group));
	}

	public static bool CalculatePath(Vector3 from, Vector3 to, E_NAV_GROUP group, NavMeshPath path)
	{
		return NavMesh.CalculatePath(from, to, AreaMask(group), path);
	}
}

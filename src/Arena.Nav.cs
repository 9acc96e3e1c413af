using UnityEngine;
using UnityEngine.AI;

public partial class Arena
{
	/// <summary>
	/// The walkable point of the nav group nearest to a normalized arena position (0..1 along the
	/// right and forward edges); snappedNormalizedPosition is that point's normalized position.
	/// </summary>
	public Vector3 NormalizedPositionToWalkablePosition(Vector2 normalizedPosition, out Vector2 snappedNormalizedPosition, E_NAV_GROUP navGroup)
	{
		Vector3 position = NormalizedPositionToWorldPosition(normalizedPosition);
		NavMeshHit hit;
		if (NavMeshHandler.SamplePosition(position, out hit, float.PositiveInfinity, navGroup))
		{
			position = hit.position;
		}
		snappedNormalizedPosition = WorldPositionToNormalizedPosition(position);
		return position;
	}
}

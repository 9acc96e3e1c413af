/*
 * Answers waypoint queries for an AI that wanders a loop of nodes. NearestNode picks an entry
 * point, and NextNode or PreviousNode step around the ring, wrapping at the ends. All three skip
 * nodes whose position PlayAreaWall.IsInArea rejects for the given safeZoneOnly flag. In the
 * editor, the gizmo draws the loop as NavMesh paths.
 */
using UnityEngine;
using UnityEngine.AI;

public class AIWanderLoop : MonoBehaviour {
	[SerializeField] public Transform[] nodes;

	public Transform NearestNode(Vector3 toPoint, bool safeZoneOnly=false) {
		// Squared distances are compared, which avoids square roots and keeps the same ordering.
		// The result is null when nodes is empty or no node passes the area check.
		float nearestDistanceSquared = Mathf.Infinity;
		float distanceCheck;
		Transform nearestNode = null;
		for (int i=0; i<nodes.Length; i++) {
			if (PlayAreaWall.IsInArea(nodes[i].transform.position, safeZoneOnly)) {
				distanceCheck = Vector3.SqrMagnitude(nodes[i].position - toPoint);
				if (distanceCheck < nearestDistanceSquared) {
					nearestNode = nodes[i];
					nearestDistanceSquared = distanceCheck;
				}
			}
		}
		return nearestNode;
	}
	
	public Transform NextNode(Transform fromNode, bool safeZoneOnly=false) {
		for (int i=0; i<nodes.Length; i++) {
			if (nodes[i] == fromNode) {
				// Offsets from 1 to Length-1 visit every other node once, wrapping forward. With 4
				// nodes and fromNode at index 3, j=1 gives candidate 0. Null comes back when
				// fromNode is not in the array or no other node is in the area.
				for (int j=1; j<nodes.Length; j++) {
					int candidate = (i+j) % nodes.Length;
					if (candidate == i) {
						break;
					}
					if (PlayAreaWall.IsInArea(nodes[candidate].transform.position, safeZoneOnly)) {
						return nodes[candidate];
					}
				}
			}
		}
		return null;
	}
	public Transform PreviousNode(Transform fromNode, bool safeZoneOnly=false) {
		for (int i=0; i<nodes.Length; i++) {
			if (nodes[i] == fromNode) {
				for (int j=1; j<nodes.Length; j++) {
					// Adding nodes.Length keeps the modulo non-negative. With 4 nodes and fromNode
					// at index 0, j=1 gives (0-1+4)%4 = 3.
					int candidate = (i-j + nodes.Length) % nodes.Length;
					if (candidate == i) {
						break;
					}
					if (PlayAreaWall.IsInArea(nodes[candidate].transform.position, safeZoneOnly)) {
						return nodes[candidate];
					}
				}
			}
		}
		return null;
	}

	void OnDrawGizmosSelected() {
		Gizmos.color = Color.yellow;
		for (int i=0; i<nodes.Length; i++) {
			Gizmos.DrawSphere(nodes[i].position, 0.2f);
		}
		NavMeshPath path = new NavMeshPath();
		// One NavMeshPath is reused for every pair. The colour shifts from yellow toward red by
		// i/Length.
		for (int i=0; i<nodes.Length-1; i++) {
			NavMesh.CalculatePath(nodes[i].position, nodes[i+1].position, NavMesh.AllAreas, path);
			for (int j=0; j<path.corners.Length-1; j++) {
				Gizmos.color = Color.Lerp(Color.yellow, Color.red, (((float) i)/nodes.Length));
				Gizmos.DrawLine(path.corners[j], path.corners[j+1]);
			}
		}
		// This closes the loop from the last node back to the first, drawn fully red.
		if (nodes.Length > 1) {
			NavMesh.CalculatePath(nodes[nodes.Length-1].position, nodes[0].position, NavMesh.AllAreas, path);
			for (int j=0; j<path.corners.Length-1; j++) {
				Gizmos.color = Color.red;
				Gizmos.DrawLine(path.corners[j], path.corners[j+1]);
			}
		}
	}
}

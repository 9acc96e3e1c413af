/*
 * Builds, for an obstacle, a list of colliders that belong together. Group takes this object's
 * child colliders and any collider on the "Obstacles" layer whose box overlaps one of them, then
 * stores the result in groupedColliders. A neighbour with a different rotation joins only if this
 * object or the neighbour's GroupableObstacle is a corner piece. Group must be called explicitly,
 * Clear empties the list, and the gizmo outlines the grouped meshes.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroupableObstacle : MonoBehaviour
{
    [SerializeField]
    public bool isCornerPiece;
    [SerializeField]
    public Collider[] groupedColliders;

    public void Group()
    {
        List<Collider> grouping = new List<Collider>();
        foreach (var collider in GetComponentsInChildren<Collider>())
        {
            if (!grouping.Contains(collider))
            {
                grouping.Add(collider);
            }

            // Bounds are world axis-aligned, so the rotation is zeroed briefly to measure the
            // collider's unrotated size, then put back.
            Quaternion oldRotation = collider.transform.rotation;
            collider.transform.rotation = Quaternion.identity;

            // Using rotation=identity bounds
            Bounds rotLessBounds = collider.bounds;

            // Restore old rotation
            collider.transform.rotation = oldRotation;

            // The half extents are grown by 10%, so a collider 2 units wide is tested with half
            // extent 1.1 and catches neighbours that only touch it.
            foreach (var c in Physics.OverlapBox(collider.bounds.center, rotLessBounds.size * 0.5f * 1.1f, oldRotation, 1 << LayerMask.NameToLayer("Obstacles")))
            {
                if (!grouping.Contains(c))
                {
                    // A rotated neighbour is skipped unless one side of the pair is marked as a
                    // corner piece.
                    if (c.transform.rotation != oldRotation && !isCornerPiece)
                    {
                        if (c.GetComponentInParent<GroupableObstacle>() == null || !c.GetComponentInParent<GroupableObstacle>().isCornerPiece)
                        {
                            continue;
                        }
                    }

                    grouping.Add(c);
                }
            }
        }

        groupedColliders = grouping.ToArray();
    }

    public void Clear()
    {
        groupedColliders = new Collider[0];
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        foreach (var collider in groupedColliders)
        {
            foreach (var meshFilter in collider.GetComponentsInChildren<MeshFilter>())
            {
                // Each mesh is drawn with the grouped collider's transform rather than the mesh's
                // own transform.
                Gizmos.DrawWireMesh(meshFilter.sharedMesh, collider.transform.position, collider.transform.rotation, collider.transform.lossyScale);
            }
        }
    }
}

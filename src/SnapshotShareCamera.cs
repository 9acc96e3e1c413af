/*
 * Triggers share-snapshot processing each time this camera finishes rendering a frame.
 */
using UnityEngine;

public class SnapshotShareCamera : MonoBehaviour
{
    [SerializeField]
    private ShareSnapshot shareSnapshot;

    private void OnPostRender()
    {
        shareSnapshot.ProcessSnapshot();
    }
}

/*
 * Triggers high-score snapshot processing each time this camera finishes rendering a frame.
 */
using UnityEngine;

public class SnapshotCamera : MonoBehaviour
{
    [SerializeField]
    private HighScoreSnapshot highScoreSnapshot;

    private void OnPostRender()
    {
        highScoreSnapshot.ProcessSnapshot();
    }
}

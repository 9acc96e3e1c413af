/*
 * Share raises the static isSharing flag, and a coroutine clears it five seconds later.
 */
using UnityEngine;
using System.Collections;
using VoxelBusters.NativePlugins;

public class ShareButton : MonoBehaviour
{
    public static bool isSharing = false;

    public void Share()
    {
        isSharing = true;
        // Each call starts its own timer, so an earlier call's timer can clear the flag before a
        // later call's five seconds end.
        StartCoroutine(WaitThenSetNotSharing());
    }

    IEnumerator WaitThenSetNotSharing()
    {
        yield return new WaitForSeconds(5f);
        isSharing = false;
    }
}

/*
 * Draws an orange, radius-2 gizmo sphere five units along the object's up axis.
 */
using UnityEngine;

public class WanderNode : MonoBehaviour {

    void OnDrawGizmos()
    {
        Gizmos.color = Color.Lerp(Color.red, Color.yellow, .5f);
        Gizmos.DrawSphere(transform.position + transform.up * 5, 2);
    }
}

/*
 * Keeps the AR camera's local position under a point transform whose two directions currently
 * return the input unchanged. SetOffset stores thirty times the given offset.
 */
using UnityEngine.SpatialTracking;
using UnityEngine;

[RequireComponent(typeof(TrackedPoseDriver))]
public class ArCoreCameraScaler : MonoBehaviour {
	
    static Vector3 offset = Vector3.zero;
    public static void SetOffset(Vector3 untransformedOffset) {
        offset = untransformedOffset * 30f;
    }

    void Update () {
        this.transform.localPosition = TransformPoint(this.transform.localPosition);
	}

    public static Vector3 TransformPoint(Vector3 pt) {
        return pt;
    }
    public static Vector3 InverseTransformPoint(Vector3 pt) {
        return pt;
    }
}

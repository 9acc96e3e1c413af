/*
 * Each frame, turns the object to face the main camera, ignoring the difference in height.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour {

	void Update () {
        if (Camera.main != null)
        {
            // Setting Y to zero keeps the object upright instead of tilting toward the camera.
            transform.rotation = Quaternion.LookRotation(new Vector3(Camera.main.transform.position.x - transform.position.x, 0, Camera.main.transform.position.z - transform.position.z));
        }
    }
}

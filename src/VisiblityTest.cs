/*
 * Spawns a test flash on Space: a random spot within 8 units, radius 2 to 6, decaying 1 to 5 per
 * second, with no source player.
 */
using UnityEngine;

public class VisiblityTest : MonoBehaviour {

	void Start () {
	}
	
	void Update () {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            VisibilityController.AddFlash(null, transform.position + Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up) * Vector3.forward * Random.Range(0f, 8f), Random.Range(2f, 6f), Random.Range(1f, 5f));
        }
	}
}

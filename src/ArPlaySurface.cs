using UnityEngine;

/// <summary>The AR table the board is placed on: matrix maps board space into the device's world (identity without one).</summary>
public class ArPlaySurface : MonoBehaviour {
	public static Matrix4x4 matrix = Matrix4x4.identity;

	void Update() {
		matrix = transform.localToWorldMatrix;
	}

	void OnDestroy() {
		matrix = Matrix4x4.identity;
	}
}

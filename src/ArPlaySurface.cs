using UnityEngine;

/// <summary>The AR table (on a tracked plane) the board is placed on: matrix maps board space (the level's StaticPlaySurface) onto the table's frame (this transform, forward and right); without a board it is the table's own transform.</summary>
public class ArPlaySurface : MonoBehaviour {
	public static Matrix4x4 matrix = Matrix4x4.identity;
	[SerializeField] Transform forward, right;

	void Update() {
		StaticPlaySurface board = FindObjectOfType<StaticPlaySurface>();
		matrix = board != null ? board.GetMatrix(transform, forward, right) : transform.localToWorldMatrix;
	}

	void OnDestroy() {
		matrix = Matrix4x4.identity;
	}
}

/*
 * Describes a play area by three anchor transforms (origin, forward and right) and builds matrices
 * that map it onto another origin, direction and scale. Debug copies of the anchor points are
 * drawn as gizmos and can be moved by a matrix to preview the mapping.
 */
using UnityEngine;

public class StaticPlaySurface : MonoBehaviour {

    [SerializeField]
	private Transform origin;

    [SerializeField]
    private Transform forward;

    [SerializeField]
    private Transform right;

    private Vector3 debugOrigin;
    private Vector3 debugForward;
    private Vector3 debugRight;

    void Start() {
        this.debugOrigin = this.origin.position;
        this.debugForward = this.forward.position;
        this.debugRight = this.right.position;
    }

    // Convert all of the points in the arena from the origins provided as "plane" objects
    // to the origins and orientations provided in the matrices.
    public void GetMatrices(Vector3 targetOrigin, Vector3 targetForward, Vector3 targetRight, out Matrix4x4 translationMatrix, out Matrix4x4 rotationMatrix, out Matrix4x4 scaleMatrix) {

        // We need to scale everything about by the amount the target directions are scaled from the original.

        translationMatrix = Matrix4x4.Translate(targetOrigin - this.origin.position);
        // Rotation turns the source forward direction onto the target's. Scale is the ratio of
        // target to source forward lengths, for example 2 when the target forward anchor is twice
        // as far from its origin.
        rotationMatrix = Matrix4x4.Rotate(Quaternion.FromToRotation(this.forward.position - this.origin.position, targetForward - targetOrigin));
        scaleMatrix = Matrix4x4.Scale(Vector3.one * Vector3.Distance(targetForward, targetOrigin) / Vector3.Distance(this.forward.position, origin.position));
    }

    public Matrix4x4 GetMatrix(Transform targetOrigin, Transform targetForward, Transform targetRight) {

        Matrix4x4 translationMatrix = Matrix4x4.Translate(-this.origin.position);
        Matrix4x4 rotationMatrix = Matrix4x4.Rotate(targetOrigin.rotation * Quaternion.Inverse(this.origin.rotation));
        Matrix4x4 scaleMatrix = Matrix4x4.Scale(Vector3.one * Vector3.Distance(targetForward.position, targetOrigin.position)/ Vector3.Distance(forward.position, origin.position));
        Matrix4x4 targetTranslationMatrix = Matrix4x4.Translate(targetOrigin.position);

        // Applied right to left: move the source origin to zero, rotate by the difference between
        // the origin rotations, scale uniformly, then move to the target origin.
        return targetTranslationMatrix * scaleMatrix * rotationMatrix * translationMatrix;
    }
    public void MoveBases(Matrix4x4 mat) {
        // Only the debug points move; the anchor transforms are left unchanged.
        this.debugOrigin = mat.MultiplyPoint3x4(this.origin.position);
        this.debugForward = mat.MultiplyPoint3x4(this.forward.position);
        this.debugRight = mat.MultiplyPoint3x4(this.right.position);
    }

    private void OnDrawGizmos() {
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(this.debugOrigin, this.debugForward);
        Gizmos.color = Color.green;
        Gizmos.DrawLine(this.debugOrigin, this.debugRight);
    }
}

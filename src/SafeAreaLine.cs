/*
 * Sizes a circular boundary line: the object is scaled by the radius, and the line's width and
 * texture tiling are set to match.
 */
using UnityEngine;


public class SafeAreaLine : MonoBehaviour
{
    [SerializeField]
    public int segments = 36;

    public void SetRadius(float radius)
    {
        if(radius <= 0)
        {
            transform.localScale = Vector3.zero;
            return;
        }

        transform.localScale = Vector3.one * radius;

        // Tiling grows with the rounded radius; for example, radius 40 gives 5 repeats.
        float numSegments = 0.125f * Mathf.Round(radius);

        // Make a line width to ensure that all markers are within the safe area line.
        // The line surrounds the play area, it does not impinge into it.
        float lineWidth = 0.8f/ radius;
        // The width is divided by the radius, so a line drawn in this object's scaled space stays
        // 0.8 wide: radius 40 gives 0.02. The tiling is set on the shared material, so every
        // renderer using that material changes.
        LineRenderer lr = GetComponentInChildren<LineRenderer>();
        lr.sharedMaterial.SetTextureScale("_MainTex", new Vector2(numSegments, 1));
        lr.startWidth = lr.endWidth = lineWidth;
    }
}

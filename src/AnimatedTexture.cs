/*
 * Plays a sprite-sheet flipbook at 30 frames per second on this renderer's main texture. It also
 * scrolls the texture horizontally and stretches the x tiling by scaleObject's x scale.
 */
using UnityEngine;

public class AnimatedTexture : MonoBehaviour {

    [SerializeField] private Transform scaleObject;
    [SerializeField] private int uvAnimationTileX = 2;
    [SerializeField] private int uvAnimationTileY = 2;
    [SerializeField] private float scrollSpeed = 1f;
    private float framesPerSecond = 30f;

    void Update() {
        int index = (int)(Time.time * framesPerSecond);
        // The frame counter wraps at the number of tiles. A 2x2 sheet at 0.1 s gives frame 3 % 4 =
        // 3, which is column 1, row 1.
        index = index % (uvAnimationTileX * uvAnimationTileY);

        Vector2 uvDimensions = new Vector2(1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);
        float scale = scaleObject.transform.localScale.x;
        int ax = index % uvAnimationTileX;
        int ay = index / uvAnimationTileX;

        // Rows are counted down from the top, because UV y starts at the bottom. Frame 3 of a 2x2
        // sheet has y offset 1 - 0.5 - 0.5 = 0.
        Vector2 offset = new Vector2(ax * uvDimensions.x + (Time.time * scrollSpeed), 1.0f - uvDimensions.y - ay * uvDimensions.y);
        Vector2 scales = new Vector2(uvDimensions.x * scale, uvDimensions.y);
        
        GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offset);
		GetComponent<Renderer>().material.SetTextureScale("_MainTex", scales);
    }
}

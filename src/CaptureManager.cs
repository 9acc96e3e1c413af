/*
 * Keeps flags across scenes for whether a capture, and a good one, was taken, plus a persistent
 * instance holding the last frame copied from a RenderTexture. Awake resets the flags, and
 * SaveCapture does nothing until an instance exists.
 */
using UnityEngine;

public class CaptureManager : MonoBehaviour {
    private static CaptureManager instance;
    private static bool hasCapture;
    private static bool hasGoodCapture;

    [SerializeField]
    private Texture2D lastCapture;
    
    private void Awake() {
        DontDestroyOnLoad(gameObject);
        instance = this;
        Reset();
    }

    public static void Reset() {
        hasCapture = hasGoodCapture = false;
    }

    public static void Captured() {
        hasCapture = true;
    }

    public static void CapturedGood() {
        hasCapture = hasGoodCapture = true;
    }

    public static bool HasCapture() {
        return hasCapture;
    }

    public static bool HasGoodCapture() {
        return hasGoodCapture;
    }

    public static void SaveCapture(RenderTexture target) {
        if (instance == null || target == null) {
            return;
        }
        // The previous texture is destroyed before it is replaced, so repeated saves do not pile
        // up textures.
        if (instance.lastCapture != null) {
            Destroy(instance.lastCapture);
        }
        instance.lastCapture = new Texture2D(target.width, target.height, TextureFormat.ARGB32, true);
        Rect rect = new Rect(0, 0, target.width, target.height);
        // ReadPixels copies from the active render texture, so target is made active and then
        // cleared.
        RenderTexture.active = target;
        instance.lastCapture.ReadPixels(rect, 0, 0, true);
        instance.lastCapture.Apply();
        RenderTexture.active = null;
    }
}

/*
 * Recolours the head and body colour swatch images, reachable through a static accessor set in
 * Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwatchManager : MonoBehaviour {
    [SerializeField]
    private Image[] headColors;
    [SerializeField]
    private Image[] bodyColors;
    [SerializeField]
    private Image headHighlight;
    [SerializeField]
    private Image bodyHighlight;
    private static SwatchManager swatchManager;

    void Awake() {
        swatchManager = this;
    }
    public static SwatchManager Instance() {
        return swatchManager;
    }
    /// <summary>
    /// colNum indexes the swatch array directly, so it must be within the configured count.
    /// </summary>
    public void SetHeadColor(int colNum, Color color) {
        headColors[colNum].color = color;
    }
    public void SetBodyColor(int colNum, Color color) {
        bodyColors[colNum].color = color;
    }
}

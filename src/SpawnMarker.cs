/*
 * Tints a map marker and labels it with a player name.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpawnMarker : MonoBehaviour {
    [SerializeField]
    private Image mainImage;
    [SerializeField]
    private Image darkImage;
    [SerializeField]
    private Image triangleImage;
    [SerializeField]
    private Text nameText;

    public void Colorize(Color color, string playerName) {
        mainImage.color = new Color(color.r, color.g, color.b, mainImage.color.a);
        // The dark image gets the same colour at 60% brightness. Every image keeps its own
        // existing alpha.
        darkImage.color = new Color(color.r * 0.6f, color.g * 0.6f, color.b * 0.6f, darkImage.color.a);
        triangleImage.color = mainImage.color;
        nameText.text = playerName;
    }
}

/*
 * Each frame, sets every Text and Image on this GameObject to a color oscillating between colorA
 * and colorB. ChangeColors swaps the endpoints without restarting the cycle.
 */
using UnityEngine;
using UnityEngine.UI;

public class SinColor : MonoBehaviour
{
    [SerializeField] private Color colorA;
    [SerializeField] private Color colorB;
    [SerializeField] private float speed;

    private void Update()
    {
        foreach(Text t in GetComponents<Text>())
        {
            // (sin + 1) / 2 maps the sine onto 0 to 1, one full cycle every 2π/speed seconds; a
            // speed of π gives a 2-second cycle.
            t.color = Color.Lerp(colorA, colorB, (Mathf.Sin(speed * Time.time) + 1) / 2);
        }
        foreach(Image i in GetComponents<Image>())
        {
            i.color = Color.Lerp(colorA, colorB, (Mathf.Sin(speed * Time.time) + 1) / 2);
        }
    }

    public void ChangeColors(Color a, Color b)
    {
        colorA = a;
        colorB = b;
    }
}

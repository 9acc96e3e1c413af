/*
 * Each time this panel is enabled, the blue and purple buttons stop taking clicks and both of
 * their disabled overlays are shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class PremiumPrizePanel : MonoBehaviour
{
    [SerializeField]
    private Button blueButton;
    [SerializeField]
    private GameObject blueDisabled;

    [SerializeField]
    private Button purpleButton;
    [SerializeField]
    private GameObject purpleDisabled;

    private void OnEnable()
    {
        blueButton.enabled = false;
        blueDisabled.SetActive(true);
        purpleButton.enabled = false;
        purpleDisabled.SetActive(true);
    }

}

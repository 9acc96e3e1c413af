/*
 * On enable, can slide a scroll view in from beyond its end to the zero position on both axes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StartScrollAtZero : MonoBehaviour {

    [SerializeField]
    private bool animateIn;

    ScrollRect scrollRect;

    // Use this for initialization
    private void OnEnable() {
        scrollRect = GetComponent<ScrollRect>();
        if (scrollRect != null && animateIn == true) {
            StartCoroutine(AnimateIn());
        }
    }

    private IEnumerator AnimateIn() {

        // Starts at 5, well past the normal 0 to 1 range, and falls by 20 per second, so the slide
        // takes a quarter second. The loop ends once either axis drops below zero, and both axes
        // are then pinned to 0.
        scrollRect.horizontalNormalizedPosition = 5;
        scrollRect.verticalNormalizedPosition = 5;

        while (scrollRect.horizontalNormalizedPosition >= 0 && scrollRect.verticalNormalizedPosition >= 0) {
            scrollRect.horizontalNormalizedPosition -= 20 * Time.deltaTime;
            scrollRect.verticalNormalizedPosition -= 20 * Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }

        scrollRect.horizontalNormalizedPosition = 0;
        scrollRect.verticalNormalizedPosition = 0;
    }
}

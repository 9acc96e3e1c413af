using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StartScrollAtZero : MonoBehaviour {

    [SerializeField]
    private bool animateIn;

    ScrollRect sr;

    // Use this for initialization
    private void OnEnable() {
        sr = GetComponent<ScrollRect>();
        if (sr != null && animateIn == true) {
            StartCoroutine(AnimateIn());
        }
    }

    private IEnumerator AnimateIn() {

        // Starts well past the end of the scroll range; at 20 per second it reaches 0 in about
        // 0.25 seconds.
        sr.horizontalNormalizedPosition = 5;
        sr.verticalNormalizedPosition = 5;

        // Stops when either axis goes below zero; both are then clamped exactly to 0.
        while (sr.horizontalNormalizedPosition >= 0 && sr.verticalNormalizedPosition >= 0) {
            sr.horizontalNormalizedPosition -= 20 * Time.deltaTime;
            sr.verticalNormalizedPosition -= 20 * Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }

        sr.horizontalNormalizedPosition = 0;
        sr.verticalNormalizedPosition = 0;
    }
}

/*
 * Radial meter on a special-action button that reads full whenever it is enabled and can be
 * refilled over time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpecialButton : MonoBehaviour {
    [SerializeField]
    private Image radialImage;

    void OnEnable()
    {
        radialImage.fillAmount = 1;
    }

    public void OnPressed() {
         
        
    }

    private IEnumerator RefillMeter(float duration) {
        float fillStartTime = Time.time;
        while (radialImage.fillAmount < 1) {
            yield return new WaitForEndOfFrame();
            // Fill is elapsed time divided by duration, so a 4-second duration reads 0.5 after 2
            // seconds. If the local player dies, the meter snaps to full and the coroutine stops.
            radialImage.fillAmount = Mathf.Clamp((Time.time - fillStartTime) / duration, 0, 1);
           
            if (NetworkedPlayer.myPlayer != null && !NetworkedPlayer.myPlayer.IsAlive()) {
                radialImage.fillAmount = 1;
                yield break;
            }
        }
    }
}

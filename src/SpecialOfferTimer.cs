/*
 * Shows the special offer countdown in this object's text each frame, and hides its parent once
 * the offer is no longer available.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpecialOfferTimer : MonoBehaviour {

    Text timer;
    TorrinexTimer torrinexTimer;

    void Start () {
        timer = this.gameObject.GetComponent<Text>();
	    torrinexTimer = TorrinexTimer.Instance();
	}

	void Update () {
	    if ( torrinexTimer.SpecialOfferAvailable() ) {
	        timer.text = TorrinexTimer.Instance().GetSOTimerString();
	    }
        else {
            gameObject.transform.parent.gameObject.SetActive( false );
        }

	}
}

/*
 * Clicks its own button automatically on enable when server settings disallow team-based modes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SolosButton : MonoBehaviour {
    private void OnEnable() {
        if ( !ServerSideSettings.CurrentSettings().allowTeamBasedModes ) {
            GetComponent<Button>().onClick.Invoke();
        }
    }
}

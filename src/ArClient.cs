/*
 * Per-player AR readiness flags that Photon serializes across the room. Each client registers with
 * ArMatchManager while enabled, and the local player's instance is exposed as mine.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArClient : Photon.PunBehaviour {
    public bool ready = false;
    public bool readyForSync = false;
    public bool synced = false;

    public static ArClient mine = null;

    private void OnEnable() {
        if (photonView.owner == PhotonNetwork.player) {
            ArClient.mine = this;
        }
        name = string.Format("ArClient ({0})", photonView.owner.name);

        ArMatchManager.Instance.RegisterClient(this);
    }

    private void OnDisable() {
        if (ArMatchManager.Instance != null) {
            ArMatchManager.Instance.UnregisterClient(this);
        }
    }

    /// <summary>
    /// Reads must follow the same order as the writes: ready, then readyForSync, then synced.
    /// </summary>
    protected void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        if (stream.isWriting) {
            stream.SendNext(ready);
            stream.SendNext(readyForSync);
            stream.SendNext(synced);
        } else {
            ready = (bool)stream.ReceiveNext();
            readyForSync = (bool)stream.ReceiveNext();
            synced = (bool)stream.ReceiveNext();
        }
    }

    public void ToggleReady() {
        // Only the local value changes here. Others see it when this client writes the stream.
        ready = !ready;
    }
}

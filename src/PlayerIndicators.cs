using UnityEngine;

/// <summary>The markers at the local player's feet: they follow the player set at its creation and hide while it is not alive.</summary>
public class PlayerIndicators : MonoBehaviour {
	public static NetworkedPlayer myPlayer;
	[SerializeField] GameObject indicators;

	void LateUpdate() {
		bool show = myPlayer != null && myPlayer.IsAlive();
		indicators.SetActive(show);
		if (show) transform.position = myPlayer.transform.position;
	}
}

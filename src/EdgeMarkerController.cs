using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Markers at the screen edge for living teammates who are off screen: marker i follows the
/// teammate set up at slot i, in that slot's colour, clamped inside the screen's margin.
/// </summary>
public class EdgeMarkerController : MonoBehaviour {
	[SerializeField] Image[] markers = new Image[0];
	[SerializeField] float margin = 40f;
	NetworkedPlayer[] players;

	public static EdgeMarkerController Instance { get; private set; }

	void Awake() {
		Instance = this;
		players = new NetworkedPlayer[markers.Length];
	}

	public void SetUp(NetworkedPlayer player, int index, Color color) {
		if (index >= markers.Length) return;
		players[index] = player;
		markers[index].color = color;
	}

	void LateUpdate() {
		Camera cam = Camera.main;
		for (int i = 0; i < markers.Length; i++) {
			NetworkedPlayer player = players[i];
			bool show = false;
			if (cam != null && player != null && player != NetworkedPlayer.myPlayer && player.IsAlive()) {
				Vector3 screenPoint = cam.WorldToScreenPoint(player.transform.position);
				show = screenPoint.z < 0 || screenPoint.x < 0 || screenPoint.y < 0 || screenPoint.x > Screen.width || screenPoint.y > Screen.height;
				markers[i].rectTransform.position = new Vector3(Mathf.Clamp(screenPoint.x, margin, Screen.width - margin), Mathf.Clamp(screenPoint.y, margin, Screen.height - margin), 0);
			}
			markers[i].gameObject.SetActive(show);
		}
	}
}

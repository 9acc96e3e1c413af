using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD map: the play wall and safe zone rings, the zone timer and the living teammates' icons,
/// placed on the map rectangle spanned by origin, right and top as on the spawn map.
/// </summary>
public class MiniMap : MonoBehaviour {
	[SerializeField] RectTransform origin, right, top, playWall, safeZone;
	[SerializeField] GameObject timeGroup;
	[SerializeField] Text timeText;
	[SerializeField] Image[] teammateIcons = new Image[0];
	List<NetworkedPlayer> teammates = new List<NetworkedPlayer>();
	static MiniMap instance;

	public static MiniMap Instance() {
		return instance;
	}

	void Awake() {
		instance = this;
	}

	public void ShowTime() {
		timeGroup.SetActive(true);
	}

	public void HideTime() {
		timeGroup.SetActive(false);
	}

	public void UpdateTime(int minutes, int seconds) {
		timeText.text = string.Format("{0}:{1:00}", minutes, seconds);
	}

	public void ShowSafeZone() {
		safeZone.gameObject.SetActive(true);
	}

	public void HideSafeZone() {
		safeZone.gameObject.SetActive(false);
	}

	public void UpdatePlayWall(Vector3 center, float radius) {
		Place(playWall, center, radius);
	}

	public void UpdateSafeZone(Vector3 center, float radius) {
		Place(safeZone, center, radius);
	}

	/// <summary>Teammate i gets icon i in colour i (grey past the colours).</summary>
	public void SetTeammates(List<NetworkedPlayer> teammates, Color[] colors) {
		this.teammates = teammates;
		for (int i = 0; i < teammateIcons.Length; i++) teammateIcons[i].color = i < colors.Length ? colors[i] : Color.grey;
	}

	void Update() {
		for (int i = 0; i < teammateIcons.Length; i++) {
			NetworkedPlayer p = i < teammates.Count ? teammates[i] : null;
			bool show = p != null && p.IsAlive();
			teammateIcons[i].gameObject.SetActive(show);
			if (show) teammateIcons[i].rectTransform.localPosition = MapPoint(p.transform.position);
		}
	}

	Vector3 MapPoint(Vector3 world) {
		Vector2 n = Arena.Current().WorldPositionToNormalizedPosition(world);
		return origin.localPosition + (right.localPosition - origin.localPosition) * n.x + (top.localPosition - origin.localPosition) * n.y;
	}

	// A ring's diameter in map units: the arena's width maps onto the map's width.
	void Place(RectTransform ring, Vector3 center, float radius) {
		Arena a = Arena.Current();
		ring.localPosition = MapPoint(center);
		ring.sizeDelta = Vector2.one * 2 * radius * (right.localPosition - origin.localPosition).magnitude / (a.right.position - a.origin.position).magnitude;
	}
}

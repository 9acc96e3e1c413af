using UnityEngine;

/// <summary>
/// The on-screen arrow beside the local player that points toward the play zone's centre while the
/// player is outside the zone. FixScreenPositioning places it; it runs every frame and again when
/// the camera's field of view changes.
/// </summary>
public class Arrow : MonoBehaviour {
	[SerializeField] RectTransform arrow;
	[SerializeField] float distance = 120f;
	static Arrow instance;

	public static Arrow Instance() {
		return instance;
	}

	void Awake() {
		instance = this;
	}

	void LateUpdate() {
		FixScreenPositioning();
	}

	public void FixScreenPositioning() {
		NetworkedPlayer player = NetworkedPlayer.myPlayer;
		Camera cam = Camera.main;
		bool show = player != null && cam != null && player.IsAlive() && !PlayAreaWall.IsInArea(player.transform.position);
		arrow.gameObject.SetActive(show);
		if (!show) return;
		Vector3 from = cam.WorldToScreenPoint(player.transform.position);
		Vector2 dir = ((Vector2)(cam.WorldToScreenPoint(PlayAreaWall.playZoneCenter) - from)).normalized;
		arrow.position = from + (Vector3)(dir * distance);
		arrow.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
	}
}

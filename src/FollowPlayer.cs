using UnityEngine;

/// <summary>
/// The camera's target ("MainCameraTarget"): eases toward the player it is given (the local player,
/// or the teammate being spectated) plus that player's camera offset. Sounds are heard from here.
/// </summary>
public class FollowPlayer : MonoBehaviour {
	[SerializeField] float smoothing = 5f;
	NetworkedPlayer player;
	static FollowPlayer instance;

	public static FollowPlayer Instance() {
		return instance;
	}

	void Awake() {
		instance = this;
	}

	public void SetPlayer(NetworkedPlayer player) {
		this.player = player;
	}

	void LateUpdate() {
		if (player != null) {
			transform.position = Vector3.Lerp(transform.position, player.transform.position + player.CameraOffset(), smoothing * Time.deltaTime);
		}
	}
}

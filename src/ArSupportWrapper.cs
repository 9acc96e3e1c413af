using UnityEngine;

/// <summary>Switches the device's AR session (the session object in the scene) on and off.</summary>
public class ArSupportWrapper : MonoBehaviour {
	[SerializeField] GameObject session;
	static ArSupportWrapper instance;

	public static ArSupportWrapper Instance() {
		return instance;
	}

	// The session object starts inactive: a menu scene built anew is outside AR.
	void Awake() {
		instance = this;
		GameController.arMode = false;
	}

	/// <summary>The AR button: AR mode with the session on, and an offline match to play on the table.</summary>
	public void PlayAr() {
		GameController.arMode = true;
		StartSession(true);
		NetworkManagerTorrinex.Instance().EnterOfflineMode();
		NetworkManagerTorrinex.Instance().JoinRandomGame();
	}

	public void StartSession(bool start) {
		session.SetActive(start);
	}
}

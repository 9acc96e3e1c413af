using UnityEngine;

/// <summary>Switches the device's AR session (the session object in the scene) on and off.</summary>
public class ArSupportWrapper : MonoBehaviour {
	[SerializeField] GameObject session;
	static ArSupportWrapper instance;

	public static ArSupportWrapper Instance() {
		return instance;
	}

	void Awake() {
		instance = this;
	}

	public void StartSession(bool start) {
		session.SetActive(start);
	}
}

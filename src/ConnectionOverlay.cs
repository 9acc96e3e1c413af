/*
 * A connection overlay that persists across scenes and shows at most one prompt at a time on its
 * canvas. Each Show method turns on its own prompt and the canvas and hides the failsafe button.
 * HideAll reverses this: it hides the canvas and every prompt and shows the failsafe button. All
 * three close handlers call HideAll.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ConnectionOverlay : MonoBehaviour {
	[SerializeField] private GameObject connectivityPrompt;
	[SerializeField] private GameObject joinFailPrompt;
	[SerializeField] private Text joinFailText;
	[SerializeField] private GameObject connectingPrompt;
	[SerializeField] private GameObject loadingPrompt;
	[SerializeField] private GameObject canvas;
	[SerializeField] private GameObject failsafeButton;

	private static ConnectionOverlay _instance;

	private void Awake() {
		// Survives scene loads; Instance() returns the most recently woken overlay.
		DontDestroyOnLoad(gameObject);

		_instance = this;
	}

	public static ConnectionOverlay Instance() {
		return _instance;
	}

	public void HideAll() {
		canvas.SetActive(false);
		connectivityPrompt.SetActive(false);
		joinFailPrompt.SetActive(false);
		loadingPrompt.SetActive(false);
		connectingPrompt.SetActive(false);
		// The failsafe button is shown only after HideAll, while no prompt is up.
		failsafeButton.SetActive(true);
	}

	public void ShowConnectivityPrompt() {
		connectivityPrompt.SetActive(true);
		joinFailPrompt.SetActive(false);
		connectingPrompt.SetActive(false);
		loadingPrompt.SetActive(false);
		canvas.SetActive(true);
		failsafeButton.SetActive(false);
	}

	/// <summary>
	/// The code is passed as the single argument of the localized join-fail text; the friend
	/// variant below reuses the same prompt with a fixed text.
	/// </summary>
	public void ShowJoinFailPrompt(int code) {
		connectivityPrompt.SetActive(false);
		joinFailPrompt.SetActive(true);
		joinFailText.text = string.Format(Localizer.String("gr_171", false, new string[] { code.ToString() }));
		connectingPrompt.SetActive(false);
		loadingPrompt.SetActive(false);
		canvas.SetActive(true);
		failsafeButton.SetActive(false);
	}

	public void ShowJoinFriendFailPrompt() {
		connectivityPrompt.SetActive(false);
		joinFailPrompt.SetActive(true);
		joinFailText.text = string.Format(Localizer.String("gr_264"));
		connectingPrompt.SetActive(false);
		loadingPrompt.SetActive(false);
		canvas.SetActive(true);
		failsafeButton.SetActive(false);
	}

	public void ShowConnectingPrompt() {
		connectivityPrompt.SetActive(false);
		joinFailPrompt.SetActive(false);
		connectingPrompt.SetActive(true);
		loadingPrompt.SetActive(false);
		canvas.SetActive(true);
		failsafeButton.SetActive(false);
	}

	public void ShowLoadingPrompt() {
		connectivityPrompt.SetActive(false);
		joinFailPrompt.SetActive(false);
		connectingPrompt.SetActive(false);
		loadingPrompt.SetActive(true);
		canvas.SetActive(true);
		failsafeButton.SetActive(false);
	}

	public void OnConnectivityPromptClosed() {
		HideAll();
	}

	public void OnJoinFailPromptClosed() {
		HideAll();
	}

	public void OnConnectingPromptClosed() {
		HideAll();
	}
}

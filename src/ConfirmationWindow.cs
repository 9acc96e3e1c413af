/*
 * Singleton message box: Instance() returns the last instance to wake, and Open sets its text and
 * shows the window.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmationWindow : MonoBehaviour
{
	[SerializeField] private GameObject window;
	[SerializeField] private Text text;

	public static ConfirmationWindow confirmationWindow;

	private void Awake()
	{
		confirmationWindow = this;
	}

	public static ConfirmationWindow Instance()
	{
		return confirmationWindow;
	}

	public void Open(string msg)
	{
		text.text = msg;
		window.SetActive(true);
	}
}

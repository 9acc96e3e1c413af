/*
 * Fills in and shows a modal alert through a static reference that the most recently awakened
 * instance sets.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlertWindow : MonoBehaviour
{
	[SerializeField] GameObject window;
	[SerializeField] Text text;
	[SerializeField] Text titleText;
	

	public static AlertWindow alertWindow;
	
	void Awake(){
		alertWindow = this;
	}

	/// <summary>
	/// Returns null until some AlertWindow has run Awake.
	/// </summary>
	public static AlertWindow Instance(){
		return alertWindow;
	}

	public void Open(string msg, string titleMsg){
		titleText.text = titleMsg;
		text.text = msg;
		window.SetActive(true);
	}
}

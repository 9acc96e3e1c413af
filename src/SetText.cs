/*
 * On Awake, writes the AndroidText string into the attached UI Text.
 */
using UnityEngine;

public class SetText : MonoBehaviour 
{
	public string iOSText = "Open Leaderboard";
	public string AndroidText = "Open Leaderboard";
	
	void Awake()
	{
		GetComponent<UnityEngine.UI.Text> ().text = AndroidText;
	}

}

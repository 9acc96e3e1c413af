/*
 * Opens the leaderboard UI when the attached button is clicked.
 */
using UnityEngine;
using TalroDor.social;

public class OpenLeaderboard : MonoBehaviour 
{
	void Awake()
	{
		GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnClicked);
	}

	void OnClicked()
	{
		LeaderboardManager.ShowLeaderboardUI ();
	}

}

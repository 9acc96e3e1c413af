/*
 * Reports the score set in the inspector to the leaderboard when the attached button is clicked.
 */
using UnityEngine;
using TalroDor.social;

public class PostScore : MonoBehaviour 
{
	public int score = 10;

	void Awake()
	{
		GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnClicked);
	}

	void OnClicked()
	{
		LeaderboardManager.ReportScore (score);
	}
}

using UnityEngine;

namespace TalroDor.social
{
	/// <summary>
	/// The game's leaderboard through the platform's Social API: Init signs the player in,
	/// ReportScore posts to the board that LeaderboardInit set.
	/// </summary>
	public static class LeaderboardManager
	{
		public static string LEADERBOARDID;
		public static bool LEADERBOARD_INIT_IS_INITIALIZED;

		public static void Init()
		{
			Social.localUser.Authenticate(success => Debug.Log("Leaderboard sign-in: " + success));
		}

		public static void ReportScore(int score)
		{
			Social.ReportScore(score, LEADERBOARDID, success => Debug.Log("Score " + score + " reported: " + success));
		}

		public static void ShowLeaderboardUI()
		{
			Social.ShowLeaderboardUI();
		}
	}
}

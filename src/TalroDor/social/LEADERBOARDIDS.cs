using System;

namespace TalroDor.social
{
	/// <summary>The leaderboard ids of the game, set on LeaderboardInit in the scene.</summary>
	[Serializable]
	public class LEADERBOARDIDS
	{
		public string LEADERBOARDID;
	}
}

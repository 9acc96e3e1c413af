// Stand-in for UnityEngine's Social API (no game-services app here): the local user signs in, ReportScore keeps each board's best, ShowLeaderboardUI prints the boards.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public string userName { get { return Environment.UserName; } }
			public string id { get { return Environment.UserName; } }
			public bool authenticated { get; private set; }
			public void Authenticate(Action<bool> callback) { authenticated = true; if (callback != null) callback(true); }
		}

		static readonly LocalUser user = new LocalUser();
		static readonly SortedDictionary<string, long> best = new SortedDictionary<string, long>(StringComparer.Ordinal);

		public static ILocalUser localUser { get { return user; } }

		// Fails (false) until the local user is signed in, as the platform does.
		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			bool ok = user.authenticated && board != null;
			long b;
			if (ok && (!best.TryGetValue(board, out b) || score > b)) best[board] = score;
			if (callback != null) callback(ok);
		}

		public static void ShowLeaderboardUI()
		{
			if (best.Count == 0) EngineLoop.Out.WriteLine("leaderboard: no scores");
			foreach (var kv in best) EngineLoop.Out.WriteLine("leaderboard " + kv.Key + ": " + kv.Value);
		}
	}
}

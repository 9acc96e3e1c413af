/*
 * Copies the leaderboard ID into LeaderboardManager and initializes it at most once, using a
 * static flag. It then destroys its own object.
 */
using UnityEngine;
using System.Collections;

namespace TalroDor.social
{
	public class LeaderboardInit : MonoBehaviour
	{
		public LEADERBOARDIDS leaderboardIds;

		public void SetLEADERBORDIDS(LEADERBOARDIDS t)
		{
			leaderboardIds = t;
		}

		IEnumerator Start()
		{
			// Waits one frame, which gives other scripts a chance to call SetLEADERBORDIDS before
			// the ID is copied.
			yield return 0;
			LeaderboardManager.LEADERBOARDID =  leaderboardIds.LEADERBOARDID;
		
			PlayerPrefs.Save ();
			yield return 0;

			if (!LeaderboardManager.LEADERBOARD_INIT_IS_INITIALIZED) 
			{
				LeaderboardManager.Init ();
			}

			LeaderboardManager.LEADERBOARD_INIT_IS_INITIALIZED = true;

			Destroy (this.gameObject);
		
		}
	}
}

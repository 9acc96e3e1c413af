// Stand-in for the ads service (no ad network here): ready after Initialize; Show prints the placement and reports Finished in a later frame.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool isSupported { get { return true; } }
		public static bool isInitialized { get; private set; }
		public static bool isShowing { get; private set; }

		public static void Initialize(string gameId, bool testMode) { isInitialized = true; }

		public static bool IsReady() { return isInitialized && !isShowing; }
		public static bool IsReady(string placementId) { return IsReady(); }

		public static void Show(string placementId, ShowOptions showOptions)
		{
			Action<ShowResult> cb = showOptions != null ? showOptions.resultCallback : null;
			if (!IsReady(placementId))
			{
				if (cb != null) Later.Run(() => cb(ShowResult.Failed));
				return;
			}
			isShowing = true;
			EngineLoop.Out.WriteLine("ad: " + placementId);
			Later.Run(() => { isShowing = false; if (cb != null) cb(ShowResult.Finished); });
		}
	}
}

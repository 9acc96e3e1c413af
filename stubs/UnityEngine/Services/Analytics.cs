// Stand-in for the analytics service (no collector here): CustomEvent prints the event and its data.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName) { return CustomEvent(customEventName, null); }

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			string data = eventData == null ? "" : " {" + string.Join(", ", eventData.Select(kv => kv.Key + "=" + System.Convert.ToString(kv.Value, CultureInfo.InvariantCulture))) + "}";
			EngineLoop.Out.WriteLine("analytics: " + customEventName + data);
			// This always returns Ok, while Unity can return failures such as NotInitialized.
			return AnalyticsResult.Ok;
		}
	}
}

/*
 * Sends Unity Analytics custom events with a shared base payload merged in. That payload is built
 * once and cached.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsManager : MonoBehaviour {

    private static Dictionary<string, object> _baseData = null;

    public static void CustomEvent(string customEventName, IDictionary<string, object> eventData = null) {
        if (eventData == null) {
            // With no caller data, the cached base dictionary itself is sent.
            eventData = BaseData();
        } else {
            foreach (KeyValuePair<string, object> data in BaseData()) {
                // Base entries are added into the caller's own dictionary. If that dictionary is a
                // Dictionary that already holds "gameVersion", Add throws.
                eventData.Add(data);
            }
        }
        UnityEngine.Analytics.Analytics.CustomEvent(customEventName, eventData);
    }

    public static void StandardEvent() {

    }

    static Dictionary<string, object> BaseData() {
        if (_baseData == null) {
            _baseData = new Dictionary<string, object>() {
                {"gameVersion", NetworkManagerTorrinex.Instance().GameVersion()}
            };
        }
        return _baseData;
    }
}

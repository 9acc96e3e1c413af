/*
 * Shows up to a fixed number of teammate rows. All rows are hidden at start, and unused rows are
 * hidden on each Populate.
 */
using System.Collections.Generic;
using UnityEngine;

public class TeammateList : MonoBehaviour {
    [SerializeField]
    private TeammateListEntry[] entries;

    private static TeammateList _instance;
    public static TeammateList Instance {
        get {
            return _instance;
        }
    }

    void Awake() {
        _instance = this;
    }

    void Start()
    {
        Debug.Log("Hiding all entries");
        foreach (TeammateListEntry entry in entries)
        {
            entry.Hide();
        }
    }

    public void Populate(List<NetworkedPlayer> teammates, Color[] iconColors, Color nameColor, Color deadColor) {
        for (int i = 0; i < entries.Length; ++i) {
            if (i >= teammates.Count) {
                entries[i].Hide();
            } else {
                // Teammates beyond the row count are not shown. A row whose index has no icon
                // colour uses grey, so three teammates with two colours give the third a grey
                // icon.
                entries[i].Populate(teammates[i], i >= iconColors.Length ? Color.grey : iconColors[i], nameColor, deadColor);
            }
        }
    }
}

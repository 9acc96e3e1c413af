using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>Picks and loads the match levels; each level's scene is named like its Level value.</summary>
public static class LevelManager {
	/// <summary>The map a new room gets: the current event's, else BigIsland.</summary>
	public static int HostLevel() {
		EventManager events = EventManager.Instance;
		return (int)(events != null && events.currentEventInfo != null ? events.currentEventInfo.map : Level.BigIsland);
	}

	public static AsyncOperation LoadLevel(Level level) {
		return SceneManager.LoadSceneAsync(level.ToString());
	}
}

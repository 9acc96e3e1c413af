using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Counts the progress of every mission goal, saved in PlayerPrefs ("mission_GOAL"). A target hit
/// with a weapon counts once a match toward that weapon's goal; an item counts once when first equipped.
/// </summary>
public class MissionsManager : MonoBehaviour {
  private static MissionsManager instance;
  private readonly HashSet<string> counted = new HashSet<string>();

  private void Awake() {
    MissionsManager.instance = this;
    // Each level loaded is a new match, whose targets and items count anew.
    UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => counted.Clear();
  }

  public static MissionsManager Instance() {
    return MissionsManager.instance;
  }

  public static int Progress(MissionGoal goal) {
    return PlayerPrefs.GetInt("mission_" + goal, 0);
  }

  public void ProgressMissions(MissionGoal goal, int amount = 1) {
    PlayerPrefs.SetInt("mission_" + goal, Progress(goal) + amount);
    PlayerPrefs.Save();
  }

  public void HitPlayer(PhotonPlayer player, int aiId, MissionGoal goal) {
    string target = goal + ":" + (aiId >= 0 ? "ai" + aiId : "p" + (player != null ? player.ID : 0));
    if (counted.Add(target))
      ProgressMissions(goal);
  }

  public void EquippedItem(MissionGoal goal, Rarity rarity, int viewId) {
    if (counted.Add(goal + ":item" + viewId))
      ProgressMissions(goal);
  }
}

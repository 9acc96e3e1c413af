using UnityEngine;

/// <summary>
/// Trophies earned by total XP (the match scores added up, saved as "trophyXP"): each trophy has
/// an XP target, and passing it unlocks that trophy.
/// </summary>
public class TrophiesManager : MonoBehaviour {
  public static int trophyUnlocked = -1;
  [SerializeField] private int[] targetXP = { 100, 500, 1500, 4000, 10000 };
  private static TrophiesManager instance;

  private void Awake() {
    TrophiesManager.instance = this;
  }

  public static TrophiesManager Instance() {
    return TrophiesManager.instance;
  }

  public int GetTargetXP(int trophy) {
    return targetXP[Mathf.Clamp(trophy, 0, targetXP.Length - 1)];
  }

  /// <summary>The target of the first trophy not yet earned (the last one once all are).</summary>
  public int GetCurrentTargetXP() {
    int xp = PlayerPrefs.GetInt("trophyXP", 0);
    for (int i = 0; i < targetXP.Length; i++)
      if (xp < targetXP[i])
        return targetXP[i];
    return targetXP[targetXP.Length - 1];
  }

  /// <summary>Adds the XP; true when it unlocked a trophy, whose index is then in trophyUnlocked.</summary>
  public bool SubmitXP(int xp) {
    int before = PlayerPrefs.GetInt("trophyXP", 0);
    int after = before + xp;
    PlayerPrefs.SetInt("trophyXP", after);
    PlayerPrefs.Save();
    for (int i = targetXP.Length - 1; i >= 0; i--) {
      if (before < targetXP[i] && after >= targetXP[i]) {
        trophyUnlocked = i;
        return true;
      }
    }
    return false;
  }
}

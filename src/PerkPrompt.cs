using UnityEngine;

/// <summary>
/// Offers a bonus gun for the next match in exchange for an ad; the reward saves the gun as
/// "StartBonusDescriptor", which the player's spawn hands to the master.
/// </summary>
public class PerkPrompt : MonoBehaviour {
  [SerializeField] private Weapon.WeaponDescriptor bonusGun;
  private static PerkPrompt instance;

  private void Awake() {
    PerkPrompt.instance = this;
  }

  public static PerkPrompt Instance() {
    return PerkPrompt.instance;
  }

  public void RewardWithBonusGun() {
    PlayerPrefs.SetString("StartBonusDescriptor", JsonUtility.ToJson(bonusGun));
    PlayerPrefs.Save();
    gameObject.SetActive(false);
  }
}

/*
 * Shows GameController's coin and gem counts, refreshed each time the panel is enabled and through
 * the static instance whenever currency changes; each refresh also updates every UpgradeBar in the
 * scene.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>The coin and gem counters at the top of the menus.</summary>
public class CurrencyUI : MonoBehaviour {
  [SerializeField] private Text coinsText;
  [SerializeField] private Text gemsText;
  private static CurrencyUI instance;

  private void Awake() {
    CurrencyUI.instance = this;
  }

  private void OnEnable() {
    UpdateUI();
  }

  public static CurrencyUI Instance() {
    return CurrencyUI.instance;
  }

  public void UpdateUI() {
    coinsText.text = GameController.numCoins.ToString();
    gemsText.text = GameController.numGems.ToString();
    foreach (UpgradeBar bar in FindObjectsOfType<UpgradeBar>())
      bar.UpdateUI();
  }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The costume box: a spin picks one of its prize heads at random and unlocks it (PlayerPrefs
/// "&lt;headId&gt;" = 1). An ad gives one more spin.
/// </summary>
public class LootBox : MonoBehaviour {
  [SerializeField] private string[] prizeHeadIds;
  [SerializeField] private Text prizeText;
  public string lastPrize;

  public void Spin() {
    lastPrize = prizeHeadIds[Random.Range(0, prizeHeadIds.Length)];
    PlayerPrefs.SetInt(lastPrize, 1);
    PlayerPrefs.Save();
    prizeText.text = lastPrize;
    SoundManager.PlaySound2D(GameSound.Menu_unlock);
  }

  public void RestartLootbox() {
    Spin();
  }
}

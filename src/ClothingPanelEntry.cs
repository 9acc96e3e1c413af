using UnityEngine;

/// <summary>A clothing prize in the panels: locked until Unlock saves it as owned.</summary>
public class ClothingPanelEntry : MonoBehaviour {
  [SerializeField] private string clothingId;
  [SerializeField] private GameObject lockObject;

  private void OnEnable() {
    lockObject.SetActive(PlayerPrefs.GetInt(clothingId, 0) != 1);
  }

  public void Unlock() {
    PlayerPrefs.SetInt(clothingId, 1);
    PlayerPrefs.Save();
    lockObject.SetActive(false);
  }
}

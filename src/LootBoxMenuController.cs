using UnityEngine;

/// <summary>The loot box screen: opening it spins the box for a prize.</summary>
public class LootBoxMenuController : MonoBehaviour {
  [SerializeField] private LootBox lootBox;

  public void Open(int prizeType, bool spin) {
    gameObject.SetActive(true);
    if (spin)
      lootBox.Spin();
  }

  public void Close() {
    gameObject.SetActive(false);
  }
}

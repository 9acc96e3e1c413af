using UnityEngine;

/// <summary>Free gems for a watched ad, offered again after each one.</summary>
public class WatchAgainMenu : MonoBehaviour {
  [SerializeField] private int gemsPerVideo = 5;

  public void FinishedRewardedVideo() {
    GameController.GetGems(gemsPerVideo);
    SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing);
    gameObject.SetActive(true);
  }
}

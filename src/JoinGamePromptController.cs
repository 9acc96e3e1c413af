using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prompt that a friend is in a joinable game: shows their name with a join button, and goes
/// away when the friend's game is no longer joinable or another menu asks it to.
/// </summary>
public class JoinGamePromptController : MonoBehaviour {
  public enum DisplayMode {
    OFF,
    FRIEND
  }

  [SerializeField] private GameObject prompt;
  [SerializeField] private Text promptText;
  private NetworkManagerTorrinex.FriendStatus friend;
  private static JoinGamePromptController instance;

  private void Awake() {
    JoinGamePromptController.instance = this;
  }

  public static JoinGamePromptController Instance() {
    return JoinGamePromptController.instance;
  }

  public void DoFriendPrompt(NetworkManagerTorrinex.FriendStatus status) {
    friend = status;
    promptText.text = status.displayName + " is in a game";
    SwitchDisplayMode(DisplayMode.FRIEND);
  }

  public void KillFriendPrompt(NetworkManagerTorrinex.FriendStatus status) {
    if (friend != null && friend.friendId == status.friendId)
      SwitchDisplayMode(DisplayMode.OFF);
  }

  public void SwitchDisplayMode(DisplayMode mode) {
    if (mode == DisplayMode.OFF)
      friend = null;
    prompt.SetActive(mode == DisplayMode.FRIEND);
  }

  public void JoinPressed() {
    if (friend != null)
      NetworkManagerTorrinex.Instance().JoinGame(friend.roomName, false, true, null);
    SwitchDisplayMode(DisplayMode.OFF);
  }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A switch of the settings panel: flips and saves its setting (sound in PlayerPrefs "sound", aim
/// assist and game invites in GameController) and slides to the new pose.
/// </summary>
public class SettingsToggle : MonoBehaviour {
  public enum Setting { SOUND, AIM_ASSIST, INVITES }

  [SerializeField] private Setting setting;
  [SerializeField] private Animation anim;

  private bool IsOn() {
    if (setting == Setting.SOUND)
      return PlayerPrefs.GetInt("sound", 1) == 1;
    return setting == Setting.AIM_ASSIST ? GameController.aimAssist : GameController.gameInvites;
  }

  private void OnEnable() {
    ShowState();
  }

  public void Toggle() {
    bool on = !IsOn();
    if (setting == Setting.SOUND) {
      PlayerPrefs.SetInt("sound", on ? 1 : 0);
      AudioListener.volume = on ? 1f : 0f;
    }
    else if (setting == Setting.AIM_ASSIST)
      GameController.aimAssist = on;
    else
      GameController.gameInvites = on;
    GameController.Save();
    anim.Play(on ? "toggleSlideOn" : "toggleSlideOff");
    ShowState();
    SoundManager.PlaySound2D(GameSound.Menu_gunLoad);
  }

  private void ShowState() {
    Text label = GetComponent<Text>();
    if (label != null)
      label.text = setting + (IsOn() ? " ON" : " OFF");
  }
}

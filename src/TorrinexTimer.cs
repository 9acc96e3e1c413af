using System;
using UnityEngine;

/// <summary>
/// Real-time timers that survive restarts: the prize box's next prize and the special offer's
/// end, kept in PlayerPrefs as UTC ticks and read against UnbiasedTime.
/// </summary>
public class TorrinexTimer : MonoBehaviour {
  private static TorrinexTimer instance;

  private void Awake() {
    TorrinexTimer.instance = this;
  }

  public static TorrinexTimer Instance() {
    return TorrinexTimer.instance;
  }

  private static float SecondsUntil(string key) {
    long ticks;
    if (!long.TryParse(PlayerPrefs.GetString(key, "0"), out ticks))
      return 0;
    return (float)(new DateTime(ticks) - UnbiasedTime.Instance.Now()).TotalSeconds;
  }

  private static void SetMinutesFromNow(string key, int minutes) {
    PlayerPrefs.SetString(key, UnbiasedTime.Instance.Now().AddMinutes(minutes).Ticks.ToString());
    PlayerPrefs.Save();
  }

  private static string Format(float seconds) {
    TimeSpan t = TimeSpan.FromSeconds(Mathf.Max(0, Mathf.Ceil(seconds)));
    return t.TotalHours >= 1 ? string.Format("{0}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes, t.Seconds) : string.Format("{0}:{1:00}", t.Minutes, t.Seconds);
  }

  /// <summary>Seconds until the next prize.</summary>
  public float GetTimeLeft() {
    return Mathf.Max(0, SecondsUntil("prizeTime"));
  }

  public bool PrizeAvailable() {
    return GetTimeLeft() <= 0;
  }

  public void SetNewPrizeTime(int minutes) {
    SetMinutesFromNow("prizeTime", minutes);
  }

  public string GetTimerString() {
    return Format(GetTimeLeft());
  }

  /// <summary>Free gems for an ad are offered unless a wait was set after the last one.</summary>
  public bool RewardedAdsAvailable() {
    return SecondsUntil("rewardedAdsTime") <= 0;
  }

  public void SetNewSOTime(int minutes) {
    SetMinutesFromNow("soTime", minutes);
  }

  /// <summary>The special offer runs until its time is up.</summary>
  public bool SpecialOfferAvailable() {
    return SecondsUntil("soTime") > 0;
  }

  public string GetSOTimerString() {
    return Format(SecondsUntil("soTime"));
  }
}

// The spin clip of the prize panel (clips and their events are scene data): the scene's part.
using System.Collections;
using UnityEngine;

/// <summary>
/// The costume box's spin, on the prize panel's ray blocker: it turns while the blocker is up and,
/// as the spin clip's two events, stops (SpinStop) and opens the box (DoPrizeCrate) at its end.
/// </summary>
public class PrizeSpin : MonoBehaviour {
  [SerializeField] private PrizePanel panel;
  [SerializeField] private float stopAt = 1.5f;
  [SerializeField] private float length = 2f;

  private void OnEnable() {
    StartCoroutine(Spin());
  }

  private IEnumerator Spin() {
    yield return new WaitForSeconds(stopAt);
    panel.SpinStop();
    yield return new WaitForSeconds(length - stopAt);
    panel.DoPrizeCrate();
  }
}

/*
 * Shows a brief "+amount" indicator with one icon, plays its grab animation, and returns itself to
 * the object pool after three seconds.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class AmmoPickupUI : MonoBehaviour {

	[SerializeField] GameObject health;
	[SerializeField] GameObject grenade;
	[SerializeField] GameObject smg;
	[SerializeField] GameObject shotgun;
	[SerializeField] GameObject rifle;

	public enum IndicatorType {HEALTH, GRENADE, SMG, SHOTGUN, RIFLE};
	public void Indicate (IndicatorType type, int amount) {
		// All icons are cleared first, so only the requested one is active.
		health.SetActive(false);
		grenade.SetActive(false);
		smg.SetActive(false);
		shotgun.SetActive(false);
		rifle.SetActive(false);
		switch (type) {
			case IndicatorType.HEALTH: health.SetActive(true); break;
			case IndicatorType.GRENADE: grenade.SetActive(true); break;
			case IndicatorType.SMG: smg.SetActive(true); break;
			case IndicatorType.SHOTGUN: shotgun.SetActive(true); break;
			case IndicatorType.RIFLE: rifle.SetActive(true); break;
		}
		// Passing false finds only active Text components, so the chosen icon must be activated
		// before this loop. An amount of 30 shows "+30".
		foreach (Text text in GetComponentsInChildren<Text>(false)) {
			text.text = string.Format("+{0}",amount);
		}
		this.GetComponentInChildren<Animator>().SetTrigger("Grab");

		StartCoroutine(WaitThenRecycle(3));
	}
	IEnumerator WaitThenRecycle(float waitTime) {
		yield return new WaitForSeconds(waitTime);
		// Icons are cleared before the object is pooled, so a reused instance starts blank.
		health.SetActive(false);
		grenade.SetActive(false);
		smg.SetActive(false);
		shotgun.SetActive(false);
		rifle.SetActive(false);
		ObjectPoolManager.DestroyPooled(this.gameObject);
	}
}

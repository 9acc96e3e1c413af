/*
 * Flies a pooled coin from a jittered start to an end point, then plays a coin sound, returns
 * itself to the pool and runs the callback.
 */
using UnityEngine;
using System;

public class CoinDinger : MonoBehaviour {
	private float timeToGo;
	private Vector3 startPoint;
	private Vector3 endPoint;
	public bool isPremium;

	private Action onComplete;

	private Vector3 vel;

	public void Go(Vector3 startPoint, Vector3 endPoint, Action onComplete) {
		// The start point is jittered by up to 0.2 in x and in y.
		this.startPoint = startPoint + new Vector3(UnityEngine.Random.Range(-0.2f, 0.2f), UnityEngine.Random.Range(-0.2f, 0.2f), 0);
		this.endPoint = endPoint;

		transform.position = this.startPoint;

		// The smooth time starts at 0.5 and drops by deltaTime each frame, so the pull toward
		// endPoint tightens as time passes.
		timeToGo = 0.5f;

		this.onComplete = onComplete;
	}

	void Update() {
		if (Vector3.Distance(transform.position, endPoint) > 0.01f) {
			transform.position = Vector3.SmoothDamp(transform.position, endPoint, ref vel, timeToGo);
			timeToGo -= Time.deltaTime;
		} else {
			SoundManager.PlaySound2D(isPremium ? GameSound.Gameplay_Consumable_CoinPremium : GameSound.Gameplay_Consumable_Coin);
			ObjectPoolManager.DestroyPooled(gameObject);

			if (onComplete != null) {
				onComplete();
			}
		}
	}
}

/*
 * Plays a spawn effect and sound when it starts; on Hit it plays a death effect and sound at its
 * position and deactivates itself instead of being destroyed.
 */
using UnityEngine;

public class HologramEnemy : MonoBehaviour {


	[SerializeField] private GameObject spawnEffect;
	[SerializeField] private GameObject dieEffect;
	[SerializeField] private AudioClip spawnSound;
	[SerializeField] private AudioClip dieSound;

	// Use this for initialization
	void Start () {
		Instantiate(spawnEffect, transform.position, transform.rotation);
		AudioSource.PlayClipAtPoint(spawnSound, transform.position);
	}
	

	public void Hit()
	{
		Instantiate(dieEffect, transform.position, transform.rotation);
		AudioSource.PlayClipAtPoint(dieSound, transform.position);
		gameObject.SetActive(false);

	}

}

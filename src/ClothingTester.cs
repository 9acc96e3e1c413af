/*
 * Test scene driver: it pairs each head with the body at the same index and sets the bodies
 * walking and spinning. It keeps rigging random clothing onto every body while the heads switch
 * between shooting and normal faces every second.
 */
using UnityEngine;
using System.Collections;

public class ClothingTester : MonoBehaviour {
	[SerializeField] private Head[] heads;
	[SerializeField] private Body[] bodies;
	[SerializeField] private Clothing[] clothing;

	private void Start () {
		// Loops over heads, so bodies needs at least as many entries as heads.
		for (int i = 0; i < heads.Length; i++) {
			bodies[i].SetHead(heads[i]);
			bodies[i].GetComponent<Animator>().SetTrigger("walk");
		}

		StartCoroutine(TestClothing());
		StartCoroutine(Chomp());
	}

	private void Update () {
		foreach (Body b in bodies) {
			b.transform.rotation = Quaternion.Euler(Vector3.up * Time.time * 20);
		}
	}
	
	private IEnumerator TestClothing() {
		while (true) {
			yield return new WaitForSeconds(0.2f);

			// On about one tick in ten, all bodies are cleared before the next item is added.
			if (Random.Range(0f, 1f) < 0.1f) {
				foreach (Body b in bodies) {
					b.ClearClothing();
				}
			}

			int clothingIndex = Random.Range(0, clothing.Length);

			foreach (Body b in bodies) {
				Clothing c = Instantiate(clothing[clothingIndex]);
				c.gameObject.SetActive(true);

				b.RigClothing(c, true);
			}
		}
	}

	private IEnumerator Chomp() {
		while (true) {
			yield return new WaitForSeconds(1f);

			foreach (Head h in heads) {
				h.ShowShootingHead();
			}

			yield return new WaitForSeconds(1f);

			foreach (Head h in heads) {
				h.ShowNormalHead();
			}
		}
	}
}

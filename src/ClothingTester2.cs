/*
 * For each head entry in the prefab factory, lays out a row of bodies, each wearing one clothing
 * item of the chosen type. It then spins them and lets the arrow keys pan the main camera along
 * the row. Rows step 4 units down and columns 2 units right.
 */
using UnityEngine;
using System.Collections.Generic;

public class ClothingTester2 : MonoBehaviour {
	[SerializeField] private Clothing.Type clothingType;
	private Vector3 cameraStart;
	private Vector3 cameraEnd;
	private List<Transform> testTransforms = new List<Transform>();

	private void Start () {
		Vector3 currentPos = Vector3.zero;

		foreach (PrefabFactory.PrefabEntry head in PrefabFactory.Instance.headEntries) {
			CompareClothingTypes(currentPos, Vector3.right * 2, clothingType, head.id);
			currentPos -= Vector3.up * 4;
		}
	}

	private void CompareClothingTypes(Vector3 startPos, Vector3 spacing, Clothing.Type clothingType, string characterId) {
		List<string> ids = PrefabFactory.Instance.AllClothingIds(clothingType);

		Vector3 currentPos = Vector3.zero;

		// cameraStart and cameraEnd are overwritten by every call, so after Start they hold the
		// last row's span. Example: 5 ids give currentPos.x = 10, so the camera pans from
		// startPos.x to startPos.x + 10 at z -6.
		cameraStart = new Vector3(startPos.x, 0, -6);

		for (int i = 0; i < ids.Count; i++) {
			Head head = PrefabFactory.Instance.CreateHeadPrefab(characterId).GetComponent<Head>();

			Body body = head.CreateBody();
			// The animator is turned off so the body is not animated while on display.
			body.GetComponentInChildren<Animator>().enabled = false;
			body.transform.position = startPos + currentPos;
			currentPos += spacing;

			body.RigHead(head);

			Clothing clothing = PrefabFactory.Instance.CreateClothingPrefab(ids[i]).GetComponent<Clothing>();

			body.RigClothing(clothing, true);

			testTransforms.Add(body.transform);

			foreach (MeshRenderer r in body.GetComponentsInChildren<MeshRenderer>()) {
				r.receiveShadows = false;
			}
		}

		cameraEnd = new Vector3(startPos.x + currentPos.x, 0, -6);
		Camera.main.transform.position = cameraStart;
	}

	private void Update () {
		foreach (Transform t in testTransforms) {
			t.Rotate(Vector3.up * Time.deltaTime * 20);
		}

		if (Input.GetKey(KeyCode.RightArrow)) {
			Camera.main.transform.position = Vector3.MoveTowards(Camera.main.transform.position, cameraEnd, 7f * Time.deltaTime);
		} else if (Input.GetKey(KeyCode.LeftArrow)) {
			Camera.main.transform.position = Vector3.MoveTowards(Camera.main.transform.position, cameraStart, 7f * Time.deltaTime);
		}
	}
}

using UnityEngine;

public class BraTech : MonoBehaviour {
	/// <summary>
	/// The first renderer gets its own tinted material and the rest share it, so one material
	/// serves all; returns null when there are no renderers.
	/// </summary>
	public Material Colorize( Color color ) {
		Material m = null;

		MeshRenderer[] mes = GetComponentsInChildren<MeshRenderer>(true);
		for (int i = 0; i < mes.Length; i++) {
			if (m != null) {                
				mes[i].sharedMaterial = m;
			}
			else {
				mes[i].material.color = color;
				m = mes[i].material;
			}
		}

		return m;
	}

	void OnDestroy() {
		// Destroy Materials Manually on Cleanup because The Resources.UnloadUnused(true) call is too infrequent and we'll run out of memory.
		MeshRenderer[] rends = GetComponentsInChildren<MeshRenderer>(true);
		foreach (MeshRenderer mr in rends) {
			// Accessing material here also creates an instance for renderers that still use a
			// shared one, and destroys that too.
			Destroy(mr.material);
		}
	}
}

using UnityEngine;

public class BraTech : MonoBehaviour {
	/// <summary>
	/// The first renderer gets its own tinted material and the rest share it, so one material
	/// serves all; returns null when there are no renderers.
	/// </summary>
	public Material Colorize( Color color ) {
		Material material = null;

		MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>(true);
		for (int i = 0; i < meshRenderers.Length; i++) {
			if (material != null) {                
				meshRenderers[i].sharedMaterial = material;
			}
			else {
				meshRenderers[i].material.color = color;
				material = meshRenderers[i].material;
			}
		}

		return material;
	}

	void OnDestroy() {
		// Destroy Materials Manually on Cleanup because The Resources.UnloadUnused(true) call is too infrequent and we'll run out of memory.
		foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>(true)) {
			// Accessing material here also creates an instance for renderers that still use a
			// shared one, and destroys that too.
			Destroy(mr.material);
		}
	}
}

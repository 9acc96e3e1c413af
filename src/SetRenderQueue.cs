using UnityEngine;

/// <summary>
/// This object component allows for easy control over assigned material's render queues.
/// </summary>

[AddComponentMenu("Rendering/SetRenderQueue")]
public class SetRenderQueue : MonoBehaviour
{
	/// <summary>
	/// 3000 is Unity's default Transparent queue.
	/// </summary>
	[SerializeField] protected int queue = 3000;

	protected void Awake ()
	{
		// .materials creates per-renderer material instances, so other objects that share the
		// material are not affected.
		Material[] mats = GetComponent<Renderer>().materials;
		
		foreach (Material m in mats) {
			m.renderQueue = queue;
		}
	}
}

using UnityEngine;

// A weapon's aiming laser: its renderers are shown only while the weapon is held.
public class LaserPointer : MonoBehaviour
{
	public void Show() { Set(true); }

	public void Hide() { Set(false); }

	void Set(bool on)
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
			r.enabled = on;
	}
}

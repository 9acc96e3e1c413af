using UnityEngine;

// Answers which surface is underfoot at a position (the last matching FootstepZone wins).
public class FootstepController : MonoBehaviour
{
	public static FootstepController Instance { get; private set; }

	void Awake() { Instance = this; }

	public SurfaceType GetSurfaceType(Vector3 position)
	{
		for (int i = FootstepZone.zones.Count - 1; i >= 0; i--)
			if (FootstepZone.zones[i] != null && FootstepZone.zones[i].Contains(position))
				return FootstepZone.zones[i].surface;
		return FootstepZone.defaultSurface;
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;

// A box (size, centred on the transform) where footsteps sound like surface; elsewhere the arena's
// default surface applies.
public class FootstepZone : MonoBehaviour
{
	public static SurfaceType defaultSurface = SurfaceType.Grass;
	internal static readonly List<FootstepZone> zones = new List<FootstepZone>();

	[SerializeField] internal SurfaceType surface;
	[SerializeField] Vector3 size = new Vector3(10f, 10f, 10f);

	void OnEnable() { zones.Add(this); }

	void OnDisable() { zones.Remove(this); }

	internal bool Contains(Vector3 position)
	{
		Vector3 local = transform.InverseTransformPoint(position);
		return Mathf.Abs(local.x) <= size.x / 2 && Mathf.Abs(local.y) <= size.y / 2 && Mathf.Abs(local.z) <= size.z / 2;
	}

	// Footsteps alternate between two sounds per surface, named Gameplay_Footstep_<Surface>_0/_1
	// (or one Gameplay_Footstep_<Surface>); a surface without a sound gives a value that plays nothing.
	public static GameSound SurfaceToGameSound(SurfaceType surface, bool tick)
	{
		GameSound sound;
		string name = "Gameplay_Footstep_" + surface;
		if (Enum.TryParse(name + (tick ? "_1" : "_0"), out sound) || Enum.TryParse(name, out sound))
			return sound;
		return (GameSound)(-1);
	}
}

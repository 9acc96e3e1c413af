using UnityEngine;

namespace ProGrids
{
	public static class pg_Enum
	{
		/**
		 *	\brief Return a vector with any value that is different from <i>axis</i>.  At this point probably best not to use.
		 */
		public static Vector3 InverseAxisMask(Vector3 v, Axis axis)
		{
			// Negative axes zero the same component as the positive ones, and any other Axis value
			// returns v unchanged.
			switch(axis)
			{
				case Axis.X:
				case Axis.NegX:
					return Vector3.Scale(v, new Vector3(0f, 1f, 1f));
				case Axis.Y:
				case Axis.NegY:
					return Vector3.Scale(v, new Vector3(1f, 0f, 1f));
				case Axis.Z:
				case Axis.NegZ:
					return Vector3.Scale(v, new Vector3(1f, 1f, 0f));
				default:
					return v;
			}
		}

		/**
		 *	\brief Returns a vector with all values stripped that aren't on <i>axis</i>.  Deals with inverse(negative) 
		 */
		public static Vector3 AxisMask(Vector3 v, Axis axis)
		{
			// Keeps only the component on axis, ignoring its sign; for example (2,3,4) on Y gives
			// (0,3,0).
			switch(axis)
			{
				case Axis.X:
				case Axis.NegX:
					return Vector3.Scale(v, new Vector3(1f, 0f, 0f));
				case Axis.Y:
				case Axis.NegY:
					return Vector3.Scale(v, new Vector3(0f, 1f, 0f));
				case Axis.Z:
				case Axis.NegZ:
					return Vector3.Scale(v, new Vector3(0f, 0f, 1f));
				default:
					return v;
			}
		}

		/**
		 *	\brief Converts a \p SnapUnit to a float value representing the \p SnapUnit sised in Unity's Unit system.
		 */
		public static float SnapUnitValue(SnapUnit su)
		{
			switch(su)
			{
				case SnapUnit.Meter:
					return 1f;
				case SnapUnit.Centimeter:
					return .01f;
				case SnapUnit.Millimeter:
					return .001f;
				case SnapUnit.Inch:
					return .0253999874186516f;
				case SnapUnit.Foot:
					return .30479997492218f;
				case SnapUnit.Yard:
					return .914399981498718f;
				case SnapUnit.Parsec:
					return 5f;
			}

			// Any SnapUnit not listed above falls back to one unit.
			return 1f;
		}	
	}

	public static class PGExtensions
	{
		/**
		 *	\brief Searches a Transform array for a Transform component.
		 *	\returns true if found, false if not.
		 */
		public static bool Contains(this Transform[] t_arr, Transform t)
		{
			for(int i = 0; i < t_arr.Length; i++)
			{
				if(t_arr[i] == t)
				{
					return true;
				}
			}

			return false;
		}

		public static float Sum(this Vector3 v)
		{
			return v[0] + v[1] + v[2];
		}

		public static bool InFrustum(this Camera cam, Vector3 point)
		{
			Vector3 c = cam.WorldToViewportPoint(point);
			// Viewport x and y within 0..1 mean the point is inside the view, and z >= 0 rejects
			// points behind the camera; the far plane is not checked.
			return (c.x >= 0f && c.x <= 1f && c.y >= 0f && c.y <= 1f && c.z >= 0f);
		}
	}
}

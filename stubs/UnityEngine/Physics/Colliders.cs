// Stand-in for UnityEngine's colliders (physics engine not available here): world-space shapes for queries and contacts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// A world shape: a capsule (segment a-b swept by r; a sphere when a == b) or an oriented box (centre a, rot, half).
	internal struct Shape
	{
		public bool box; public Vector3 a, b, half; public float r; public Quaternion rot;

		static float[] A(Vector3 v) { return new[] { v.x, v.y, v.z }; }
		static Vector3 Seg(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a; float l = Vector3.Dot(ab, ab);
			return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
		}
		// Closest point of the core (segment or solid box) to p.
		public Vector3 Core(Vector3 p)
		{
			if (!box) return Seg(a, b, p);
			Vector3 l = Quaternion.Inverse(rot) * (p - a);
			return a + rot * new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
		}
		public Vector3 Closest(Vector3 p)
		{
			Vector3 q = Core(p), d = p - q;
			return d.magnitude <= r ? p : q + d.normalized * r;
		}
		public float Dist(Vector3 p) { return Mathf.Max(0, (p - Core(p)).magnitude - r); }
		public Vector3 Center { get { return box ? a : (a + b) * 0.5f; } }
		public Bounds Bounds()
		{
			if (!box) { Vector3 mn = Vector3.Min(a, b), mx = Vector3.Max(a, b), e = new Vector3(r, r, r); return new UnityEngine.Bounds((mn + mx) * 0.5f, mx - mn + e * 2); }
			Vector3 x = rot * Vector3.right, y = rot * Vector3.up, z = rot * Vector3.forward;
			Vector3 ext = new Vector3(Math.Abs(x.x) * half.x + Math.Abs(y.x) * half.y + Math.Abs(z.x) * half.z,
				Math.Abs(x.y) * half.x + Math.Abs(y.y) * half.y + Math.Abs(z.y) * half.z,
				Math.Abs(x.z) * half.x + Math.Abs(y.z) * half.y + Math.Abs(z.z) * half.z);
			return new UnityEngine.Bounds(a, ext * 2);
		}
		// Closest core points p (of s) and q (of t), by alternating projection between the convex cores.
		public static float Near(Shape s, Shape t, out Vector3 p, out Vector3 q)
		{
			p = s.Center; q = t.Core(p);
			for (int i = 0; i < 24; i++) { p = s.Core(q); q = t.Core(p); }
			return (p - q).magnitude;
		}
		public static bool Overlap(Shape s, Shape t)
		{
			Vector3 p, q;
			return s.box && t.box ? Sat(s, t) : Near(s, t, out p, out q) <= s.r + t.r + 1e-5f;
		}
		static bool Sat(Shape s, Shape t)
		{
			Vector3[] u = { s.rot * Vector3.right, s.rot * Vector3.up, s.rot * Vector3.forward }, v = { t.rot * Vector3.right, t.rot * Vector3.up, t.rot * Vector3.forward };
			float[] hs = A(s.half), ht = A(t.half); Vector3 d = t.a - s.a;
			for (int i = 0; i < 15; i++)
			{
				Vector3 l = i < 3 ? u[i] : i < 6 ? v[i - 3] : Vector3.Cross(u[(i - 6) / 3], v[(i - 6) % 3]);
				if (l.sqrMagnitude < 1e-10f) continue;
				float rs = 0, rt = 0;
				for (int k = 0; k < 3; k++) { rs += hs[k] * Math.Abs(Vector3.Dot(u[k], l)); rt += ht[k] * Math.Abs(Vector3.Dot(v[k], l)); }
				if (Math.Abs(Vector3.Dot(d, l)) > rs + rt + 1e-5f) return false;
			}
			return true;
		}
		// Ray (unit d) against the shape grown by extra; origin outside. Gives the entry distance and surface normal.
		public bool Ray(Vector3 o, Vector3 d, float extra, out float t, out Vector3 n)
		{
			t = float.PositiveInfinity; n = Vector3.zero;
			if (box)
			{
				Quaternion inv = Quaternion.Inverse(rot);
				float[] lo = A(inv * (o - a)), ld = A(inv * d), h = A(half);
				float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int ax = -1; float sg = 0;
				for (int i = 0; i < 3; i++)
				{
					float hi = h[i] + extra;
					if (Math.Abs(ld[i]) < 1e-9f) { if (Math.Abs(lo[i]) > hi) return false; continue; }
					float t1 = (-hi - lo[i]) / ld[i], t2 = (hi - lo[i]) / ld[i];
					if (Math.Min(t1, t2) > tmin) { tmin = Math.Min(t1, t2); ax = i; sg = ld[i] > 0 ? -1 : 1; }
					tmax = Math.Min(tmax, Math.Max(t1, t2));
				}
				if (ax < 0 || tmin > tmax || tmin < 0) return false;
				t = tmin; n = rot * new Vector3(ax == 0 ? sg : 0, ax == 1 ? sg : 0, ax == 2 ? sg : 0);
				return true;
			}
			float R = r + extra, tt; Vector3 nn;
			if (Sphere(o, d, a, R, out tt, out nn) && tt < t) { t = tt; n = nn; }
			if (Sphere(o, d, b, R, out tt, out nn) && tt < t) { t = tt; n = nn; }
			Vector3 ab = b - a; float L = ab.magnitude;
			if (L > 1e-6f)
			{
				Vector3 w = ab / L, m = o - a, dp = d - w * Vector3.Dot(d, w), mp = m - w * Vector3.Dot(m, w);
				float qa = Vector3.Dot(dp, dp), qb = 2 * Vector3.Dot(mp, dp), qc = Vector3.Dot(mp, mp) - R * R, disc = qb * qb - 4 * qa * qc;
				if (qa > 1e-12f && disc >= 0)
				{
					tt = (-qb - Mathf.Sqrt(disc)) / (2 * qa); float s = Vector3.Dot(m + d * tt, w);
					if (tt >= 0 && s >= 0 && s <= L && tt < t) { t = tt; n = (mp + dp * tt).normalized; }
				}
			}
			return t < float.PositiveInfinity;
		}
		static bool Sphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t, out Vector3 n)
		{
			Vector3 m = o - c; float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r, disc = b * b - cc;
			t = disc < 0 ? -1 : -b - Mathf.Sqrt(disc); n = t >= 0 ? (m + d * t).normalized : Vector3.zero;
			return t >= 0;
		}
	}

	public class Collider : Component
	{
		bool _enabled = true;
		internal static readonly List<Collider> all = new List<Collider>();
		public Collider() { Physics.Hook(); all.Add(this); }
		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		public Bounds bounds { get { return InScene ? World().Bounds() : new Bounds(Vector3.zero, Vector3.zero); } }
		internal bool InScene { get { return _enabled && gameObject.activeInHierarchy; } }
		internal virtual Shape World() { return Box(Vector3.zero, Vector3.zero); }
		internal Vector3 AbsScale { get { Vector3 s = transform.lossyScale; return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); } }
		internal Shape Box(Vector3 center, Vector3 size)
		{
			Vector3 s = AbsScale;
			return new Shape { box = true, a = transform.TransformPoint(center), rot = transform.rotation, half = new Vector3(size.x * s.x, size.y * s.y, size.z * s.z) * 0.5f };
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal override Shape World()
		{
			Vector3 s = AbsScale, c = transform.TransformPoint(center);
			return new Shape { a = c, b = c, r = radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)) };
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Shape World() { return Box(center, size); }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;
		internal override Shape World()
		{
			Vector3 s = AbsScale, ax = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up, c = transform.TransformPoint(center);
			float sa = direction == 0 ? s.x : direction == 2 ? s.z : s.y, sr = direction == 0 ? Mathf.Max(s.y, s.z) : direction == 2 ? Mathf.Max(s.x, s.y) : Mathf.Max(s.x, s.z);
			float r = radius * sr, h = Mathf.Max(0, height * sa * 0.5f - r); Vector3 w = transform.rotation * ax * h;
			return new Shape { a = c - w, b = c + w, r = r };
		}
	}

	// Treated as the box of its mesh's bounds.
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }
		/// <summary>
		/// Unity collides against the mesh itself (its triangles, or its convex hull when convex is
		/// set). Here convex changes nothing, and every query and contact uses the oriented box of
		/// sharedMesh.bounds, or a zero-size box when no mesh is set.
		/// </summary>
		internal override Shape World() { return sharedMesh == null ? Box(Vector3.zero, Vector3.zero) : Box(sharedMesh.bounds.center, sharedMesh.bounds.size); }
	}
}

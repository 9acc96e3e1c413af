// Stand-in for UnityEngine's Physics (physics engine not available here): queries against the scene's colliders,
// rigidbody integration and trigger/collision messages each fixed step.
using System;
using System.Collections.Generic;
using Pair = System.ValueTuple<UnityEngine.Collider, UnityEngine.Collider>;

namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

	public struct RaycastHit
	{
		internal RaycastHit(Collider c, Vector3 p, Vector3 n, float d) { collider = c; point = p; normal = n; distance = d; }
		public Collider collider { get; private set; }
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
		public Transform transform { get { var r = rigidbody; return r != null ? r.transform : collider == null ? null : collider.transform; } }
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public Collider thisCollider { get; internal set; }
		public Collider otherCollider { get; internal set; }
		public float separation { get; internal set; }
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { var r = rigidbody; return r != null ? r.transform : collider.transform; } }
		public ContactPoint[] contacts { get; internal set; }
		public Vector3 relativeVelocity { get; internal set; }
	}

	public struct LayerMask
	{
		int m;
		/// <summary>
		/// Layer names come from this fixed array, not from the project's tag and layer settings as
		/// in Unity. A layer named only in those settings is unknown here: NameToLayer gives -1 for
		/// it and GetMask leaves it out.
		/// </summary>
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
			"Players", "Pickups", "Obstacles", "WorldModels", "Roof", "RoofTrigger", "VisVolume", "UI_World", "HighScoreSnapshot" };
		public int value { get { return m; } set { m = value; } }
		public static implicit operator int(LayerMask mask) { return mask.m; }
		public static implicit operator LayerMask(int i) { return new LayerMask { m = i }; }
		public static int NameToLayer(string layerName) { return layerName == null ? -1 : Array.IndexOf(names, layerName); }
		public static string LayerToName(int layer) { return layer >= 0 && layer < names.Length ? names[layer] ?? "" : ""; }
		public static int GetMask(params string[] layerNames)
		{
			int r = 0;
			foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) r |= 1 << l; }
			return r;
		}
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = -5, AllLayers = -1;
		const float Inf = float.PositiveInfinity, Friction = 0.6f;
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
		public static bool queriesHitTriggers { get; set; } = true;
		static HashSet<Pair> ignored = new HashSet<Pair>(), triggers = new HashSet<Pair>(), contacts = new HashSet<Pair>();

		static Physics() { EngineLoop.FixedStepped += Step; }
		internal static void Hook() { }

		static Pair Key(Collider a, Collider b) { return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a); }
		static List<Collider> Scene(int mask, QueryTriggerInteraction q)
		{
			bool trig = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
			var l = new List<Collider>();
			Collider.all.RemoveAll(c => c == null);
			foreach (var c in Collider.all)
				if (c.InScene && !c.gameObject.InPrefab && (mask & (1 << c.gameObject.layer)) != 0 && (trig || !c.isTrigger)) l.Add(c);
			return l;
		}

		// Ray (R == 0) or sphere sweep; sorted nearest first. Colliders holding the origin are left out of rays, and of
		// single sphere casts; sphere casts for all report them at distance 0.
		static List<RaycastHit> Cast(Vector3 o, Vector3 dir, float R, float max, int mask, QueryTriggerInteraction q, bool all)
		{
			var res = new List<RaycastHit>();
			float len = dir.magnitude;
			if (len < 1e-9f) return res;
			Vector3 d = dir / len;
			foreach (var c in Scene(mask, q))
			{
				Shape s = c.World(); float t; Vector3 n;
				if (s.Dist(o) <= R) { if (all && R > 0) res.Add(new RaycastHit(c, Vector3.zero, -d, 0)); }
				else if (s.Ray(o, d, R, out t, out n) && t <= max) res.Add(new RaycastHit(c, o + d * t - n * R, n, t));
			}
			// Every cast is sorted nearest first, so RaycastAll, RaycastNonAlloc and SphereCastAll
			// return hits in distance order, whereas Unity gives no set order for them.
			res.Sort((x, y) => x.distance.CompareTo(y.distance));
			return res;
		}
		static bool First(List<RaycastHit> l, out RaycastHit hit) { hit = l.Count > 0 ? l[0] : default(RaycastHit); return l.Count > 0; }
		static int Copy<T>(List<T> l, T[] results) { int n = Math.Min(l.Count, results.Length); l.CopyTo(0, results, 0, n); return n; }

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{ return Cast(origin, direction, 0, maxDistance, layerMask, queryTriggerInteraction, false).Count > 0; }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{ return First(Cast(origin, direction, 0, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo); }
		public static bool Raycast(Ray ray, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{ return Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{ return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction); }
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{ return Cast(origin, direction, 0, maxDistance, layerMask, queryTriggerInteraction, true).ToArray(); }
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{ return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction); }
		public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{ return Copy(Cast(origin, direction, 0, maxDistance, layerMask, queryTriggerInteraction, true), results); }
		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{ return RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction); }
		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{ return Raycast(start, end - start, (end - start).magnitude, layerMask, queryTriggerInteraction); }
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{ return Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction); }
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{ return First(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo); }
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{ return Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, true).ToArray(); }

		static List<Collider> Overlap(Shape s, int mask, QueryTriggerInteraction q)
		{
			var l = Scene(mask, q);
			l.RemoveAll(c => !Shape.Overlap(s, c.World()));
			return l;
		}
		static Shape Ball(Vector3 p, float r) { return new Shape { a = p, b = p, r = r }; }
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{ return Overlap(Ball(position, radius), layerMask, queryTriggerInteraction).ToArray(); }
		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{ return Copy(Overlap(Ball(position, radius), layerMask, queryTriggerInteraction), results); }
		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{ return Overlap(new Shape { box = true, a = center, rot = orientation, half = halfExtents }, layerMask, queryTriggerInteraction).ToArray(); }
		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) { return OverlapBox(center, halfExtents, Quaternion.identity); }

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (ignore) ignored.Add(Key(collider1, collider2)); else ignored.Remove(Key(collider1, collider2));
		}

		// One fixed step: integrate bodies, then find overlapping pairs; a pair counts when one side has a rigidbody
		// (triggers) or a non-kinematic one (collisions). Dynamic bodies are pushed out of static/kinematic colliders.
		static void Step()
		{
			foreach (var body in Object.FindObjectsOfType<Rigidbody>()) if (body.gameObject.activeInHierarchy) body.Step(EngineLoop.Step);
			var all = Scene(AllLayers, QueryTriggerInteraction.Collide);
			int n = all.Count;
			var rbs = new Rigidbody[n]; var sh = new Shape[n]; var bb = new Bounds[n];
			for (int i = 0; i < n; i++) { rbs[i] = all[i].attachedRigidbody; sh[i] = all[i].World(); bb[i] = sh[i].Bounds(); }
			ignored.RemoveWhere(k => k.Item1 == null || k.Item2 == null);
			var nowT = new HashSet<Pair>(); var nowC = new HashSet<Pair>();
			var events = new List<Action>();
			for (int i = 0; i < n; i++)
				for (int j = i + 1; j < n; j++)
				{
					Rigidbody ra = rbs[i], rb = rbs[j];
					if ((ra == null && rb == null) || ra == rb || (ra != null && !ra.detectCollisions) || (rb != null && !rb.detectCollisions)) continue;
					Collider a = all[i], b = all[j];
					bool trig = a.isTrigger || b.isTrigger, da = ra != null && !ra.isKinematic, db = rb != null && !rb.isKinematic;
					if (!trig && !da && !db) continue;
					var k = Key(a, b);
					if (ignored.Contains(k)) continue;
					if (!bb[i].Intersects(bb[j]) || !Shape.Overlap(sh[i], sh[j])) continue;
					if (trig)
					{
						nowT.Add(k);
						if (!triggers.Contains(k)) events.Add(() => { Send(a, "OnTriggerEnter", b); Send(b, "OnTriggerEnter", a); });
						continue;
					}
					nowC.Add(k);
					Vector3 va = ra != null ? ra.velocity : Vector3.zero, vb = rb != null ? rb.velocity : Vector3.zero, nrm, pt; float depth;
					Contact(sh[i], sh[j], out nrm, out pt, out depth);
					// Only a pair with exactly one dynamic body is separated, by moving that body
					// out along the normal. Two overlapping dynamic bodies stay where they are and
					// only get messages, while Unity's solver pushes both apart and applies bounce
					// and material friction.
					if (da != db) { int m = da ? i : j; Push(rbs[m], da ? nrm : -nrm, depth); sh[m] = all[m].World(); bb[m] = sh[m].Bounds(); }
					if (!contacts.Contains(k))
						events.Add(() => { Send(a, "OnCollisionEnter", Hit(a, b, pt, nrm, depth, vb - va)); Send(b, "OnCollisionEnter", Hit(b, a, pt, -nrm, depth, va - vb)); });
				}
			// Only OnTriggerEnter, OnTriggerExit and OnCollisionEnter are ever sent from here.
			// Unity also sends OnTriggerStay, OnCollisionStay and OnCollisionExit, which this step
			// never produces.
			foreach (var k in triggers)
				if (!nowT.Contains(k) && k.Item1 != null && k.Item2 != null && k.Item1.InScene && k.Item2.InScene)
				{ var p = k; events.Add(() => { Send(p.Item1, "OnTriggerExit", p.Item2); Send(p.Item2, "OnTriggerExit", p.Item1); }); }
			triggers = nowT; contacts = nowC;
			foreach (var e in events) e();
		}

		// Contact normal (pointing from b toward a), point on b's surface and penetration depth.
		static void Contact(Shape a, Shape b, out Vector3 nrm, out Vector3 pt, out float depth)
		{
			Vector3 p = Vector3.zero, q = p; float d = a.box && b.box ? 0 : Shape.Near(a, b, out p, out q);
			if (d > 1e-5f) { nrm = (p - q) / d; pt = q + nrm * b.r; depth = a.r + b.r - d; return; }
			// A box against a box, or shapes whose cores touch, get their normal and depth from
			// the world axis of least overlap between the axis-aligned bounds. A rotated box
			// therefore gets a world-axis normal, unlike Unity's contacts, which follow the
			// shapes.
			Bounds x = a.Bounds(), y = b.Bounds();
			float[] o = { Math.Min(x.max.x - y.min.x, y.max.x - x.min.x), Math.Min(x.max.y - y.min.y, y.max.y - x.min.y), Math.Min(x.max.z - y.min.z, y.max.z - x.min.z) };
			int k = o[1] <= o[0] && o[1] <= o[2] ? 1 : o[0] <= o[2] ? 0 : 2;
			float s = k == 0 ? Math.Sign(x.center.x - y.center.x) : k == 1 ? Math.Sign(x.center.y - y.center.y) : Math.Sign(x.center.z - y.center.z);
			if (s == 0) s = 1;
			nrm = new Vector3(k == 0 ? s : 0, k == 1 ? s : 0, k == 2 ? s : 0); depth = o[k]; pt = b.Closest(a.Center);
		}
		static void Push(Rigidbody body, Vector3 n, float depth)
		{
			if (depth > 0) body.transform.position += n * depth;
			Vector3 v = body.velocity; float vn = Vector3.Dot(v, n);
			if (vn >= 0) return;
			// Friction is a fixed 0.6 of the speed into the surface, taken off the sliding speed,
			// with no bounce. Unity instead reads friction and bounciness from the colliders'
			// physic materials.
			Vector3 vt = v - n * vn; float f = Friction * -vn;
			body.velocity = vt.magnitude <= f ? Vector3.zero : vt - vt.normalized * f;
		}
		static Collision Hit(Collider self, Collider other, Vector3 pt, Vector3 n, float depth, Vector3 rel)
		{
			// Each Collision carries a single contact point, where Unity may report several.
			return new Collision { collider = other, relativeVelocity = rel, contacts = new[] { new ContactPoint { point = pt, normal = n, thisCollider = self, otherCollider = other, separation = -depth } } };
		}

		// Unity's message: the methods of that name (private too) on every MonoBehaviour of the collider's object and of its rigidbody's.
		static void Send(Collider self, string msg, object arg)
		{
			if (self == null) return;
			var go = self.gameObject; var rb = self.attachedRigidbody;
			Send(go, msg, arg);
			if (rb != null && rb.gameObject != go) Send(rb.gameObject, msg, arg);
		}
		static void Send(GameObject go, string msg, object arg)
		{
			foreach (var mb in go.GetComponents<MonoBehaviour>()) if (mb != null) EngineLoop.Send(mb, msg, new[] { arg });
		}
	}
}

// Stand-in for UnityEngine.Object (engine host not available here): names, ids, Unity's null for destroyed objects, Instantiate (deep clone), Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		int id = --lastId;
		string nm = "";
		internal bool dead;

		public string name
		{
			get { Component c = this as Component; return c != null && c.go != null ? c.go.name : nm; }
			set { Component c = this as Component; if (c != null && c.go != null) c.go.name = value; else nm = value; }
		}

		public int GetInstanceID() { return id; }

		public override string ToString() { return dead ? "null" : name + " (" + GetType().FullName + ")"; }

		public static bool operator ==(Object x, Object y)
		{
			bool xn = (object)x == null || x.dead, yn = (object)y == null || y.dead;
			if (xn || yn) return xn && yn;
			return (object)x == (object)y;
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static implicit operator bool(Object exists) { return exists != null; }

		internal static bool IsCore(Type t)
		{
			return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
		}

		// ---- Destroy ----
		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (obj != null) EngineLoop.Doom(obj, t);
		}

		public static void DestroyImmediate(Object obj) { Kill(obj); }

		/// <summary>
		/// allowDestroyingAssets is ignored, so any object is destroyed at once; Unity refuses to
		/// destroy an asset unless this flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Kill(obj); }

		internal static void Kill(Object o)
		{
			if (o == null) return;
			GameObject g = o as GameObject;
			Component c = o as Component;
			if (g != null)
			{
				var all = new List<GameObject>();
				Tree(g, all);
				foreach (GameObject x in all)
					foreach (Component k in x.comps.ToArray())
					{
						MonoBehaviour mb = k as MonoBehaviour;
						if (mb != null && mb.running > 0) EngineLoop.StopAll(mb);
						if (k.on) { k.on = false; EngineLoop.Call(k, "OnDisable"); }
					}
				foreach (GameObject x in all)
					foreach (Component k in x.comps.ToArray())
						if (k.awoken && !k.dead) { k.awoken = false; EngineLoop.Call(k, "OnDestroy"); }
				Transform t = g.transform;
				if (t.par != null) t.par.kids.Remove(t);
				t.par = null;
				foreach (GameObject x in all)
				{
					x.dead = true;
					foreach (Component k in x.comps) k.dead = true;
				}
			}
			else if (c != null)
			{
				// A Transform given here destroys its whole GameObject; Unity refuses to destroy a
				// Transform component and logs an error instead.
				if (c is Transform) { Kill(c.go); return; }
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.running > 0) EngineLoop.StopAll(mb);
				if (c.on) { c.on = false; EngineLoop.Call(c, "OnDisable"); }
				if (c.awoken && !c.dead) { c.awoken = false; EngineLoop.Call(c, "OnDestroy"); }
				c.dead = true;
				c.go.comps.Remove(c);
			}
			else o.dead = true;
		}

		static void Tree(GameObject g, List<GameObject> all)
		{
			all.Add(g);
			foreach (Transform t in g.transform.kids) Tree(t.go, all);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject g = target as GameObject ?? (target is Component ? ((Component)target).go : null);
			if (g != null) g.dontDestroyOnLoad = true;
		}

		// ---- Find ----
		public static Object FindObjectOfType(Type type)
		{
			Object[] a = FindObjectsOfType(type, true);
			return a.Length > 0 ? a[0] : null;
		}

		public static Object[] FindObjectsOfType(Type type) { return FindObjectsOfType(type, false); }

		static Object[] FindObjectsOfType(Type type, bool first)
		{
			var r = new List<Object>();
			foreach (GameObject g in EngineLoop.objects)
			{
				if (g.dead || !g.activeInHierarchy || g.InPrefab) continue;
				if (type.IsInstanceOfType(g)) r.Add(g);
				foreach (Component c in g.comps)
					if (type.IsInstanceOfType(c)) r.Add(c);
				if (first && r.Count > 0) break;
			}
			return r.ToArray();
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] a = FindObjectsOfType(typeof(T));
			var r = new T[a.Length];
			for (int i = 0; i < a.Length; i++) r[i] = (T)a[i];
			return r;
		}

		// ---- Instantiate ----
		public static Object Instantiate(Object original) { return Clone(original, null, true, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Clone(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, true, true, position, rotation); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Clone(original, parent, true, true, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

		/// <summary>
		/// Every instance field of a cloned component is copied, public or private, serialized or
		/// not; Unity copies only serialized fields and leaves the others at their initial values.
		/// </summary>
		static Object Clone(Object orig, Transform parent, bool stays, bool pose, Vector3 pos, Quaternion rot)
		{
			if (orig == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = orig as GameObject ?? (orig is Component ? ((Component)orig).go : null);
			if (src == null)
			{
				// Objects that are neither GameObjects nor Components get a shallow memberwise
				// copy here, so reference-typed fields stay shared with the original; Unity copies
				// their serialized data instead.
				Object o = (Object)orig.MemberwiseClone();
				o.id = --lastId;
				o.name = orig.name + "(Clone)";
				return o;
			}
			var map = new Dictionary<object, object>();
			GameObject root = CopyTree(src, map);
			root.name = src.name + "(Clone)";
			foreach (KeyValuePair<object, object> p in map)
				if (p.Key is Component) CopyFields(p.Key, p.Value, map, 0);
			Transform st = src.transform, rt = root.transform;
			if (parent != null)
			{
				rt.par = parent;
				parent.kids.Add(rt);
			}
			if (pose) { rt.position = pos; rt.rotation = rot; }
			else if (stays && (parent != null || st.par != null)) { rt.position = st.position; rt.rotation = st.rotation; }
			EngineLoop.SyncTree(root);
			return (Object)map[orig];
		}

		static GameObject CopyTree(GameObject s, Dictionary<object, object> map)
		{
			var g = new GameObject(s.name, false);
			g.act = s.act; g.tag = s.tag; g.layer = s.layer;
			map[s] = g;
			foreach (Component sc in s.comps)
			{
				Component c = sc is Transform ? g.SetTransformType(sc.GetType()) : g.Attach((Component)Activator.CreateInstance(sc.GetType(), true));
				map[sc] = c;
				if (c is Behaviour) ((Behaviour)c).en = ((Behaviour)sc).en;
			}
			Transform st = s.transform, ct = g.transform;
			ct.lp = st.lp; ct.lr = st.lr; ct.ls = st.ls;
			foreach (Transform k in st.kids)
			{
				Transform kt = CopyTree(k.go, map).transform;
				kt.par = ct;
				ct.kids.Add(kt);
			}
			return g;
		}

		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
		{
			for (Type t = from.GetType(); !IsCore(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
					f.SetValue(to, CopyVal(f.GetValue(from), map, depth));
		}

		static object CopyVal(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			object m;
			if (v is Object) return map.TryGetValue(v, out m) ? m : v;
			Type t = v.GetType();
			if (t.IsValueType || v is string || v is Delegate || v is Type) return v;
			if (v is Array)
			{
				Array a = (Array)((Array)v).Clone();
				Type e = t.GetElementType();
				if (!e.IsPrimitive && e != typeof(string) && a.Rank == 1)
					for (int i = 0; i < a.Length; i++) a.SetValue(CopyVal(a.GetValue(i), map, depth + 1), i);
				return a;
			}
			if (v is ICloneable) return ((ICloneable)v).Clone();
			if (t.IsGenericType)
			{
				Type d = t.GetGenericTypeDefinition();
				if (d == typeof(List<>))
				{
					var l = (IList)Activator.CreateInstance(t);
					foreach (object x in (IList)v) l.Add(CopyVal(x, map, depth + 1));
					return l;
				}
				if (d == typeof(Dictionary<,>) || d == typeof(HashSet<>)) return Activator.CreateInstance(t, v);
			}
			if (depth < 8 && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"))
			{
				object n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
				for (Type b = t; b != typeof(object); b = b.BaseType)
					foreach (FieldInfo f in b.GetFields(Fields))
						f.SetValue(n, CopyVal(f.GetValue(v), map, depth + 1));
				return n;
			}
			return v;
		}
	}
}

// Stand-in for UnityEngine's GameObject, Component, Behaviour and MonoBehaviour (engine host not available here): components, activation, tags, lookups, messages, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal bool act = true, prefab, dontDestroyOnLoad;
		string tg = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false)
		{
			EngineLoop.Sync(transform);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, bool prefab)
		{
			this.name = name;
			this.prefab = prefab;
			EngineLoop.objects.Add(this);
			Attach(new Transform());
		}

		internal Component Attach(Component c)
		{
			c.go = this;
			comps.Add(c);
			EngineLoop.comps.Add(c);
			return c;
		}

		/// <summary>Swaps the Transform for a subclass (RectTransform), keeping its place in the hierarchy.</summary>
		internal Transform SetTransformType(Type type)
		{
			Transform old = transform;
			if (old.GetType() == type) return old;
			var t = (Transform)Activator.CreateInstance(type, true);
			t.go = this;
			t.lp = old.lp; t.lr = old.lr; t.ls = old.ls; t.par = old.par; t.kids.AddRange(old.kids);
			if (old.par != null) old.par.kids[old.par.kids.IndexOf(old)] = t;
			foreach (Transform k in old.kids) k.par = t;
			t.awoken = old.awoken; t.on = old.on; t.started = true;
			old.dead = true;
			comps[0] = t;
			EngineLoop.comps.Add(t);
			return t;
		}

		internal bool InPrefab
		{
			get
			{
				if (comps.Count == 0) return prefab;
				Transform t = transform;
				while (t.par != null) t = t.par;
				return t.go.prefab;
			}
		}

		public Transform transform { get { return (Transform)comps[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return act; } }
		public bool activeInHierarchy { get { Transform p = transform.par; return act && (p == null || p.go.activeInHierarchy); } }
		public bool isStatic { get; set; }
		/// <summary>
		/// Any int is stored as the layer here, with no check; Unity logs an error and keeps the
		/// old layer when the value is outside 0 to 31.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is stored as the tag here, with no check; Unity throws a UnityException when
		/// the tag is not defined in the Tag Manager.
		/// </summary>
		public string tag { get { return tg; } set { tg = value; } }
		public bool CompareTag(string tag) { return tg == tag; }
		/// <summary>
		/// This stub always returns the active scene; Unity returns the scene the object belongs
		/// to, which can differ when several scenes are loaded.
		/// </summary>
		public UnityEngine.SceneManagement.Scene scene { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene(); } }

		public void SetActive(bool value)
		{
			if (act == value) return;
			act = value;
			EngineLoop.SyncTree(this);
		}

		// ---- components ----
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType)) return SetTransformType(componentType);
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (t != null && GetComponent(t) == null) AddComponent(t);
			Component c = Attach((Component)Activator.CreateInstance(componentType, true));
			EngineLoop.Sync(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in comps)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in comps)
				if (c.GetType().Name == type || c.GetType().FullName == type) return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component[] GetComponents(Type type) { return Own(type).ToArray(); }

		public T[] GetComponents<T>() { return Arr<T>(Own(typeof(T))); }

		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			var l = new List<Component>();
			Down(type, includeInactive, l, true);
			return l.Count > 0 ? l[0] : null;
		}

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var l = new List<Component>();
			Down(type, includeInactive, l, false);
			return l.ToArray();
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var l = new List<Component>();
			Down(typeof(T), includeInactive, l, false);
			return Arr<T>(l);
		}

		public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }

		public Component GetComponentInParent(Type type, bool includeInactive)
		{
			Component[] a = Up(type, includeInactive, true);
			return a.Length > 0 ? a[0] : null;
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T), false); }
		public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }
		public Component[] GetComponentsInParent(Type type, bool includeInactive = false) { return Up(type, includeInactive, false); }
		public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return Arr<T>(new List<Component>(Up(typeof(T), includeInactive, false))); }

		List<Component> Own(Type type)
		{
			var l = new List<Component>();
			foreach (Component c in comps)
				if (type.IsInstanceOfType(c)) l.Add(c);
			return l;
		}

		static T[] Arr<T>(List<Component> l)
		{
			var a = new T[l.Count];
			for (int i = 0; i < a.Length; i++) a[i] = (T)(object)l[i];
			return a;
		}

		void Down(Type type, bool inactive, List<Component> l, bool first)
		{
			if (!inactive && !activeInHierarchy) return;
			foreach (Component c in comps)
				if (type.IsInstanceOfType(c)) { l.Add(c); if (first) return; }
			foreach (Transform k in transform.kids)
			{
				k.go.Down(type, inactive, l, first);
				if (first && l.Count > 0) return;
			}
		}

		Component[] Up(Type type, bool inactive, bool first)
		{
			var l = new List<Component>();
			for (Transform t = transform; t != null; t = t.par)
			{
				if (!inactive && !t.go.activeInHierarchy) continue;
				foreach (Component c in t.go.comps)
					if (type.IsInstanceOfType(c)) { l.Add(c); if (first) return l.ToArray(); }
			}
			return l.ToArray();
		}

		// ---- messages ----
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			object[] args = value == null ? new object[0] : new[] { value };
			bool any = false;
			foreach (Component c in comps.ToArray())
				if (!c.dead) any |= EngineLoop.Send(c, methodName, args);
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object value) { BroadcastMessage(methodName, value, SendMessageOptions.RequireReceiver); }

		public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
		{
			// The options argument is ignored, and every level sends without requiring a receiver,
			// so no error is ever logged; Unity logs one under RequireReceiver when nothing in the
			// hierarchy handles the message.
			SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
			foreach (Transform k in transform.kids.ToArray())
				if (k.go.activeInHierarchy) k.go.BroadcastMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
		}

		// ---- finding ----
		static IEnumerable<GameObject> Live()
		{
			foreach (GameObject g in EngineLoop.objects.ToArray())
				if (!g.dead && g.activeInHierarchy && !g.InPrefab) yield return g;
		}

		public static GameObject Find(string name)
		{
			bool rooted = name.StartsWith("/");
			string[] path = name.Trim('/').Split('/');
			foreach (GameObject g in Live())
				if (Transform.Matches(g.transform, path, rooted)) return g;
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		/// <summary>
		/// A tag that no live object carries gives null here, whether or not the tag is defined;
		/// Unity throws a UnityException when the tag is not defined.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject g in Live())
				if (g.tg == tag) return g;
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var l = new List<GameObject>();
			foreach (GameObject g in Live())
				if (g.tg == tag) l.Add(g);
			return l.ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		internal bool awoken, on, started, startQueued;
		internal virtual bool Enabled { get { return true; } }

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public bool CompareTag(string tag) { return go.CompareTag(tag); }

		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public Component GetComponent(string type) { return go.GetComponent(type); }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component[] GetComponents(Type type) { return go.GetComponents(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public void GetComponents<T>(List<T> results) { go.GetComponents(results); }
		public Component GetComponentInChildren(Type t) { return go.GetComponentInChildren(t); }
		public Component GetComponentInChildren(Type t, bool includeInactive) { return go.GetComponentInChildren(t, includeInactive); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) { return go.GetComponentsInChildren(t, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		public Component GetComponentInParent(Type t) { return go.GetComponentInParent(t); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		public T GetComponentInParent<T>(bool includeInactive) { return go.GetComponentInParent<T>(includeInactive); }
		public Component[] GetComponentsInParent(Type t, bool includeInactive = false) { return go.GetComponentsInParent(t, includeInactive); }
		public T[] GetComponentsInParent<T>() { return go.GetComponentsInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return go.GetComponentsInParent<T>(includeInactive); }

		public void SendMessage(string methodName) { go.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
		public void BroadcastMessage(string methodName) { go.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object value) { go.BroadcastMessage(methodName, value); }
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { go.BroadcastMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		internal bool en = true;
		internal override bool Enabled { get { return en; } }

		public bool enabled
		{
			get { return en; }
			set { if (en == value) return; en = value; EngineLoop.Sync(this); }
		}

		public bool isActiveAndEnabled { get { return en && go.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal int running;

		public Coroutine StartCoroutine(IEnumerator routine) { return Begin(routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = EngineLoop.Pick(GetType(), methodName, value == null ? new object[0] : new[] { value });
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			return Begin(e, methodName);
		}

		Coroutine Begin(IEnumerator e, string method)
		{
			if (e == null) return null;
			if (dead || !go.activeInHierarchy || go.InPrefab)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return EngineLoop.StartRoutine(this, e, method);
		}

		public void StopCoroutine(IEnumerator routine) { EngineLoop.Stop(this, c => c.routine == routine); }
		public void StopCoroutine(Coroutine routine) { EngineLoop.Stop(this, c => c == routine); }
		public void StopCoroutine(string methodName) { EngineLoop.Stop(this, c => c.method == methodName); }
		public void StopAllCoroutines() { EngineLoop.StopAll(this); }

		public void Invoke(string methodName, float time) { EngineLoop.AddInvoke(this, methodName, time, 0); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineLoop.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { EngineLoop.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { EngineLoop.CancelInvoke(this, methodName); }
		public bool IsInvoking() { return EngineLoop.IsInvoking(this, null); }
		public bool IsInvoking(string methodName) { return EngineLoop.IsInvoking(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}

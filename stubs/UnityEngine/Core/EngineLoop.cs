// Stand-in for the Unity engine's player loop (engine host not available here): frames at a fixed step, lifecycle messages, coroutines, Invoke, deferred Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public const float Step = 0.02f;
		public static int Frame { get; private set; }
		public static bool QuitRequested { get; internal set; }
		public static event Action FrameStarted;
		public static event Action FixedStepped;
		public static TextWriter Out = Console.Out;
		/// <summary>The last exception that a message, coroutine or Invoke threw (the loop logs it and goes on, as the engine does).</summary>
		public static Exception LastException;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> comps = new List<Component>();
		static readonly List<Component> starts = new List<Component>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
		static readonly List<KeyValuePair<Object, double>> doomed = new List<KeyValuePair<Object, double>>();
		internal static int building;
		internal static bool inFrame;

		class PendingInvoke { public MonoBehaviour mb; public string name; public double due; public float rate; }

		public static GameObject NewPrefab(string name)
		{
			return new GameObject(name, true);
		}

		public static void RunFrame()
		{
			Frame++;
			Time.Advance();
			inFrame = true;
			try
			{
				for (int guard = 0; starts.Count > 0 && guard < 10; guard++)
				{
					Component[] s = starts.ToArray();
					starts.Clear();
					foreach (Component c in s)
					{
						c.startQueued = false;
						if (c.dead || c.started) continue;
						if (!c.on) continue;
						c.started = true;
						Call(c, "Start");
					}
				}
				Safe(FrameStarted);
				if (Time.timeScale > 0)
				{
					// Exactly one FixedUpdate runs per frame, seeing the scaled frame step as
					// deltaTime; Unity runs as many fixed steps as elapsed game time needs, each
					// seeing fixedDeltaTime.
					CallAll("FixedUpdate");
					Safe(FixedStepped);
				}
				CallAll("Update");
				Resume(false);
				RunInvokes();
				CallAll("LateUpdate");
				Resume(true);
				for (int i = 0; i < doomed.Count; i++)
					if (doomed[i].Value <= Time.t + 1e-6)
					{
						Object o = doomed[i].Key;
						doomed.RemoveAt(i--);
						Object.Kill(o);
					}
				comps.RemoveAll(c => c.dead);
				objects.RemoveAll(g => g.dead);
				routines.RemoveAll(c => c.done);
			}
			finally { inFrame = false; }
			SceneManager.RunPending();
		}

		public static void RunSeconds(float seconds)
		{
			double end = Time.ut + seconds - 1e-6;
			while (Time.ut < end && !QuitRequested)
				RunFrame();
		}

		public static void Reset()
		{
			foreach (GameObject g in objects)
			{
				g.dead = true;
				foreach (Component c in g.comps) c.dead = true;
			}
			objects.Clear(); comps.Clear(); starts.Clear(); routines.Clear(); invokes.Clear(); doomed.Clear();
			building = 0; inFrame = false; Frame = 0; QuitRequested = false; LastException = null;
			Time.Clear();
			SceneManager.Clear();
			Resources.Clear();
			PlayerPrefs.Clear();
		}

		public static void Broadcast(string method, params object[] args)
		{
			if (args == null) args = new object[0];
			foreach (Component c in comps.ToArray())
				if (c is MonoBehaviour && !c.dead && c.go.activeInHierarchy && !c.go.InPrefab)
					Send(c, method, args);
		}

		/// <summary>Runs each handler of d, logging what one throws and going on.</summary>
		internal static void Safe(Delegate d, params object[] args)
		{
			if (d == null) return;
			foreach (Delegate h in d.GetInvocationList())
				try { h.DynamicInvoke(args); }
				catch (TargetInvocationException e) { Report(e.InnerException); }
		}

		internal static void Report(Exception e)
		{
			LastException = e;
			Out.WriteLine(e.ToString());
		}

		// ---- messages by name (private allowed), cached per type ----
		static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();
		static readonly object[] none = new object[0];

		internal static MethodInfo[] Methods(Type t, string name)
		{
			var key = (t, name);
			MethodInfo[] r;
			if (cache.TryGetValue(key, out r)) return r;
			var l = new List<MethodInfo>();
			for (Type b = t; b != null && !Object.IsCore(b); b = b.BaseType)
				foreach (MethodInfo m in b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition) l.Add(m);
			return cache[key] = l.ToArray();
		}

		internal static MethodInfo Pick(Type t, string name, object[] args)
		{
			MethodInfo[] ms = Methods(t, name);
			foreach (MethodInfo m in ms)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length != args.Length) continue;
				bool ok = true;
				for (int i = 0; i < ps.Length && ok; i++)
					ok = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
				if (ok) return m;
			}
			foreach (MethodInfo m in ms)
				if (m.GetParameters().Length == 0) return m;
			return null;
		}

		/// <summary>Calls the named method on c (if declared); false when c has none.</summary>
		internal static bool Send(Component c, string name, object[] args)
		{
			MethodInfo m = Pick(c.GetType(), name, args);
			if (m == null) return false;
			try
			{
				object r = m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? none : args, null);
				IEnumerator e = r as IEnumerator;
				MonoBehaviour mb = c as MonoBehaviour;
				if (e != null && mb != null && !c.dead) mb.StartCoroutine(e);
			}
			catch (Exception ex) { Report(ex); }
			return true;
		}

		internal static void Call(Component c, string name)
		{
			Send(c, name, none);
		}

		static void CallAll(string name)
		{
			foreach (Component c in comps.ToArray())
				if (c.on && c.started && !c.dead && Methods(c.GetType(), name).Length > 0)
					Call(c, name);
		}

		// ---- lifecycle state ----
		internal static void Sync(Component c)
		{
			if (building > 0 || c.dead) return;
			GameObject g = c.go;
			if (g.InPrefab) return;
			bool act = g.activeInHierarchy;
			MonoBehaviour mb = c as MonoBehaviour;
			if (!act && mb != null && mb.running > 0) StopAll(mb);
			if (act && !c.awoken)
			{
				c.awoken = true;
				Call(c, "Awake");
				if (c.dead) return;
				act = g.activeInHierarchy;
			}
			bool live = act && c.Enabled;
			if (live && !c.on)
			{
				c.on = true;
				Call(c, "OnEnable");
				if (!c.started && !c.startQueued) { c.startQueued = true; starts.Add(c); }
			}
			else if (!live && c.on)
			{
				c.on = false;
				Call(c, "OnDisable");
			}
		}

		internal static void SyncTree(GameObject g)
		{
			if (building > 0 || g.dead) return;
			foreach (Component c in g.comps.ToArray()) Sync(c);
			foreach (Transform t in g.transform.kids.ToArray()) SyncTree(t.go);
		}

		internal static void SyncAll()
		{
			foreach (GameObject g in objects.ToArray())
				if (!g.dead)
					foreach (Component c in g.comps.ToArray()) Sync(c);
		}

		internal static void Doom(Object o, float t)
		{
			doomed.Add(new KeyValuePair<Object, double>(o, Time.t + t));
		}

		// ---- coroutines ----
		internal static Coroutine StartRoutine(MonoBehaviour mb, IEnumerator e, string method)
		{
			var c = new Coroutine { owner = mb, routine = e, method = method };
			routines.Add(c);
			mb.running++;
			Move(c);
			return c;
		}

		static void Finish(Coroutine c)
		{
			if (c.done) return;
			c.done = true;
			c.owner.running--;
			Coroutine w = c.waiter;
			if (w != null && !w.done && w.wait == c) Move(w);
		}

		internal static void StopAll(MonoBehaviour mb)
		{
			foreach (Coroutine c in routines.ToArray())
				if (c.owner == (object)mb) { c.waiter = null; Finish(c); }
		}

		internal static void Stop(MonoBehaviour mb, Func<Coroutine, bool> which)
		{
			foreach (Coroutine c in routines.ToArray())
				if (c.owner == (object)mb && !c.done && which(c)) { c.waiter = null; Finish(c); }
		}

		static void Move(Coroutine c)
		{
			object y;
			try
			{
				if (!c.routine.MoveNext()) { Finish(c); return; }
				y = c.routine.Current;
			}
			catch (Exception e) { Report(e); Finish(c); return; }
			if (c.done) return;
			c.frame = Frame;
			c.wait = y;
			c.eof = y is WaitForEndOfFrame;
			if (y is WaitForSeconds) c.until = Time.t + ((WaitForSeconds)y).seconds;
			else if (y is IEnumerator && !(y is CustomYieldInstruction))
			{
				Coroutine ch = StartRoutine(c.owner, (IEnumerator)y, null);
				c.wait = ch;
				if (!ch.done) ch.waiter = c;
			}
			else if (y is Coroutine && !((Coroutine)y).done) ((Coroutine)y).waiter = c;
		}

		static bool Ready(Coroutine c)
		{
			if (Frame <= c.frame) return false;
			object w = c.wait;
			try
			{
				if (w is WaitForSeconds) return Time.t + 1e-6 >= c.until;
				if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
				if (w is Coroutine) return ((Coroutine)w).done;
				if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			}
			catch (Exception e) { Report(e); }
			return true;
		}

		static void Resume(bool eof)
		{
			foreach (Coroutine c in routines.ToArray())
			{
				if (c.done || c.eof != eof) continue;
				if (c.owner.dead) { Finish(c); continue; }
				if (eof || Ready(c)) Move(c);
			}
		}

		// ---- Invoke ----
		internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rate)
		{
			invokes.Add(new PendingInvoke { mb = mb, name = name, due = Time.t + time, rate = rate });
		}

		internal static void CancelInvoke(MonoBehaviour mb, string name)
		{
			invokes.RemoveAll(i => i.mb == (object)mb && (name == null || i.name == name));
		}

		internal static bool IsInvoking(MonoBehaviour mb, string name)
		{
			return invokes.Exists(i => i.mb == (object)mb && (name == null || i.name == name));
		}

		static void RunInvokes()
		{
			foreach (PendingInvoke i in invokes.ToArray())
			{
				if (i.mb.dead) { invokes.Remove(i); continue; }
				if (Time.t + 1e-6 < i.due) continue;
				if (i.rate > 0) i.due += i.rate; else invokes.Remove(i);
				if (!Send(i.mb, i.name, none))
					Debug.LogError("Trying to Invoke method: " + i.mb.GetType().Name + "." + i.name + " couldn't be called.");
			}
		}
	}

	public static class Time
	{
		internal static double t, ut, lvl;
		static float dt = EngineLoop.Step;
		static float scale = 1;

		internal static void Advance()
		{
			dt = EngineLoop.Step * scale;
			t += dt;
			ut += EngineLoop.Step;
		}

		internal static void Clear()
		{
			t = ut = lvl = 0;
			scale = 1;
			dt = EngineLoop.Step;
		}

		public static float time { get { return (float)t; } }
		public static float deltaTime { get { return dt; } }
		public static float smoothDeltaTime { get { return dt; } }
		public static float fixedDeltaTime { get { return EngineLoop.Step; } }
		public static float fixedTime { get { return (float)t; } }
		public static float unscaledTime { get { return (float)ut; } }
		public static float unscaledDeltaTime { get { return EngineLoop.Step; } }
		/// <summary>
		/// Frame clock, advancing one step per frame, not wall-clock time as in Unity; unscaledTime
		/// shares it.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)ut; } }
		public static float timeSinceLevelLoad { get { return (float)(t - lvl); } }
		public static int frameCount { get { return EngineLoop.Frame; } }
		public static float timeScale { get { return scale; } set { scale = Math.Max(0f, value); } }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal object wait;
		internal double until;
		internal int frame;
		internal bool done, eof;
		internal Coroutine waiter;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>
	/// Treated like any other yield, so the coroutine resumes after the next frame's Update; Unity
	/// resumes it right after the next FixedUpdate.
	/// </summary>
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	/// <summary>Waits on the frame clock without time scale (unscaled game time), so runs stay repeatable.</summary>
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		double until;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.ut + time; }
		public override bool keepWaiting { get { return Time.ut + 1e-6 < until; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> p;
		public WaitUntil(Func<bool> predicate) { p = predicate; }
		public override bool keepWaiting { get { return !p(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> p;
		public WaitWhile(Func<bool> predicate) { p = predicate; }
		public override bool keepWaiting { get { return p(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		bool done;
		public bool isDone { get { return done; } }
		/// <summary>
		/// Fixed at 0.9 until done; Unity's value rises from 0 while loading.
		/// </summary>
		public float progress { get { return done ? 1f : 0.9f; } }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
		public event Action<AsyncOperation> completed;

		internal void Complete()
		{
			if (done) return;
			done = true;
			if (completed != null) completed(this);
		}
	}
}

// Stand-in for UnityEngine.SceneManagement and Resources (engine host not available here): scenes are builders registered by the start; Resources returns registered prefabs.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal int idx;
		internal string nm;
		public string name { get { return nm; } }
		public int buildIndex { get { return idx; } }
		public bool isLoaded { get { return nm != null; } }
		public bool IsValid() { return nm != null; }
		public int rootCount { get { return GetRootGameObjects().Length; } }

		/// <summary>The scene's root objects (not templates, not DontDestroyOnLoad ones).</summary>
		public GameObject[] GetRootGameObjects()
		{
			var l = new List<GameObject>();
			foreach (GameObject g in EngineLoop.objects)
				if (!g.dead && g.transform.par == null && !g.prefab && !g.dontDestroyOnLoad) l.Add(g);
			return l.ToArray();
		}
	}

	public static class SceneManager
	{
		static readonly Dictionary<int, KeyValuePair<string, Action>> scenes = new Dictionary<int, KeyValuePair<string, Action>>();
		static Scene active = new Scene { idx = -1 };
		static int pending = -1;
		static AsyncOperation pendingOp;
		static bool loading;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static void Register(int buildIndex, string name, Action build)
		{
			scenes[buildIndex] = new KeyValuePair<string, Action>(name, build);
		}

		public static int sceneCountInBuildSettings { get { return scenes.Count; } }
		public static Scene GetActiveScene() { return active; }

		static int Index(string name)
		{
			foreach (var p in scenes)
				if (p.Value.Key == name) return p.Key;
			Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
			return -1;
		}

		public static void LoadScene(string sceneName) { LoadScene(Index(sceneName)); }
		/// <summary>
		/// The mode is ignored, so Additive also unloads the current scene; the same holds for
		/// LoadSceneAsync, and sceneLoaded always reports Single.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(Index(sceneName)); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(sceneBuildIndex); }

		public static void LoadScene(int sceneBuildIndex)
		{
			if (sceneBuildIndex < 0) return;
			if (!scenes.ContainsKey(sceneBuildIndex)) { Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded"); return; }
			pending = sceneBuildIndex;
			pendingOp = null;
			if (!EngineLoop.inFrame && !active.IsValid()) RunPending();
		}

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(Index(sceneName)); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return LoadSceneAsync(Index(sceneName)); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(sceneBuildIndex); }

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
		{
			var op = new AsyncOperation();
			// For an unknown scene this returns a new AsyncOperation that nothing ever completes;
			// Unity logs an error and returns null.
			if (sceneBuildIndex < 0 || !scenes.ContainsKey(sceneBuildIndex)) return op;
			pending = sceneBuildIndex;
			pendingOp = op;
			return op;
		}

		internal static void RunPending()
		{
			while (pending >= 0 && !loading && (pendingOp == null || pendingOp.allowSceneActivation))
			{
				int i = pending;
				AsyncOperation op = pendingOp;
				pending = -1; pendingOp = null;
				Load(i);
				if (op != null) op.Complete();
			}
		}

		static void Load(int i)
		{
			loading = true;
			try
			{
				foreach (GameObject g in EngineLoop.objects.ToArray())
					if (!g.dead && g.transform.par == null && !g.prefab && !g.dontDestroyOnLoad) Object.Kill(g);
				EngineLoop.objects.RemoveAll(g => g.dead);
				var s = scenes[i];
				active = new Scene { idx = i, nm = s.Key };
				Time.lvl = Time.t;
				EngineLoop.building++;
				try { s.Value(); }
				catch (Exception e) { EngineLoop.Report(e); }
				finally { EngineLoop.building--; }
				EngineLoop.SyncAll();
				EngineLoop.Safe(sceneLoaded, active, LoadSceneMode.Single);
			}
			finally { loading = false; }
		}

		internal static void Clear()
		{
			scenes.Clear();
			active = new Scene { idx = -1 };
			pending = -1; pendingOp = null; loading = false;
			sceneLoaded = null;
		}
	}
}

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		/// <summary>Registers what Resources.Load(path) returns (the start registers its prefabs here).</summary>
		public static void Register(string path, Object prefab) { assets[path] = prefab; }

		public static Object Load(string path)
		{
			Object o;
			return assets.TryGetValue(path, out o) && o != null ? o : null;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object o = Load(path);
			if (o == null || systemTypeInstance.IsInstanceOfType(o)) return o;
			GameObject g = o as GameObject;
			return g != null && typeof(Component).IsAssignableFrom(systemTypeInstance) ? g.GetComponent(systemTypeInstance) : null;
		}

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		internal static void Clear() { assets.Clear(); }
	}
}

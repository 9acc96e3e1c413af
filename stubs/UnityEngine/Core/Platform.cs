// Stand-in for UnityEngine's Application, Debug, PlayerPrefs and script attributes (engine host not available here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

	public static class Application
	{
		static string data;

		/// <summary>Folder for PlayerPrefs and saved files; the start sets it from --data.</summary>
		public static string persistentDataPath
		{
			get { return data ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-standin"); }
			set { data = value; }
		}

		/// <summary>
		/// The platform is fixed to Android, and the three values below are fixed to match a mobile
		/// player, whatever machine actually runs the code.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return true; } }
		public static string version { get; set; } = "1.0";
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }

		/// <summary>Prints the URL; the browser then takes the screen for a frame: the app loses focus
		/// and pauses in the next frame, and is back (resumed, focused) in the one after.</summary>
		public static void OpenURL(string url)
		{
			EngineLoop.Out.WriteLine("OpenURL " + url);
			int step = 0;
			Action away = null;
			away = () =>
			{
				if (step++ == 0) { EngineLoop.Broadcast("OnApplicationFocus", false); EngineLoop.Broadcast("OnApplicationPause", true); return; }
				EngineLoop.FrameStarted -= away;
				EngineLoop.Broadcast("OnApplicationPause", false);
				EngineLoop.Broadcast("OnApplicationFocus", true);
			};
			EngineLoop.FrameStarted += away;
		}

		public static void Quit()
		{
			if (EngineLoop.QuitRequested) return;
			EngineLoop.QuitRequested = true;
			EngineLoop.Broadcast("OnApplicationQuit");
		}
	}

	public static class Debug
	{
		static string AsText(object m) { return m == null ? "Null" : m.ToString(); }
		static string Format(string f, object[] a) { return string.Format(CultureInfo.InvariantCulture, f, a); }

		/// <summary>
		/// Always false here; Unity returns true in the editor and in development builds.
		/// </summary>
		public static bool isDebugBuild { get { return false; } }
		public static void Log(object message) { EngineLoop.Out.WriteLine(AsText(message)); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogFormat(string format, params object[] args) { Log(Format(format, args)); }
		public static void LogWarning(object message) { Log("Warning: " + AsText(message)); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(Format(format, args)); }
		public static void LogError(object message) { Log("Error: " + AsText(message)); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(Format(format, args)); }
		public static void LogException(Exception exception) { EngineLoop.Report(exception); }
		/// <summary>
		/// The DrawLine and DrawRay overloads have empty bodies and draw nothing; Unity draws these
		/// lines in the Scene view of the editor.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
	}

	/// <summary>Key/value store kept in PlayerPrefs.txt under Application.persistentDataPath (read when first used, written on every change).</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> entries;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, object> Entries
		{
			get
			{
				string p = FilePath;
				if (entries != null && loadedFrom == p) return entries;
				entries = new Dictionary<string, object>();
				loadedFrom = p;
				if (File.Exists(p))
					foreach (string line in File.ReadAllLines(p))
					{
						string[] f = line.Split('\t');
						if (f.Length != 3) continue;
						string k = Unescape(f[1]), v = Unescape(f[2]);
						if (f[0] == "i") entries[k] = int.Parse(v, CultureInfo.InvariantCulture);
						else if (f[0] == "f") entries[k] = float.Parse(v, CultureInfo.InvariantCulture);
						else entries[k] = v;
					}
				return entries;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape(string s)
		{
			var b = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					c = s[++i];
					c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
				}
				b.Append(c);
			}
			return b.ToString();
		}

		static T Get<T>(string key, T def)
		{
			object v;
			return Entries.TryGetValue(key, out v) && v is T ? (T)v : def;
		}

		/// <summary>
		/// Every change rewrites the whole file at once; Unity keeps changes in memory until Save
		/// is called or the application quits.
		/// </summary>
		static void Set(string key, object v) { Entries[key] = v; Save(); }

		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static bool HasKey(string key) { return Entries.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Entries.Remove(key)) Save(); }
		public static void DeleteAll() { Entries.Clear(); Save(); }

		public static void Save()
		{
			if (entries == null) return;
			var b = new StringBuilder();
			foreach (var p in entries)
				b.Append(p.Value is int ? "i" : p.Value is float ? "f" : "s").Append('\t').Append(Escape(p.Key)).Append('\t')
					.Append(Escape(Convert.ToString(p.Value is float ? ((float)p.Value).ToString("R", CultureInfo.InvariantCulture) : p.Value, CultureInfo.InvariantCulture))).Append('\n');
			Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
			File.WriteAllText(loadedFrom, b.ToString());
		}

		internal static void Clear() { entries = null; loadedFrom = null; }
	}

	// ---- script attributes (inspector hints; no effect here except RequireComponent) ----
	public sealed class SerializeField : Attribute { }
	public sealed class HideInInspector : Attribute { }
	public sealed class ExecuteInEditMode : Attribute { }
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } public AddComponentMenu(string menuName, int order) { } }
	public abstract class PropertyAttribute : Attribute { }
	public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
	}
}

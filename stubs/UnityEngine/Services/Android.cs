// Stand-in for UnityEngine's Android Java bridge (no Android VM here): runnables run at once, a toast's show prints `toast: <text>`, other calls print `java: Class.method`.
using System;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject : IDisposable
	{
		readonly string cls;
		readonly object[] made;

		public AndroidJavaObject(string className, params object[] args) { cls = className; made = args ?? new object[0]; }

		public void Call(string methodName, params object[] args)
		{
			var run = args != null && args.Length == 1 ? args[0] as AndroidJavaRunnable : null;
			if (run != null) run();
			else if (cls.EndsWith(".Toast") && methodName == "show") EngineLoop.Out.WriteLine("toast: " + Array.Find(made, a => a is string));
			else EngineLoop.Out.WriteLine("java: " + cls + "." + methodName);
		}

		// A static factory (e.g. Toast.makeText) answers an object of this class made from the arguments.
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			if (typeof(ReturnType) == typeof(AndroidJavaObject)) return (ReturnType)(object)new AndroidJavaObject(cls, args);
			EngineLoop.Out.WriteLine("java: " + cls + "." + methodName);
			return default(ReturnType);
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			if (typeof(FieldType) == typeof(AndroidJavaObject)) return (FieldType)(object)new AndroidJavaObject(cls + "." + fieldName);
			return default(FieldType);
		}

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}

// Stand-in plumbing for the services (ads, store): runs a callback at the start of a later frame, as their native answers arrive.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Later
	{
		static List<Action> queue = new List<Action>();

		public static void Run(Action a)
		{
			queue.Add(a);
			EngineLoop.FrameStarted -= Tick;
			EngineLoop.FrameStarted += Tick;
		}

		static void Tick()
		{
			var now = queue;
			queue = new List<Action>();
			foreach (var a in now) Safe(a);
		}

		// As the engine does with a failing callback: report the exception and go on.
		public static void Safe(Action a)
		{
			try { a(); }
			catch (Exception e) { EngineLoop.Report(e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
		}
	}
}

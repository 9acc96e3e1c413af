// Stand-in for the EasyTouch touch-input asset (no touch screen here): the start's typed touch/drag/release commands raise its gesture events frame by frame.
using System.Collections.Generic;
using UnityEngine;

public class BaseFinger
{
	public int fingerIndex;
	public Vector2 position;
}

public class Gesture : BaseFinger
{
	public Vector2 NormalizedPosition() { return new Vector2(position.x / Screen.width, position.y / Screen.height); }
}

public class EasyTouch : MonoBehaviour
{
	public delegate void TouchStartHandler(Gesture gesture);
	public delegate void SwipeHandler(Gesture gesture);
	public delegate void TouchUpHandler(Gesture gesture);

	public static event TouchStartHandler On_TouchStart;
	public static event SwipeHandler On_Swipe;
	public static event TouchUpHandler On_TouchUp;

	class Finger { public int index; public Vector2 from, to, pos; public int steps, stepsDone; public bool down, lift; }
	static readonly List<Finger> fingers = new List<Finger>();

	// A new finger goes down at the next frame; a drag then moves it linearly to `to` over `seconds` (one On_Swipe a frame);
	// it stays down until SimulateRelease, which lifts every finger once its drag has ended (a tap: down one frame, up the next).
	public static void SimulateTouch(Vector2 screenPos) { SimulateDrag(screenPos, screenPos, -1); }

	public static void SimulateDrag(Vector2 from, Vector2 to, float seconds)
	{
		int i = 0;
		while (fingers.Exists(f => f.index == i)) i++;
		fingers.Add(new Finger { index = i, from = from, to = to, pos = from,
			steps = seconds < 0 ? 0 : System.Math.Max(1, (int)System.Math.Round(seconds / EngineLoop.Step)) });
		EngineLoop.FrameStarted -= Tick;
		EngineLoop.FrameStarted += Tick;
	}

	public static void SimulateRelease() { foreach (var f in fingers) f.lift = true; }

	// Each handler gets the gesture; a failing handler is reported and the others still run.
	static void Raise(System.Delegate e, Finger f)
	{
		if (e == null) return;
		var g = new Gesture { fingerIndex = f.index, position = f.pos };
		foreach (var d in e.GetInvocationList()) Later.Safe(() => d.DynamicInvoke(g));
	}

	static void Tick()
	{
		foreach (var f in fingers.ToArray())
		{
			if (!f.down)
			{
				f.down = true;
				Raise(On_TouchStart, f);
			}
			else if (f.stepsDone < f.steps)
			{
				f.pos = Vector2.Lerp(f.from, f.to, (float)++f.stepsDone / f.steps);
				Raise(On_Swipe, f);
			}
			else if (f.lift)
			{
				fingers.Remove(f);
				Raise(On_TouchUp, f);
			}
		}
	}
}

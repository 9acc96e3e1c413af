// Stand-in for the AR device SDK (no camera or AR device here): the session is Tracking and reports one horizontal plane at the origin; tests may set Session.Status.
using System.Collections.Generic;
using UnityEngine;

namespace GoogleARCore
{
	public enum SessionStatus { None, Initializing, Tracking, LostTracking, NotTracking, FatalError, ErrorApkNotAvailable, ErrorPermissionNotGranted, ErrorSessionConfigurationNotSupported }

	public static class SessionStatusExtensions
	{
		public static bool IsError(this SessionStatus status) { return status >= SessionStatus.FatalError; }
	}

	public enum TrackableQueryFilter { All, New }

	public abstract class Trackable { }

	// The one plane: horizontal, at the origin.
	public class TrackedPlane : Trackable { }

	public static class Session
	{
		static SessionStatus status = SessionStatus.Tracking;
		static readonly TrackedPlane plane = new TrackedPlane();
		static bool planeReported;

		// Regaining tracking detects the plane anew (it is New once more).
		public static SessionStatus Status
		{
			get { return status; }
			set { if (value == SessionStatus.Tracking && status != value) planeReported = false; status = value; }
		}

		public static void GetTrackables<T>(List<T> trackables, TrackableQueryFilter filter = TrackableQueryFilter.All) where T : Trackable
		{
			trackables.Clear();
			if (status != SessionStatus.Tracking || !(plane is T) || (filter == TrackableQueryFilter.New && planeReported)) return;
			planeReported = true;
			trackables.Add((T)(Trackable)plane);
		}
	}
}

namespace GoogleARCore.HelloAR
{
	public class TrackedPlaneVisualizer : MonoBehaviour
	{
		TrackedPlane plane;
		public void Initialize(TrackedPlane plane) { this.plane = plane; }
	}
}

// Stand-in for UnityEngine.AI (navigation baking not available here): a flat walkable rectangle at y = 0 with straight paths.
using UnityEngine;

namespace UnityEngine.AI
{
	public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public int mask { get; set; }
		public bool hit { get; set; }
	}

	public sealed class NavMeshPath
	{
		internal Vector3[] c = new Vector3[0];
		internal NavMeshPathStatus st = NavMeshPathStatus.PathInvalid;
		public Vector3[] corners { get { return (Vector3[])c.Clone(); } }
		public NavMeshPathStatus status { get { return st; } }
	}

	public static class NavMesh
	{
		public const int AllAreas = -1;
		static readonly string[] areas = { "Walkable", "Not Walkable", "Jump", "Pickups" };
		static Bounds area = new Bounds(Vector3.zero, new Vector3(1000, 0, 1000));
		static readonly Vector3 none = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);

		static NavMesh() { EngineLoop.FixedStepped += () => { foreach (var a in Object.FindObjectsOfType<NavMeshAgent>()) a.Tick(Time.deltaTime); }; }
		/// <summary>
		/// The empty body is enough: calling it runs the static constructor, which hooks agent
		/// movement onto the fixed step.
		/// </summary>
		internal static void Hook() { }

		/// <summary>Sets the walkable rectangle (its x/z extent; the surface is at y = 0).</summary>
		public static void SetWalkableArea(Bounds walkable) { area = walkable; }
		static bool Walks(int areaMask) { return (areaMask & 1) != 0; }
		static bool Inside(Vector3 p) { return p.x >= area.min.x && p.x <= area.max.x && p.z >= area.min.z && p.z <= area.max.z; }
		internal static Vector3 Clamp(Vector3 p) { return new Vector3(Mathf.Clamp(p.x, area.min.x, area.max.x), 0, Mathf.Clamp(p.z, area.min.z, area.max.z)); }

		public static int GetAreaFromName(string areaName) { return System.Array.IndexOf(areas, areaName); }

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			Vector3 p = Clamp(sourcePosition); float d = Vector3.Distance(p, sourcePosition);
			bool ok = Walks(areaMask) && d <= maxDistance;
			hit = ok ? new NavMeshHit { position = p, normal = Vector3.up, distance = d, mask = 1, hit = true } : new NavMeshHit { position = none, distance = float.PositiveInfinity };
			return ok;
		}

		// Traces from source toward target on the surface; true (with the edge point) when an edge stops it first.
		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
		{
			Vector3 s = Clamp(sourcePosition), t = new Vector3(targetPosition.x, 0, targetPosition.z), d = t - s;
			if (!Walks(areaMask)) { hit = new NavMeshHit { position = s, normal = Vector3.up, hit = true, mask = 0 }; return true; }
			float ux = d.x > 0 ? (area.max.x - s.x) / d.x : d.x < 0 ? (area.min.x - s.x) / d.x : 1f;
			float uz = d.z > 0 ? (area.max.z - s.z) / d.z : d.z < 0 ? (area.min.z - s.z) / d.z : 1f;
			float u = Mathf.Min(1f, Mathf.Min(ux, uz));
			Vector3 p = u >= 1f ? t : s + d * u;
			Vector3 n = u >= 1f ? Vector3.zero : ux <= uz ? new Vector3(-Mathf.Sign(d.x), 0, 0) : new Vector3(0, 0, -Mathf.Sign(d.z));
			hit = new NavMeshHit { position = p, normal = n, distance = Vector3.Distance(s, p), mask = 1, hit = u < 1f };
			return u < 1f;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			if (!Walks(areaMask)) { path.c = new Vector3[0]; path.st = NavMeshPathStatus.PathInvalid; return false; }
			// An off-mesh source is clamped onto the rectangle instead of failing, so a path is
			// always found for a walkable mask; Unity returns false when the source cannot be
			// placed on the NavMesh.
			path.c = new[] { Clamp(sourcePosition), Clamp(targetPosition) };
			path.st = Inside(targetPosition) ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathPartial;
			return true;
		}
	}

	/// <summary>
	/// Obstacles here never affect sampling, raycasts, paths or agents; in Unity agents avoid them
	/// and a carving one cuts a hole in the NavMesh.
	/// </summary>
	public sealed class NavMeshObstacle : Behaviour
	{
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public Vector3 center { get; set; }
		public bool carving { get; set; }
	}

	// Walks straight toward its destination at speed (no acceleration) once each frame's fixed step.
	public sealed class NavMeshAgent : Behaviour
	{
		Vector3 pos, dest, vel, written; bool placed, has; NavMeshPathStatus st;
		public NavMeshAgent() { NavMesh.Hook(); }
		public float speed { get; set; } = 3.5f;
		public float angularSpeed { get; set; } = 120f;
		public float acceleration { get; set; } = 8f;
		public float stoppingDistance { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int areaMask { get; set; } = NavMesh.AllAreas;
		public bool updatePosition { get; set; } = true;
		public bool updateRotation { get; set; } = true;
		public bool isStopped { get; set; }
		public bool isOnNavMesh { get { return isActiveAndEnabled && Place(); } }
		public bool isOnOffMeshLink { get { return false; } }
		public bool hasPath { get { return has; } }
		/// <summary>
		/// Always false because paths are computed at once; in Unity this can be true for a while
		/// after SetDestination.
		/// </summary>
		public bool pathPending { get { return false; } }
		public NavMeshPathStatus pathStatus { get { return st; } }
		/// <summary>
		/// A set velocity is zeroed by the next step and never moves the agent, whereas in Unity it
		/// drives the agent.
		/// </summary>
		public Vector3 velocity { get { return vel; } set { vel = value; } }
		public Vector3 desiredVelocity { get { Vector3 d = dest - pos; return has && !isStopped && d.magnitude > Mathf.Max(stoppingDistance, 1e-4f) ? d.normalized * speed : Vector3.zero; } }
		public float remainingDistance { get { return has ? Vector3.Distance(pos, dest) : 0f; } }
		public Vector3 destination { get { return has ? dest : placed ? pos : transform.position; } set { SetDestination(value); } }
		public Vector3 nextPosition { get { return placed ? pos : transform.position; } set { if (isOnNavMesh) { pos = NavMesh.Clamp(value); if (updatePosition) Write(); } } }
		public NavMeshPath path
		{
			get { var p = new NavMeshPath(); if (has) { p.c = new[] { pos, dest }; p.st = st; } return p; }
			set { if (value.c.Length > 0 && isOnNavMesh) { dest = value.c[value.c.Length - 1]; st = value.st; has = true; } }
		}

		bool Place()
		{
			NavMeshHit h;
			if (!placed && NavMesh.SamplePosition(transform.position, out h, height, areaMask)) { pos = h.position; placed = true; written = transform.position; }
			return placed;
		}
		void OnDisable() { placed = has = false; vel = Vector3.zero; }
		void Write() { transform.position = written = pos; }

		public bool SetDestination(Vector3 target)
		{
			var p = new NavMeshPath();
			if (!isOnNavMesh || !NavMesh.CalculatePath(pos, target, areaMask, p)) return false;
			dest = p.c[1]; st = p.st; has = true;
			return true;
		}
		public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) { return NavMesh.CalculatePath(isOnNavMesh ? pos : transform.position, targetPosition, areaMask, path); }
		public void ResetPath() { has = false; st = NavMeshPathStatus.PathComplete; vel = Vector3.zero; }
		public bool Warp(Vector3 newPosition)
		{
			NavMeshHit h;
			if (!isActiveAndEnabled || !NavMesh.SamplePosition(newPosition, out h, height, areaMask)) return false;
			pos = h.position; placed = true; has = false; vel = Vector3.zero;
			if (updatePosition) Write(); else written = transform.position;
			return true;
		}
		public void Move(Vector3 offset)
		{
			if (!isOnNavMesh) return;
			pos = NavMesh.Clamp(pos + offset);
			if (updatePosition) Write();
		}

		internal void Tick(float dt)
		{
			if (!isActiveAndEnabled || !Place()) return;
			if (updatePosition && transform.position != written) pos = NavMesh.Clamp(transform.position);
			Vector3 d = dest - pos; float dist = d.magnitude;
			vel = Vector3.zero;
			if (has && !isStopped && dist > Mathf.Max(stoppingDistance, 1e-4f) && dt > 0)
			{
				float step = Mathf.Min(speed * dt, dist);
				pos += d / dist * step; vel = d / dist * (step / dt);
			}
			if (updatePosition) Write();
			if (updateRotation && vel.sqrMagnitude > 1e-8f)
				transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(new Vector3(vel.x, 0, vel.z)), angularSpeed * dt);
		}
	}
}

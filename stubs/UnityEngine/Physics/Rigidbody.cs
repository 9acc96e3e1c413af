// Stand-in for UnityEngine's Rigidbody (physics engine not available here): integrated by Physics each fixed step.
using System;

namespace UnityEngine
{
	[Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
	public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

	public class Rigidbody : Component
	{
		Vector3 v, w, dv, dw; bool sleeping, movePos, moveRot; Vector3 target; Quaternion targetRot;
		public Rigidbody() { Physics.Hook(); }
		public Vector3 velocity { get { return v; } set { v = value; sleeping = false; } }
		public Vector3 angularVelocity { get { return w; } set { w = value; sleeping = false; } }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public float maxAngularVelocity { get; set; } = 7f;
		/// <summary>
		/// detectCollisions is only stored: Step moves bodies without testing contacts, whereas
		/// Unity's physics resolves collisions between bodies.
		/// </summary>
		public bool detectCollisions { get; set; } = true;
		public RigidbodyConstraints constraints { get; set; }
		public RigidbodyInterpolation interpolation { get; set; }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			float m = mode == ForceMode.Force || mode == ForceMode.Impulse ? mass : 1f;
			dv += force / m * (mode == ForceMode.Force || mode == ForceMode.Acceleration ? EngineLoop.Step : 1f);
			sleeping = false;
		}
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			float m = mode == ForceMode.Force || mode == ForceMode.Impulse ? mass : 1f;
			dw += torque / m * (mode == ForceMode.Force || mode == ForceMode.Acceleration ? EngineLoop.Step : 1f);
			sleeping = false;
		}
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
		{
			Vector3 c = transform.position, d = c - (explosionPosition - Vector3.up * upwardsModifier);
			float dist = (c - explosionPosition).magnitude;
			if (explosionRadius > 0 && dist > explosionRadius) return;
			float f = explosionRadius > 0 ? explosionForce * (1 - dist / explosionRadius) : explosionForce;
			AddForce((d.sqrMagnitude > 1e-12f ? d.normalized : Vector3.up) * f, mode);
		}
		public void MovePosition(Vector3 position) { target = position; movePos = true; }
		public void MoveRotation(Quaternion rot) { targetRot = rot; moveRot = true; }
		public void Sleep() { v = w = dv = dw = Vector3.zero; sleeping = true; }
		public void WakeUp() { sleeping = false; }
		public bool IsSleeping() { return sleeping; }

		// One fixed step: pending moves, forces, gravity, drag, constraints, then velocity into the transform.
		internal void Step(float dt)
		{
			if (movePos) transform.position = target;
			if (moveRot) transform.rotation = targetRot;
			movePos = moveRot = false;
			// sleeping is set only by Sleep(). Unity also puts a body to sleep by itself once its
			// motion falls below a threshold; this stub never does, so a resting body keeps
			// stepping.
			if (isKinematic || sleeping) { dv = dw = Vector3.zero; return; }
			v += dv + (useGravity ? Physics.gravity * dt : Vector3.zero); w += dw; dv = dw = Vector3.zero;
			v *= Mathf.Clamp01(1 - drag * dt); w *= Mathf.Clamp01(1 - angularDrag * dt);
			if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
			var c = constraints;
			v = new Vector3((c & RigidbodyConstraints.FreezePositionX) != 0 ? 0 : v.x, (c & RigidbodyConstraints.FreezePositionY) != 0 ? 0 : v.y, (c & RigidbodyConstraints.FreezePositionZ) != 0 ? 0 : v.z);
			w = new Vector3((c & RigidbodyConstraints.FreezeRotationX) != 0 ? 0 : w.x, (c & RigidbodyConstraints.FreezeRotationY) != 0 ? 0 : w.y, (c & RigidbodyConstraints.FreezeRotationZ) != 0 ? 0 : w.z);
			if (v != Vector3.zero) transform.position += v * dt;
			if (w != Vector3.zero) transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * transform.rotation;
		}
	}
}

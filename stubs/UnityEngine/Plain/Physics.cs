// Stand-in for Unity's Rigidbody (real integration), colliders (plain) and Physics (raycasts hit nothing) (engine stand-in; see README).
namespace UnityEngine
{
	public enum ForceMode { Force }

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
	}

	public static class Physics
	{
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public class BoxCollider : Behaviour
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public class Rigidbody : Component
	{
		const float MaxAngularVelocity = 7f;
		public float mass = 1f;
		public float angularDrag = 0.05f;
		Vector3 v, w, force, torque;

		public Vector3 velocity { get { return v; } set { v = value; } }
		public Vector3 angularVelocity { get { return w; } set { w = value; } }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		Vector3 worldCenterOfMass
		{
			get { var b = GetComponent<BoxCollider>(); return transform.TransformPoint(b != null ? b.center : Vector3.zero); }
		}

		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force) { force += f; }
		public void AddRelativeForce(Vector3 f, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(f), mode); }
		public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force) { torque += t; }
		public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddTorque(new Vector3(x, y, z), mode); }

		public void AddForceAtPosition(Vector3 f, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(f, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, f), mode);
		}

		public Vector3 GetPointVelocity(Vector3 worldPoint) { return v + Vector3.Cross(w, worldPoint - worldCenterOfMass); }
		public void MovePosition(Vector3 p) { transform.position = p; }
		public void MoveRotation(Quaternion r) { transform.rotation = r; }

		Vector3 InvInertia(Vector3 t)
		{
			var r = transform.rotation;
			var l = Quaternion.Inverse(r) * t;
			var b = GetComponent<BoxCollider>();
			Vector3 i;
			// Unity derives the inertia tensor from all attached colliders; here only one
			// BoxCollider counts, or else a fixed 0.1 × mass.
			if (b == null) i = Vector3.one * (0.1f * mass);
			else
			{
				var s = b.size;
				i = new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (mass / 12f);
			}
			return r * new Vector3(i.x > 0f ? l.x / i.x : 0f, i.y > 0f ? l.y / i.y : 0f, i.z > 0f ? l.z / i.z : 0f);
		}

		internal void Simulate(float dt)
		{
			// Gravity is always on, fixed at -9.81 on y, and there is no linear drag; Unity
			// applies Physics.gravity only while useGravity is set.
			v += (force / mass + new Vector3(0f, -9.81f, 0f)) * dt;
			w += InvInertia(torque) * dt;
			w *= 1f / (1f + angularDrag * dt);
			if (w.magnitude > MaxAngularVelocity) w = w.normalized * MaxAngularVelocity;
			var c = worldCenterOfMass + v * dt;
			float a = w.magnitude * dt;
			if (a > 0f) transform.rotation = Quaternion.AngleAxis(a * Mathf.Rad2Deg, w.normalized) * transform.rotation;
			transform.position += c - worldCenterOfMass;
			force = torque = Vector3.zero;
		}
	}
}

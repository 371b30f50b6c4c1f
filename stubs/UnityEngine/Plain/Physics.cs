// Stand-in for Unity's Rigidbody (real integration), colliders (plain) and Physics (raycasts hit nothing) (engine stand-in; see README).
using System;

namespace UnityEngine
{
	public enum ForceMode { Force, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public class Collider : Behaviour
	{
		public bool isTrigger;

		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds { get { return Renderer.WorldBounds(transform, center, size); } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
	}

	public class Rigidbody : Component
	{
		const float MaxAngularVelocity = 7f;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		Vector3 v, w, force, torque, dv, dw;
		Vector3? com, inertia, movePos;
		Quaternion? moveRot;

		public Vector3 velocity { get { return v; } set { v = value; } }
		public Vector3 angularVelocity { get { return w; } set { w = value; } }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

		public Vector3 centerOfMass
		{
			get { var b = GetComponent<BoxCollider>(); return com ?? (b != null ? b.center : Vector3.zero); }
			set { com = value; }
		}

		public Vector3 inertiaTensor
		{
			get
			{
				if (inertia != null) return inertia.Value;
				var b = GetComponent<BoxCollider>();
				if (b == null) return Vector3.one * (0.1f * mass);
				var s = b.size;
				return new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (mass / 12f);
			}
			set { inertia = value; }
		}

		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
		{
			switch (mode)
			{
				case ForceMode.Force: force += f; break;
				case ForceMode.Acceleration: force += f * mass; break;
				case ForceMode.Impulse: dv += f / mass; break;
				default: dv += f; break;
			}
		}

		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }
		public void AddRelativeForce(Vector3 f, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(f), mode); }

		public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force)
		{
			switch (mode)
			{
				case ForceMode.Force: torque += t; break;
				case ForceMode.Acceleration: dw += t * Time.fixedDeltaTime; break;
				case ForceMode.Impulse: dw += InvInertia(t); break;
				default: dw += t; break;
			}
		}

		public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddTorque(new Vector3(x, y, z), mode); }
		public void AddRelativeTorque(Vector3 t, ForceMode mode = ForceMode.Force) { AddTorque(transform.TransformDirection(t), mode); }

		public void AddForceAtPosition(Vector3 f, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(f, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, f), mode);
		}

		public Vector3 GetPointVelocity(Vector3 worldPoint) { return v + Vector3.Cross(w, worldPoint - worldCenterOfMass); }
		public Vector3 GetRelativePointVelocity(Vector3 relativePoint) { return GetPointVelocity(transform.TransformPoint(relativePoint)); }
		public void MovePosition(Vector3 p) { if (isKinematic) movePos = p; else transform.position = p; }
		public void MoveRotation(Quaternion r) { if (isKinematic) moveRot = r; else transform.rotation = r; }

		public void Sleep()
		{
		}

		public void WakeUp()
		{
		}

		Vector3 InvInertia(Vector3 t)
		{
			var r = transform.rotation;
			var l = Quaternion.Inverse(r) * t;
			var i = inertiaTensor;
			return r * new Vector3(i.x > 0f ? l.x / i.x : 0f, i.y > 0f ? l.y / i.y : 0f, i.z > 0f ? l.z / i.z : 0f);
		}

		internal void Simulate(float dt)
		{
			if (movePos != null) transform.position = movePos.Value;
			if (moveRot != null) transform.rotation = moveRot.Value;
			movePos = null;
			moveRot = null;
			if (!isKinematic)
			{
				v += dv + (force / mass + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
				w += dw + InvInertia(torque) * dt;
				v *= 1f / (1f + drag * dt);
				w *= 1f / (1f + angularDrag * dt);
				if (w.magnitude > MaxAngularVelocity) w = w.normalized * MaxAngularVelocity;
				var c = worldCenterOfMass + v * dt;
				float a = w.magnitude * dt;
				if (a > 0f) transform.rotation = Quaternion.AngleAxis(a * Mathf.Rad2Deg, w.normalized) * transform.rotation;
				transform.position += c - worldCenterOfMass;
			}
			force = torque = dv = dw = Vector3.zero;
		}
	}
}

using UnityEngine;

/// <summary>
/// The race camera: follows its target from behind and above, looking at it.
/// </summary>
public class ChaseCam : MonoBehaviour
{
	public enum UpdateType
	{
		Update,
		Late,
		Fixed
	}

	public UpdateType updateType = UpdateType.Late;
	public ICameraTarget target;

	public float distance = 5f;
	public float height = 2f;
	public float lookAtHeight = 0.8f;
	public float sharpness = 5f; // how quickly the camera closes on its chase position
	public float velocityInfluence = 0.5f; // how far the chase direction turns toward the direction of travel
	public float minSpeedForVelocity = 2f;
	public float snapDistance = 20f; // farther than this from the chase position, the camera cuts to it

	public static ChaseCam CreateFromResource(ICameraTarget target)
	{
		var chaseCam = Instantiate(Resources.Load<ChaseCam>("Cameras/ChaseCam"));
		chaseCam.name = "ChaseCam";
		chaseCam.gameObject.tag = "MainCamera";
		chaseCam.target = target;
		return chaseCam;
	}

	// A target that is a destroyed Unity object no longer exists
	internal static bool Exists(ICameraTarget t)
	{
		Object o = t as Object;
		return (object)o != null ? (bool)o : t != null;
	}

	void Update()
	{
		if (updateType == UpdateType.Update)
		{
			Follow(Time.deltaTime);
		}
	}

	void LateUpdate()
	{
		if (updateType == UpdateType.Late)
		{
			Follow(Time.deltaTime);
		}
	}

	void FixedUpdate()
	{
		if (updateType == UpdateType.Fixed)
		{
			Follow(Time.fixedDeltaTime);
		}
	}

	void Follow(float dt)
	{
		if (!Exists(target))
		{
			return;
		}

		var t = target.Transform;
		var velocity = target.Velocity;
		var forward = t.forward;
		if (Vector3.Dot(velocity, forward) > minSpeedForVelocity)
		{
			forward = Vector3.Lerp(forward, velocity.normalized, velocityInfluence).normalized;
		}

		var desired = t.position - forward * distance + Vector3.up * height;
		if (Vector3.Distance(transform.position, desired) > snapDistance)
		{
			transform.position = desired;
		}
		else
		{
			// Move with the target, then ease toward the chase position
			transform.position = Vector3.Lerp(transform.position + velocity * dt, desired, 1f - Mathf.Exp(-sharpness * dt));
		}
		transform.LookAt(t.position + Vector3.up * lookAtHeight);
	}
}

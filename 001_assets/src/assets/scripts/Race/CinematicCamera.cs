using System;
using UnityEngine;

/// <summary>
/// Scripted shots around the race camera's target. While a shot plays, the ChaseCam on the same object waits;
/// when a timed shot ends, the ChaseCam takes over again and eases in from where the shot left the camera.
/// </summary>
public class CinematicCamera : MonoBehaviour
{
	[Serializable]
	public class Shot
	{
		public float duration; // seconds; 0 holds the shot until the next transition
		public float angle; // degrees around the target from its heading: 0 in front, 180 behind
		public float orbitSpeed; // degrees per second
		public float distance;
		public float height;
		public float lookAtHeight;
		public bool followHeading; // measure the angle from the target's current heading, not its heading when the shot began
		public float sharpness; // position easing, 0 = rigid
	}

	public ChaseCam.UpdateType updateType = ChaseCam.UpdateType.Late;
	public ICameraTarget target;

	public Shot RaceIntro = new Shot { duration = 3f, angle = 20f, orbitSpeed = 160f / 3f, distance = 5f, height = 1.5f, lookAtHeight = 0.8f };
	public Shot RaceComplete = new Shot { angle = 30f, orbitSpeed = 12f, distance = 6f, height = 2f, lookAtHeight = 0.6f };
	public Shot DemoChase = new Shot { angle = 180f, distance = 6f, height = 2.2f, lookAtHeight = 0.8f, followHeading = true, sharpness = 4f };

	ChaseCam chaseCam;
	Shot shot;
	float shotTime;
	Vector3 heading;

	ICameraTarget Target
	{
		get { return target ?? (chaseCam != null ? chaseCam.target : null); }
	}

	void Awake()
	{
		chaseCam = GetComponent<ChaseCam>();
		if (chaseCam != null)
		{
			updateType = chaseCam.updateType;
		}
	}

	public void TransitionTo(Shot next)
	{
		shot = next;
		shotTime = 0f;
		heading = Vector3.zero;
		if (chaseCam != null)
		{
			chaseCam.enabled = false;
		}
		if (ChaseCam.Exists(Target))
		{
			Place(0f, true);
		}
	}

	void Update()
	{
		if (updateType == ChaseCam.UpdateType.Update)
		{
			Play(Time.deltaTime);
		}
	}

	void LateUpdate()
	{
		if (updateType == ChaseCam.UpdateType.Late)
		{
			Play(Time.deltaTime);
		}
	}

	void FixedUpdate()
	{
		if (updateType == ChaseCam.UpdateType.Fixed)
		{
			Play(Time.fixedDeltaTime);
		}
	}

	void Play(float dt)
	{
		if (shot == null || !ChaseCam.Exists(Target))
		{
			return;
		}

		shotTime += dt;
		if (shot.duration > 0f && shotTime >= shot.duration)
		{
			shot = null;
			if (chaseCam != null)
			{
				chaseCam.enabled = true;
			}
			return;
		}
		Place(dt, false);
	}

	void Place(float dt, bool cut)
	{
		var t = Target.Transform;
		if (heading == Vector3.zero)
		{
			heading = t.forward;
		}
		var forward = shot.followHeading ? t.forward : heading;
		var direction = Quaternion.AngleAxis(shot.angle + shot.orbitSpeed * shotTime, Vector3.up) * forward;
		var desired = t.position + direction * shot.distance + Vector3.up * shot.height;
		if (cut || shot.sharpness <= 0f)
		{
			transform.position = desired;
		}
		else
		{
			transform.position = Vector3.Lerp(transform.position + Target.Velocity * dt, desired, 1f - Mathf.Exp(-shot.sharpness * dt));
		}
		transform.LookAt(t.position + Vector3.up * shot.lookAtHeight);
	}
}

using UnityEngine;
using BrameRel;
using RaceTrack = BrameRel.RaceTrack;


/// <summary>
/// Main vehicle logic class.
/// </summary>
public class VehicleBase : MonoBehaviour, RaceTrack.ITrackCollidable, ICameraTarget, IVehicleAnimatable
{
	protected PlayerInput playerInput;
	/// <summary>
	/// Fetched lazily so it works before Start. When the component is missing it returns null and
	/// retries on every call.
	/// </summary>
	protected PlayerInput PlayerInput
	{
		get
		{
			if(playerInput == null)
			{
				playerInput = GetComponent<PlayerInput>();
			}
			return playerInput;
		}
	}

	public VehicleProperties properties;

	public RaceTrack.TrackCollider TrackCollider { get; private set; }
	public VehicleRaceLogic RaceLogic { get; private set; }
	public VehicleAnimator Animator { get; private set; }
	public AudioSource Audio { get; private set; }

	public float ackermann = 0.245f; // 14 degrees middle ground

	[HideInInspector]
	public Vector3 lastAcceleration; // With gravity included. GForceVfx uses this.

	public AudioClip[] vehicleImpactSounds;
	private float soundRefireTimer = 0;

	public bool EnableDrafting { get; set; }
	
	/// <summary>
	/// Speed in units/sec
	/// </summary>
	public float Speed { get; protected set; }
	public virtual float RPM { get; protected set; }
	public virtual Vector3 Velocity { get; protected set; }

	protected float mechFailureSteeringAngle = 0;

	public float airResistanceMultiplierCatchup = 1f;
	public float airResistanceMultiplierDrafting = 1f;

	protected virtual void Start()
	{
		playerInput = GetComponent<PlayerInput>();
		TrackCollider = GetComponent<RaceTrack.TrackCollider>();
		RaceLogic = GetComponent<VehicleRaceLogic>();
		Animator = GetComponent<VehicleAnimator>();
		Audio = gameObject.EnsureComponent<AudioSource>();

		if (Animator != null)
		{
			// The animator reads steering, throttle and wheel speed from this vehicle every frame.
			Animator.animatable = this;
		}

		Audio.spatialBlend = 1f;
		Audio.rolloffMode = AudioRolloffMode.Logarithmic;
		Audio.maxDistance = 100;
		Audio.bypassReverbZones = true;

		Audio.dopplerLevel = 0f;
		soundRefireTimer = 0;
		airResistanceMultiplierCatchup = 1f;
		airResistanceMultiplierDrafting = 1f;

		if (EnableDrafting)
		{
			// EnableDrafting must already be true when Start runs. The target list is filled only
			// here, and Update loops over it while drafting is enabled.
			draftTargets = FindObjectsOfType<DraftingEffect>();
		}
	}

	DraftingEffect[] draftTargets;

	protected virtual void Update()
	{
		if (soundRefireTimer > 0)
		{
			soundRefireTimer -= RaceManager.DeltaTime;
		}

		if (Mathf.Abs(mechFailureSteeringAngle) > 0)
		{
			// Decays per frame, not per second. For example 8 becomes 6, then 4.5.
			mechFailureSteeringAngle *= 3.0f / 4;
		}

		if (RaceLogic == null)
		{
			Debug.LogWarning("[VehicleBase] RaceLogic is null!");
		}
		else
		{
			// During basic collision checks, any vehicles within small region will trigger a collision.
			// a: Get any dynamic objects within a tiny region near the vehicle
			RaceTrack.IDynamicTrackObject self = gameObject.GetInterface<RaceTrack.IDynamicTrackObject>();
			RaceTrack.IDynamicTrackObject[] others = RaceTrack.RaceTrack.Instance.GetVehiclesWithinRegion(RaceLogic.SplineTime);

			// b: if that list length > 0, we're possibly colliding with an item.
			foreach (RaceTrack.IDynamicTrackObject other in others)
			{
				// Fires on every frame two vehicles are within 2 units. The bump event does not
				// restart while it is still playing.
				if (other != self && Vector3.Distance(transform.position, other.Position) < 2f)
				{
					// Collision occurred, call proper collision handlers.
					OnCollideWithVehicle(other.Transform.GetComponent<VehicleBase>());
				}
			}

		}

		if (EnableDrafting)
		{
			float draftAmount = 0;
			foreach (DraftingEffect target in draftTargets)
			{
				draftAmount = Mathf.Max(target.GetNormalizedDraftAmount(transform.position), draftAmount);
			}
			// The strongest draft wins. A full draft (1) halves air resistance to 0.5, and none
			// leaves it at 1.
			airResistanceMultiplierDrafting = 1f - draftAmount * 0.5f;
		}
	}

	/// <summary>
	/// Item use action
	/// </summary>
	public virtual void OnActionButton()
	{
		// Offensive item usage - Debug stuff
		RaceLogic.UseCurrentItem();

		if(Animator != null)
		{
			Animator.PlayRandomEmote();
		}
	}
	
	/// <summary>
	/// Called right when the race begins, before factoring boost/boost agility in etc
	/// Default player input controls do not use this event. Could use it to add a boost to the
	/// player input as a kind of in-race status upgrade effect.  e.g. gold-plated whoosh
	/// </summary>
	public virtual void OnRaceBegin(float startingBoost)
	{
	}
	
	/// <summary>
	/// Called on arriving on the finish line, presumably with LH etc
	/// </summary>
	public virtual void OnRaceCompleted(int numStars)
	{
		if(Animator != null)
		{
			Animator.PlayFinishEmote(numStars);
		}
	}

	/// <summary>
	/// Respawn/Drop in at a given location.
	/// </summary>
	public virtual void ReDrop(Vector3 pos, Vector3 forward)
	{
		if(Animator != null)
		{
			Animator.PlayBumpEvent();
		}
	}

	// Generic collision handling when the concrete vehicle class doesn't override it to provide special-case
	// behaviour.
	public virtual void OnCollideWithWall(Vector3 correction, Vector3 trackAt, RaceTrack.TrackMaterial wallMaterial)
	{
		// Play a collide-into-wall animation effect.
		if(Animator != null && correction.magnitude > 0.1f)
		{
			Animator.PlayBumpEvent();
		}
	}

	protected virtual void OnCollideWithVehicle(VehicleBase other)
	{
		// Play a bump animation effect.
		if(Animator != null)
		{
			Animator.PlayBumpEvent();
		}
	}

	// Trigger sounds only if the refire timer has expired, only plays one at a time
	protected void PlayRandomVehicleImpactSound(float intensity, Vector3 pos)
	{
		if (vehicleImpactSounds == null || vehicleImpactSounds.Length == 0)
		{
			return;
		}

		int i = UnityEngine.Random.Range(0, vehicleImpactSounds.Length);
		AudioClip clip = vehicleImpactSounds[i];
		PlaySoundClip(clip, intensity, false);
	}

	protected void PlayRandomImpactSoundForMaterial(float intensity, RaceTrack.TrackMaterial material)
	{
		if(material == null)
		{
			return;
		}
		PlaySoundClip(material.GetRandomImpactSound(), intensity, false);
	}

	public void PlaySoundClip(AudioClip clip, float intensity, bool ignoreRefireFilter)
	{
		if (clip != null)
		{
			if (ignoreRefireFilter || soundRefireTimer <= 0)
			{
				// Volume is clamped to 0..3. After any play, unforced clips are blocked for 1 s.
				// Forced clips also restart that timer.
				intensity = Mathf.Clamp(intensity, 0, 3);
				Audio.PlayOneShot(clip, intensity);

				soundRefireTimer = 1f;
			}
		}
	}

	// Item-slot effects that concrete vehicle classes can override
	public virtual void ApplyBoost()
	{
	}

	public virtual void ApplyMechanicalFailure()
	{
	}

	public virtual void ApplyDriveOnRails()
	{
	}
	
	// Amount of (normalised) throttle in currently
	public virtual float GetNormalisedThrottlePosition()
	{
		float norm = 0f;

		// Brake subtracts 1 from any accel input. For example, accel 0.6 with brake gives -0.4.
		if (PlayerInput.AccelButton > 0)
		{
			norm += PlayerInput.AccelButton;
		}

		if (PlayerInput.BrakeButton)
		{
			norm -= 1f;
		}

		return norm;
	}
		
	/// <summary>
	/// Used for wheel spin and animation rotation.
	/// Always returns forward rotation relative to the vehicle.
	/// </summary>
	/// <returns>The wheel rotation speed.</returns>
	public virtual float GetWheelRotationSpeed()
	{
		// Determine whether to spin forward or backward
		float dot = Mathf.Sign(Vector3.Dot(Velocity, transform.forward));
		// Mathf.Sign returns 1 for 0, so a stationary or sideways vehicle counts as forward.
		// Example: Speed 11 gives 20.
		return dot * Speed / 0.55f;
	}
	
	/// <summary>
	/// Amount of (normalised) steering achieved by the vehicle.
	/// Basically the steering wheel animation.
	/// </summary>
	public virtual float GetNormalisedSteeringAngle()
	{
		// For example, an angle of 10 with a maximum of 20 gives 0.5.
		return GetSteeringAngle() / PlayerInput.maxSteeringAngle;
	}

	protected virtual float GetSteeringAngle()
	{
		if(PlayerInput == null)
		{
			return 0;
		}
		return PlayerInput.SteeringAngle;
	}

	public float GetSteeringAngleLeft()
	{
		float angle = GetSteeringAngle();
		// Ackermann split. For an angle of 10 with ackermann 0.245, left is 7.55 and right is
		// 12.45.
		return angle - Mathf.Abs(angle) * ackermann;
	}

	public float GetSteeringAngleRight()
	{
		float angle = GetSteeringAngle();
		return angle + Mathf.Abs(angle) * ackermann;
	}

	public Transform Transform
	{
		get
		{
			return transform;
		}
	}
}

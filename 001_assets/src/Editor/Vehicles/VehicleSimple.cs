/*
 * A simple arcade vehicle driven by one signed forward speed and a yaw rate, with no per-wheel
 * forces. Update keeps ride height above the ground plane from TrackCollider, smooths and displays
 * body drift, lays skid marks at the rear wheels and feeds the engine sound. FixedUpdate
 * integrates throttle, brakes, drag and rolling resistance, turns speed and steering into a yaw
 * rate, tilts the car to the ground normal stored by Update and moves it. Wall and car collisions
 * push the car out and keep only the forward part of the pushed velocity. A mechanical failure
 * lowers a throttle multiplier that recovers over time.
 */
using System;
using UnityEngine;

public class VehicleSimple : VehicleBase {

	public bool showSteeringVector;
	public AnimationCurve speedToSteeringLock;

    [Range(-1.0f,1.0f)]
    public float drift;                         // drift factor. 0 for ok, -1 -> 1 for drifting left/right

    public Transform vehicleModel;

	public float airDragCoefficient = 0.1f;
	public float rollingResistanceCoefficient = 12.8f;
	public float driveForce = 30f;
	public float brakesForce = 30f;

	public float maxSpeedForSteer = 60f;
	public float skidThreshold = 0.3f;

	/// <summary>
	/// Signed speed along transform.forward; braking can take it below zero, and Speed holds its
	/// absolute value.
	/// </summary>
	private float forwardVelocity;
	private Vector3 velocity;
	private float rotation;
	private float rotationVelocity;
    private float adjustedSteeringAngle;

	private Vector3 lastGroundNormal;

	private int skidEmitterIDLeft;
	private int skidEmitterIDRight; 

	private EngineSoundSystem engineSound;

	/// <summary>
	/// Added to velocity for one FixedUpdate, then cleared.
	/// </summary>
	public Vector3 correctionVelocity;
	/// <summary>
	/// 1 is normal throttle; ApplyMechanicalFailure lowers it and FixedUpdate raises it again at 1
	/// per second.
	/// </summary>
	private float mechFailureThrottle;


	#region properties
    public override Vector3 Velocity {
	    get {
			return velocity;
		}
	}

	public override float RPM {
		get {
			// Engine RPM here is simply speed times 120.
			return Speed * 120f;
		}
	}
	#endregion

	#region vehicle behaviour

	protected override void Start() {

		engineSound = GetComponentInChildren<EngineSoundSystem>();

		velocity = Vector3.zero;
		correctionVelocity = Vector3.zero;
		lastGroundNormal = Vector3.up;

		forwardVelocity = 0;
		rotation = 0;
		rotationVelocity = 0;
		mechFailureThrottle = 1f;

		skidEmitterIDLeft = BrameRel.Racing.SkidMarkSystem.GetUniqueEmitterID();
		skidEmitterIDRight = BrameRel.Racing.SkidMarkSystem.GetUniqueEmitterID();

		// Invoked by name with no delay.
		engineSound.Invoke("Play", 0f);
		base.Start();
	}

	protected override void Update() {
		Plane groundPlane = TrackCollider.GenerateGroundPlaneForVehicle(transform.position);
		lastGroundNormal = groundPlane.normal;

		float dist;
		groundPlane.Raycast(new Ray(transform.position, -transform.up), out dist);


		// Moves the car along the ground normal by the gap between rideHeight and the measured
		// height; for example, a ride height of 0.5 and a distance of 0.7 move it down by 0.2.
		float diff = properties.rideHeight - dist;
		transform.Translate(groundPlane.normal * diff, Space.World);

        //USE DRIFT
        if (vehicleModel != null) {
            // Smoothing keeps 7/8 of the old drift and adds 1/8 of a target from the yaw rate,
            // tripled when accelerating hard; for example, drift 0 and yaw rate 2 with the
            // accelerator held give (0 + 0.6) / 8 = 0.075.
            drift = (drift * 7f + rotationVelocity * 0.1f * (this.PlayerInput.AccelButton > 0.5f ?  3f : 1f)) / 8f;
            // A drift of ±1 turns the model ±45 degrees (π/4 radians converted to degrees).
            vehicleModel.localRotation = Quaternion.AngleAxis(drift * Mathf.PI * 0.25f * Mathf.Rad2Deg, Vector3.up);
        }

		//calculate drift factor to adjust smoke/burn out
		float absDrift = Mathf.Abs(drift);

		if (absDrift > skidThreshold && Speed > 2) {
			// Skid strength is the excess over the threshold; a drift of 0.5 with a threshold of
			// 0.3 gives 0.2.
			float skidFactor = absDrift - skidThreshold;

			BrameRel.Racing.SkidMarkSystem skid = BrameRel.Racing.SkidMarkSystem.Instance;
			
			if (skid != null) {
				Vector3 groundOffset = Vector3.down * (properties.rearTyreDiameter / 2);

				// The rear-axle corners in local space, ±half the track width and half the
				// wheelbase back, lowered by the rear tyre radius.
				Vector3 p1 = transform.TransformPoint(new Vector3(-properties.rearTrack / 2, 0, - properties.wheelbase / 2 )) + groundOffset;
				Vector3 p2 = transform.TransformPoint(new Vector3(properties.rearTrack / 2, 0, - properties.wheelbase / 2 )) + groundOffset;

				skid.AddSkidPoint(skidEmitterIDLeft, p1, lastGroundNormal, skidFactor, properties.rearTyreWidth);
				skid.AddSkidPoint(skidEmitterIDRight, p2, lastGroundNormal, skidFactor, properties.rearTyreWidth);
			}

			engineSound.Skid = skidFactor;
		} else {
			engineSound.Skid = 0;
		}

		// Sound RPM idles at 900 and rises 200 per unit of speed.
		engineSound.RPM = 900 + Speed * 200;

		// Blend is +throttle when accelerating, -1 when braking and 0 when coasting, scaled by the
		// failure multiplier.
		if (this.PlayerInput.AccelButton > 0f && !PlayerInput.Neutral)
			engineSound.m_fOffOnBlend = this.PlayerInput.AccelButton * mechFailureThrottle;
		else if (playerInput.BrakeButton)
			engineSound.m_fOffOnBlend = -1 * mechFailureThrottle;
		else 
			engineSound.m_fOffOnBlend = 0f;

		base.Update();
	}

    public bool IsOnGround()
    {
        return true;
    }

	protected void FixedUpdate() {


		float dt = RaceManager.FixedDeltaTime;

		if (Mathf.Abs(mechFailureThrottle) < 1f) //restore throttle if faulty
			mechFailureThrottle += (1f * dt);

		if (this.PlayerInput.AccelButton > 0f && !PlayerInput.Neutral)
			forwardVelocity += driveForce * this.PlayerInput.AccelButton * mechFailureThrottle * dt;
		
        if (this.PlayerInput.BrakeButton)
			forwardVelocity -= brakesForce * dt;
			
		
		float gripFactor = 1;

		// Both terms are linear in speed, so each step removes (0.1 + 12.8) * dt of it; with the
		// default coefficients and no steering, full throttle settles where 30 = 12.9 * v, about
		// 2.3.
		float airDrag = -airDragCoefficient *dt * forwardVelocity * gripFactor;
		float rollingResistance = -rollingResistanceCoefficient *dt * forwardVelocity * gripFactor;
	
		forwardVelocity += airDrag;
		forwardVelocity += rollingResistance;
	
		Speed = Mathf.Abs(forwardVelocity);
	
		// Steering effectiveness is speed as a fraction of maxSpeedForSteer, from 0 to 1.
		float effectiveness = Mathf.Clamp(Speed, 0, maxSpeedForSteer) / maxSpeedForSteer;
		adjustedSteeringAngle = speedToSteeringLock.Evaluate(effectiveness) * GetNormalisedSteeringAngle();

		// Mathf.Sin takes radians; an angle of 0 gives an infinite radius, so the new target yaw
		// rate is 0 and rotationVelocity halves each step.
		float turnRadius = properties.wheelbase / Mathf.Sin(adjustedSteeringAngle);
		// Averaging the previous and new yaw rates smooths turning.
		rotationVelocity = (rotationVelocity + forwardVelocity / turnRadius) / 2f;
		rotation += rotationVelocity * dt;
	
		// Steering scrubs speed in proportion to the steering angle and effectiveness, so a car at
		// rest loses nothing.
		forwardVelocity -= Mathf.Abs(adjustedSteeringAngle) * effectiveness * 500 * dt; //bleed off speed from steer angle
		
		// First tilts the car so its up matches the ground normal, then yaws it about that normal
		// by this step's rotation, converted to degrees.
		Quaternion YtoNormal = Quaternion.FromToRotation(transform.up, lastGroundNormal) * transform.rotation;
		transform.rotation = Quaternion.AngleAxis(rotationVelocity * dt * Mathf.Rad2Deg, lastGroundNormal) * YtoNormal;
		
		velocity = forwardVelocity * transform.forward + correctionVelocity;
		transform.Translate(velocity * dt,Space.World);
		correctionVelocity = Vector3.zero;
	}
	#endregion

	#region collisions and collection
	public override void OnCollideWithWall(Vector3 correction, Vector3 trackAt, BrameRel.RaceTrack.TrackMaterial wallMaterial) {
		transform.Translate(correction, Space.World);

		Vector3 v = transform.forward * forwardVelocity;
		// Adds the push to the velocity, then keeps only the forward component; heading +z at 10
		// with a correction of (0, 0, -0.5) leaves 9.5.
		v += correction;

		forwardVelocity = Vector3.Dot(v, transform.forward);

		// Impact sound strength scales with the push distance.
		PlayRandomImpactSoundForMaterial(correction.magnitude * 7, wallMaterial);

		base.OnCollideWithWall(correction, trackAt, wallMaterial);
	}

	protected override void OnCollideWithVehicle(VehicleBase other) {
		Vector3 correction = transform.position - other.transform.position;

		// Each car is treated as a sphere of radius 0.8, so they overlap when their centres are
		// closer than 1.6; at a distance of 1.0 this car is pushed 0.6 away from the other.
		float minDist = 0.8f; //collider size;
		float dist = correction.magnitude;

		if (dist < minDist * 2) {
			float overlap = minDist * 2 - dist;
			Vector3 c = correction.normalized * overlap;

			transform.Translate(c, Space.World);

			Vector3 v = transform.forward * forwardVelocity;
			v += c;
			
			forwardVelocity = Vector3.Dot(v, transform.forward);

			// The base handler runs only when the cars overlap.
			base.OnCollideWithVehicle(other);
		}
	}
	#endregion

	#region overrides
	public override void ReDrop(Vector3 pos, Vector3 forward) {
		transform.position = pos;
		transform.forward = forward;
		// Clearing the motion makes the car restart from rest at the drop point.
		rotationVelocity = 0f;
		forwardVelocity = 0f;
		velocity = Vector3.zero;

		base.ReDrop(pos, forward);
	}

	public override void ApplyBoost() {

	
	}

	public override void ApplyMechanicalFailure() {
		// Throttle drops to a random multiplier between 0 and 0.75, and mechFailureSteeringAngle
		// moves a fraction DeltaTime * 10 of the way toward a random offset between -0.5 and 0.5.
		mechFailureThrottle = UnityEngine.Random.Range(0f, 0.75f);
		mechFailureSteeringAngle = Mathf.Lerp(mechFailureSteeringAngle, UnityEngine.Random.Range(-0.5f, 0.5f), RaceManager.DeltaTime * 10);
	}
	#endregion
}

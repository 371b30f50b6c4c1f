/*
 * Simulates a four-wheeled, rear-driven vehicle on a Rigidbody, with four VehicleWheel objects
 * addressed through WheelIndex. Start finds the telemetry, engine and rigidbody and then builds
 * the wheels. Each FixedUpdate applies planar drag and turns smoothed acceleration into a
 * g-loading for the wheels. It combines drive, brake and friction torque, then either damps the
 * body at low speed or applies tyre forces. The rear axle speed is then fed back into the engine
 * RPM, closing a loop with the engine's torque curve. Each step ends by snapping the body to the
 * track ground plane, while Update refreshes ground normals and skid effects.
 */
using UnityEngine;
using BrameRel.RaceTrack;

/// <summary>
/// Vehicle dynamics simulator
/// </summary>
public class VehicleDynamics : VehicleBase {

	// grip at varying shear coefficient
	public AnimationCurve frontLateralGrip;
	public AnimationCurve rearLateralGrip;
	/// <summary>
	/// Only the rear wheels get a longitudinal curve and force; the front wheels are built with a
	/// zero longitudinal force and no curve.
	/// </summary>
	public AnimationCurve rearLongitudinalGrip;
	
	/// <summary>
	/// When above zero, FixedUpdate adds yaw torque equal to steering angle times this value, but
	/// only in the normal-speed branch.
	/// </summary>
	public float magicSteeringForce = 0;

	/// <summary>
	/// The air drag coefficient.
	/// Scaled by the lower of the catch-up and drafting air resistance multipliers.
	/// </summary>
	public float airDragCoefficient = 0.1f;

	/// <summary>
	/// The rolling resistance coefficient (i.e. friction force applied by the surface to the tyre)
	/// </summary>
	public float rollingResistanceCoefficient = 12.8f;
	/// <summary>
	/// The rolling resistance force (braking force)
	/// </summary>
	public float rollingResistanceForce = 200;
	/// <summary>
	/// Applied against the sign of the rear right wheel's spin while the brake button is held.
	/// </summary>
	public float maxBrakeTorque = 400;
	/// <summary>
	/// Used only when above 1: speed clamped to 0..this value and normalised picks the steering
	/// lock factor from speedToSteeringLock, so with 20 and a speed of 10 the curve is read at 0.5.
	/// </summary>
	public float maxSpeedForSteer;
	public AnimationCurve speedToSteeringLock;

	/// <summary>
	/// Weight of the signed square of the body's sideways slip added to the steering angle.
	/// </summary>
	[Range(0, 1)]
	public float autoCounterSteer = 0.0f;

	/// <summary>
	/// These maximum grip forces are handed to each wheel's constructor in CreateWheels.
	/// </summary>
	public float frontMaxLateralGripForce = 500;
	public float rearMaxLateralGripForce = 500;
	public float rearMaxLongitudinalGripForce = 500;

	/// <summary>
	/// Per-axis scale for the negated, clamped, smoothed local acceleration passed to the wheels;
	/// the default zeroes the vertical axis.
	/// </summary>
	public Vector3 wheelGLoadingEffectScale = new Vector3(0.2f, 0, 1);

	/// <summary>
	/// Limit on the dot product of the body's right vector with its travel direction; above it, a
	/// fixed yaw torque of 1500 is added.
	/// </summary>
	public float antiSpinMax = 0.5f;

	/// <summary>
	/// Below this speed tyre forces are skipped and the body is damped instead; the throttle value
	/// scales the forward push applied there.
	/// </summary>
	public float antiJitterMaxSpeed = 1.8f;
	public float antiJitterThrottle = 25.0f;
	/// <summary>
	/// When true, ResolveTrackCollision snaps to ride height every step even when the body is above
	/// it.
	/// </summary>
	public bool stickToGround = false;

	public bool showSteeringVector = false;

	private VehicleEngine engine = null;

	/// <summary>
	/// Seconds of start boost left, set to 2 by OnRaceBegin and counted down in FixedUpdate.
	/// </summary>
	private float startBoostTime = 0;
	private float startBoostAmountPerSecond = 0;

	private Rigidbody rigidBody;

	private VehicleWheel[] wheels;

	private VehicleTelemetry telemetry;

	/// <summary>
	/// Velocity from the previous physics step, used to work out the per-step velocity change.
	/// </summary>
	private Vector3 lastVelocity;
	
	public enum WheelIndex : int {
		FrontLeft = 0,
		FrontRight = 1,
		RearLeft = 2,
		RearRight = 3,
		/// <summary>
		/// Count is the number of wheels and sizes the wheel array.
		/// </summary>
		Count
	}

	public VehicleEngine Engine {
		get {
			return engine;
		}
	}

	public override float RPM {
		get {
			return engine.RPM;
		}
	}

	public float DriveForce {
		get {
			// Half the rear diameter is the radius, so this gives torque converted to force at the
			// tyre contact.
			return engine.DriveTorque / (properties.rearTyreDiameter * 0.5f);
		}
	}

	public override Vector3 Velocity {
		get {
			return rigidBody.velocity;
		}
	}

	/// <summary>
	/// Plain mean of the wheels' last ground normals without renormalising, so it is shorter than 1
	/// when the normals differ.
	/// </summary>
	public Vector3 AverageGroundNormal {
		get {
			Vector3 normalSum = Vector3.zero;
			foreach (VehicleWheel wheel in wheels) {
				normalSum += wheel.LastGroundNormal;
			}
			return normalSum / wheels.Length;
		}
	}

	[ContextMenu("Mirror Grip Curves")]
	private void MirrorGripCurves() {
		// Start calls this before CreateWheels, so the curves are mirrored before they are handed
		// to the wheels.
		CurveUtils.MirrorXY(frontLateralGrip);
		CurveUtils.MirrorXY(rearLateralGrip);
		CurveUtils.MirrorXY(rearLongitudinalGrip);
	}

	protected override void Start() {

		MirrorGripCurves();

		telemetry = GetComponent<VehicleTelemetry>();
		engine = GetComponentInChildren<VehicleEngine>();

		rigidBody = GetComponent<Rigidbody>();

		// Must follow the rigidbody and telemetry lookups, because the wheels take the rigidbody
		// and CreateWheels fills telemetry.wheels.
		CreateWheels();

		if (telemetry != null) {
			telemetry.sourceVehicle = this;
		}

		lastVelocity = Vector3.zero;

		base.Start();
	}

	protected override void Update() {
		var plane = TrackCollider.GenerateGroundPlaneForVehicle(transform.position);
		foreach (var wheel in wheels) {
			wheel.UpdateGroundNormal(plane);
		}

		// skid sound only if going fast enough
		if (engine.engineSound != null) {
			// attach skid sound to one of the back wheels
			var leftWheel = wheels[(int)WheelIndex.RearLeft];
			var rightWheel = wheels[(int)WheelIndex.RearRight];

			// Skid volume is the sum of both rear slips over 1.5, so slips of 0.6 and 0.9 give
			// 1.0; it is zero below 2 m/s or with no wheel grounded.
			if (rigidBody.velocity.magnitude > 2 && IsOnGround()) {
				engine.engineSound.Skid = (leftWheel.SmoothedTotalSlip + rightWheel.SmoothedTotalSlip) / 1.5f;
			} else {
				engine.engineSound.Skid = 0;
			}
		}

		// Skid emitters update whether or not an engine sound exists.
		wheels[(int)WheelIndex.RearLeft].UpdateSkidEmitter();
		wheels[(int)WheelIndex.RearRight].UpdateSkidEmitter();

		base.Update();
	}

	public override void ReDrop(Vector3 pos, Vector3 forward) {
		var leftWheel = wheels[(int)WheelIndex.RearLeft];
		var rightWheel = wheels[(int)WheelIndex.RearRight];
		rigidBody.MovePosition(pos);
		transform.forward = forward;
		leftWheel.AngularVelocity = 0;
		rightWheel.AngularVelocity = 0;
		// Zeroing the rear wheel spin sets the engine to its idle RPM, because
		// SetWheelRotationRate clamps at idleRPM.
		engine.SetWheelRotationRate(0);
		rigidBody.velocity = Vector3.zero;
		base.ReDrop(pos, forward);
	}

	/// <summary>
	/// True if any single wheel touches the ground.
	/// </summary>
	public bool IsOnGround() {
		foreach (var wheel in wheels) {
			if (wheel.IsOnGround) {
				return true;
			}
		}
		return false;
	}

	protected void FixedUpdate() {

		float deltaTime = RaceManager.FixedDeltaTime;

		var trackSurface = TrackCollider.trackSurface;

		float dragMultiplier = trackSurface.dragMultiplier;

		var velocity = rigidBody.velocity;
		var planarVelocity = new Vector3(velocity.x, 0, velocity.z);
		// Magnitude times vector makes drag grow with speed squared: speed 10 and coefficient 0.1
		// give 10 units before the smaller of the two multipliers.
		var airResistForce = -airDragCoefficient * planarVelocity.magnitude * planarVelocity
			* Mathf.Min(airResistanceMultiplierCatchup, airResistanceMultiplierDrafting);

		// Rolling resistance is linear in planar speed and scaled by the surface drag multiplier.
		var rollingResistForce = -rollingResistanceCoefficient * dragMultiplier * planarVelocity;

		// Scaled by 60 times the step, so the factor is 1 at a 1/60 s step.
		rigidBody.AddForce((airResistForce + rollingResistForce) * 60 * deltaTime);

		Speed = planarVelocity.magnitude;

		// The velocity change is taken in local space so the g-loading lines up with the wheel
		// axes.
		Vector3 deltaVelocity = transform.InverseTransformDirection(rigidBody.velocity - lastVelocity);

		// Exponential smoothing: three parts old value to one part new change.
		lastAcceleration = (lastAcceleration * 3 + deltaVelocity) / 4;

		lastVelocity = rigidBody.velocity;

		// Clamped to length 1 and negated so the load points against the acceleration.
		Vector3 gLoading = -Vector3.ClampMagnitude(lastAcceleration, 1);
		gLoading.Scale(wheelGLoadingEffectScale);

		var wheelRR = wheels[(int)WheelIndex.RearRight];

		// Mathf.Sign returns 1 for zero, so at rest the brake torque comes out negative.
		float sign = Mathf.Sign(wheelRR.AngularVelocity);

		float driveTorque = engine.DriveTorque;

		float wheelBrakeTorqueInput = (PlayerInput.BrakeButton) ? 1 : 0;
		float wheelBrakeTorque = wheelBrakeTorqueInput * -sign * maxBrakeTorque;

		// Friction torque applies only while coasting, with drive torque magnitude at most 1.
		float frictionTorque = 
			(Mathf.Abs(driveTorque) > 1.0f) ? 
			0 : 
			-rollingResistanceForce * dragMultiplier * wheelRR.AngularVelocity * properties.rearTyreDiameter;

		float torque = driveTorque + wheelBrakeTorque + frictionTorque;

		float frictionMultiplier = trackSurface.frictionMultiplier;

		// Low-speed branch: velocities shrink by 0.9 per step, or 0.5 below 0.1 m/s; steering
		// becomes a direct yaw torque and tyre forces are skipped.
		if (Speed < antiJitterMaxSpeed) {
			float decelFactor = 0.9f;

			if (Speed < 0.1f) {
				decelFactor = 0.5f;
			}
			rigidBody.angularVelocity *= decelFactor;
			rigidBody.velocity *= decelFactor;

			rigidBody.AddTorque(0, Speed * GetSteeringAngle() * 60, 0);
			if (torque > 0) {
				rigidBody.AddRelativeForce(Vector3.forward * torque * antiJitterThrottle);
			}
		} else {


			// Front wheels steer but get no drive torque.
			wheels[(int)WheelIndex.FrontLeft].ApplyTyreForces(GetSteeringAngleLeft(), 0, gLoading, frictionMultiplier, deltaTime);	
			wheels[(int)WheelIndex.FrontRight].ApplyTyreForces(GetSteeringAngleRight(), 0, gLoading, frictionMultiplier, deltaTime);

			// rear wheel drive
			wheels[(int)WheelIndex.RearLeft].ApplyTyreForces(0, torque/2, gLoading, frictionMultiplier, deltaTime);	
			// The rear wheels split the summed torque evenly.
			wheels[(int)WheelIndex.RearRight].ApplyTyreForces(0, torque/2, gLoading, frictionMultiplier, deltaTime);

			if (magicSteeringForce > 0) {
				rigidBody.AddTorque(0, GetSteeringAngle() * magicSteeringForce, 0);
			}

			// Below speed 3 the travel direction is unreliable, so the anti-spin yaw push is
			// skipped there.
			if (Speed > 3 && antiSpinMax > 0) {
				var planeVelocity = rigidBody.velocity;
				planeVelocity.y = 0;
				var direction = planeVelocity.normalized;

				float divergence = Vector3.Dot(transform.right, direction);

				float absDivergence = Mathf.Abs(divergence);

				if (absDivergence > antiSpinMax) {
					float torqueCorrectionForce = 1500;
					float torqueCorrection = Mathf.Sign(divergence) * torqueCorrectionForce;
					rigidBody.AddTorque(0, torqueCorrection, 0);
				}
			}
		}
		

		// disable wheel spin to ground if accel button not pressed
		float wheelSpinDamping = trackSurface.wheelSpinDamping;
		
		// With the throttle near zero, damping is raised to at least 4, pulling wheel spin toward
		// ground speed faster.
		if (Mathf.Abs(engine.ThrottlePosition) < 0.1f && wheelSpinDamping < 4) {
			wheelSpinDamping = 4;
		}
		
		// The blend rate is step times damping: 0.02 s times 4 gives 0.08.
		ApplyRearAxleInertia(deltaTime * wheelSpinDamping);

		if (startBoostTime > 0) {
			if (PlayerInput.AccelButton > 0) {
				// Boost force applies only while accelerating, but the timer counts down either
				// way.
				rigidBody.AddForce(transform.forward * startBoostAmountPerSecond * Time.fixedDeltaTime);
			}
			startBoostTime -= Time.fixedDeltaTime;
		}

		// Runs last so the ground snap sees this step's forces.
		ResolveTrackCollision();

	}

	/// <summary>
	/// Locks both rear wheels to their average spin, then blends it toward the contact speed
	/// divided by tyre diameter. Mathf.Lerp clamps the rate to 0..1, so a rate of 1 or more
	/// replaces it outright. The result also sets engine RPM.
	/// </summary>
	private void ApplyRearAxleInertia(float blendRate) {
		var leftWheel = wheels[(int)WheelIndex.RearLeft];
		var rightWheel = wheels[(int)WheelIndex.RearRight];

		float newAngularVelocity = (leftWheel.AngularVelocity + rightWheel.AngularVelocity) / 2;

		if (blendRate > 0) {
			float avgContactSpeed = (leftWheel.LastContactSpeed + rightWheel.LastContactSpeed) / 2;
			float inertiaAngVelocity = avgContactSpeed / properties.rearTyreDiameter;

			newAngularVelocity = Mathf.Lerp(newAngularVelocity, inertiaAngVelocity, blendRate);
		}

		leftWheel.AngularVelocity = newAngularVelocity;
		rightWheel.AngularVelocity = newAngularVelocity;

		engine.SetWheelRotationRate(newAngularVelocity);
	}

	/// <summary>
	/// With no input it returns 0, skipping failure offset and counter-steer. Otherwise: scale by
	/// the speed-dependent lock, add the failure offset, add the counter-steer term and clamp to
	/// plus or minus 0.75.
	/// </summary>
	protected override float GetSteeringAngle() {
		if (playerInput == null) {
			return 0;
		}
		float steeringAngle = PlayerInput.SteeringAngle;

		// scale steering angle by input speed

		if (maxSpeedForSteer > 1) {
			float speed = Mathf.Clamp(Speed, 0, maxSpeedForSteer) / maxSpeedForSteer;
			steeringAngle *= speedToSteeringLock.Evaluate(speed);
		}
		
		// apply mechanical failure offset

		steeringAngle += mechFailureSteeringAngle;

		// counter-steering

		var velocity = rigidBody.velocity;
		var direction = velocity.normalized;
		// y is zeroed after normalising, so on slopes the direction is shorter than 1.
		direction.y = 0;

		float maxSteer = 0.75f;

		float dot = Vector3.Dot(transform.right, direction); 
		// Keeps the sign but squares the size: a sideways component of 0.5 adds 0.25 times
		// autoCounterSteer.
		dot = Mathf.Abs(dot) * Mathf.Abs(dot) * Mathf.Sign(dot);

		steeringAngle += autoCounterSteer * dot;

		steeringAngle = Mathf.Clamp(steeringAngle, -maxSteer, maxSteer);

		return steeringAngle;
	}

	public override void OnRaceBegin(float startingBoost) {
		if (startingBoost > 0) {
			// Boost lasts 2 seconds at the given force per second.
			startBoostTime = 2;
			startBoostAmountPerSecond = startingBoost;
		}
		base.OnRaceBegin(startingBoost);
	}

	public override void ApplyBoost() {
		// A fixed forward force scaled by the frame time, applied once per call.
		rigidBody.AddForce(transform.forward * 1.5e5f * RaceManager.DeltaTime);
	}

	public override void ApplyMechanicalFailure() {
		// Sets a random throttle in -1..0.75 and eases the steering offset toward a random target
		// at a rate of frame time times 10.
		engine.ThrottlePosition = Random.Range(-1.0f, 0.75f);
		mechFailureSteeringAngle = Mathf.Lerp(
			mechFailureSteeringAngle, Random.Range(-0.5f, 0.5f),
			RaceManager.DeltaTime * 10.0f);
	}

	public override void ApplyDriveOnRails() {
		Vector3 deltaPos, vectorAlongForward;
		// Only when the rail check returns true: move by the correction and turn forward to the
		// track direction. Velocity along the correction is opposed at 100 times.
		if (TrackCollider.KeepWithinTrackRails(3, out deltaPos, out vectorAlongForward)) {
			rigidBody.MovePosition(transform.position + deltaPos);

			var rotation = Quaternion.FromToRotation(transform.forward, vectorAlongForward) * rigidBody.rotation;
			rigidBody.MoveRotation(rotation);

			var dir = deltaPos.normalized;
			var oppForce = -dir * Vector3.Dot(dir, rigidBody.velocity);
			rigidBody.AddForce(oppForce * 100.0f, ForceMode.Force);
		}
	}

	/// <summary>
	/// Positions are halved dimensions: left wheels at negative x, front at positive z, rear at
	/// negative z.
	/// </summary>
	private void CreateWheels() {

		// initialise wheels

		float wheelbase = properties.wheelbase / 2;
		float frontTrack = properties.frontTrack / 2;
		float rearTrack = properties.rearTrack / 2;

		wheels = new VehicleWheel[(int)WheelIndex.Count];

		wheels[(int)WheelIndex.FrontLeft] = new VehicleWheel(
			transform, rigidBody, 
			properties.rideHeight, -frontTrack, wheelbase, 
			properties.frontTyreWidth, properties.frontTyreDiameter, false, 0.0f, 
			frontMaxLateralGripForce, frontLateralGrip, 0);

		wheels[(int)WheelIndex.FrontRight] = new VehicleWheel(
			transform, rigidBody, 
			properties.rideHeight, frontTrack, wheelbase,
			properties.frontTyreWidth, properties.frontTyreDiameter, false, 0.0f, 
			frontMaxLateralGripForce, frontLateralGrip, 0);

		wheels[(int)WheelIndex.RearLeft] = new VehicleWheel(
			transform, rigidBody, 
			properties.rideHeight, -rearTrack, -wheelbase, 
			properties.rearTyreWidth, properties.rearTyreDiameter, true, 0.75f, 
			rearMaxLateralGripForce, rearLateralGrip, rearMaxLongitudinalGripForce, rearLongitudinalGrip);

		wheels[(int)WheelIndex.RearRight] = new VehicleWheel(
			transform, rigidBody, 
			properties.rideHeight, rearTrack, -wheelbase,
			properties.rearTyreWidth, properties.rearTyreDiameter, true, 0.75f, 
			rearMaxLateralGripForce, rearLateralGrip, rearMaxLongitudinalGripForce, rearLongitudinalGrip);

		// Telemetry entries mirror the wheel order and only exist when a telemetry component was
		// found.
		if (telemetry != null) {
			telemetry.wheels = new VehicleTelemetry.WheelTelemetry[] {
				new VehicleTelemetry.WheelTelemetry("Front Left", wheels[(int)WheelIndex.FrontLeft], 10, 10),
				new VehicleTelemetry.WheelTelemetry("Front Right", wheels[(int)WheelIndex.FrontRight], 200, 10),
				
				new VehicleTelemetry.WheelTelemetry("Rear Left", wheels[(int)WheelIndex.RearLeft], 10, 290),
				new VehicleTelemetry.WheelTelemetry("Rear Right", wheels[(int)WheelIndex.RearRight], 200, 290)
			};
		}
	}

	/// <summary>
	/// Casts along the body's down axis to the track plane. When below ride height, or always with
	/// stickToGround, it lifts by the shortfall and removes velocity along the normal: ride height
	/// 0.2 and distance 0.15 lift 0.05. Then up is turned to the normal.
	/// </summary>
	private void ResolveTrackCollision() {
		var plane = TrackCollider.groundPlane;
		float dist;

		var normal = plane.normal;
		plane.Raycast(new Ray(transform.position, -transform.up), out dist);
		
		if (float.IsNaN(dist)) {
			Debug.Log("dist is NaN. Overriding to 0.1960767");
			dist = 0.1960767f;
		} 

		if (dist < properties.rideHeight || stickToGround) {
			float heightToFloor = properties.rideHeight - dist;
			rigidBody.MovePosition(rigidBody.position + plane.normal * heightToFloor);
			rigidBody.velocity -= plane.normal * Vector3.Dot(rigidBody.velocity, plane.normal);
		} else if (dist > 1) {
			// More than 1 above the plane, the target up is halfway between current and world up.
			normal = Vector3.Lerp(transform.up, Vector3.up, 0.5f);
		}
	
		var rotation = Quaternion.FromToRotation(transform.up, normal) * rigidBody.rotation;
		rigidBody.MoveRotation(rotation);
	}

	public override void OnCollideWithWall(Vector3 correction, Vector3 trackAt, TrackMaterial wallMaterial) {

		// Rear wheel spin is blended halfway toward contact speed on each wall hit.
		ApplyRearAxleInertia(0.5f);

		rigidBody.MovePosition(transform.position + correction);

		float orientation = Vector3.Dot(transform.forward, trackAt);

		// The impact is 100 plus up to 500, depending on angle to the track direction. Orientation
		// 1 gives 100, 0 gives 600, -1 gives 600 and 0.5 gives 350.
		float impact = (orientation > 0) ? 
			100 + ((1-orientation) * 500) :
			100 + (orientation * -500);

		float scrapeshake = 80;

		// The force is applied ahead of centre, farther when facing along the track, producing a
		// turning moment.
		float forceAppEx = orientation > 0 ? 0.5f : 0.2f;

		var correctionNormal = correction.normalized;
		var opposingForce = -correctionNormal * Vector3.Dot(correctionNormal, rigidBody.velocity);
		
		rigidBody.AddForceAtPosition(opposingForce * scrapeshake + trackAt * impact, 
			transform.position + transform.forward * forceAppEx + trackAt * forceAppEx, ForceMode.Force);

		PlayRandomImpactSoundForMaterial(correction.magnitude * 7, wallMaterial);

		base.OnCollideWithWall(correction, trackAt, wallMaterial);
	}

	/// <summary>
	/// Pushes apart only within 1.6 m, with force (1.6 minus distance) times 500; at 1.0 m that is
	/// 300. The base handler runs only on overlap.
	/// </summary>
	protected override void OnCollideWithVehicle(VehicleBase other) {
		
		Vector3 posDiff = transform.position - other.transform.position;

		float collisionDistance = 0.8f;
		float mag = posDiff.magnitude;

		if (mag < collisionDistance * 2) {
			float scale = (collisionDistance * 2 - mag);
			Vector3 correction = posDiff.normalized * scale;

			rigidBody.AddForce(correction * 500, ForceMode.Force);

			PlayRandomVehicleImpactSound(correction.magnitude * 7, transform.position);

			base.OnCollideWithVehicle(other);
		}
	}

	protected void OnDrawGizmos() {
		if (wheels == null) {
			// Builds wheels lazily so gizmos can draw before Start has run.
			CreateWheels();
		}
		wheels[(int)WheelIndex.FrontLeft].DrawWheelGizmo(GetSteeringAngleLeft(), transform.up, showSteeringVector, false);
		wheels[(int)WheelIndex.FrontRight].DrawWheelGizmo(GetSteeringAngleRight(), transform.up, showSteeringVector, false);
		wheels[(int)WheelIndex.RearLeft].DrawWheelGizmo(0, transform.up, showSteeringVector, false);
		wheels[(int)WheelIndex.RearRight].DrawWheelGizmo(0, transform.up, showSteeringVector, false);

		Gizmos.color = Color.cyan;
		foreach (var wheel in wheels) {
			Gizmos.DrawLine(
				wheel.LastWheelCentre, 
				wheel.LastWheelCentre + transform.forward);
		}
	}
}

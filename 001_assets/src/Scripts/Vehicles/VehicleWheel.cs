using UnityEngine;
using BrameRel.Racing;

//Physics and control for a single vehicle wheel. Designed for driving on flat and roughly flat surfaces rather than realistic modeling of complex suspension problems.
//
//The wheel simulates its suspension internally. It must read the world to find the ground surface.
//This Vehicle will also check wheel data to safely calculate surface forces in the presence of extreme slopes and jumps.
public class VehicleWheel {
	private const float TwoPI = Mathf.PI * 2;

	private Transform attachedTransform;
	private Rigidbody attachedRigidBody;

	//A forward motion curve of amount of pavement (ground) grip and a sideways motion curve
	private AnimationCurve lateralGrip;
	private AnimationCurve longitudinalGrip;

	private Vector3 relativePos; //local position for locating the wheel on the car and casting to the road
	private Vector3 relativeForcePos; //local position for applying forces to the car

	private float tyreWidth;
	private float tyreDiameter;
	private bool drivenWheel;

	private Vector3 lastVelocity;

	private float inertia; //moment of inertia of fully assembled wheel including tyre = 0.9(mass of tyre rubber+mass of rim)*(tyreRadius^2)
	private float angularAcceleration; //radians per second per second 
	private float angularVelocity; //radians per second
	private float rotationAngle;

	private float maxLateralGripForce, maxLongitudinalGripForce;

	private float smoothedLateralSlip, smoothedLongitudinalSlip;

	private int skidEmitterID;

	//Exposed properties
	public Vector3 LastGroundNormal { get; private set; }
	public Vector3 LastGroundPos { get; private set; }
	public Vector3 LastLocalVelocity { get; private set; }
	public Vector3 LastOutputForce { get; private set; }
	public Vector3 LastWheelCentre { get; private set; }

	public float LastContactSpeed { get; private set; }
	public float LastLateralSlip { get; private set; }
	public float LastLongitudinalSlip { get; private set; }
	public float LastWeightMultiplier { get; private set; }

	public float AngularVelocity { get { return angularVelocity; } set { angularVelocity = value; } }

	public float SmoothedTotalSlip { get { return Mathf.Abs(smoothedLateralSlip) + Mathf.Abs(smoothedLongitudinalSlip); } }

	public AnimationCurve LateralGripCurve { get { return lateralGrip; } }
	public AnimationCurve LongitudinalGripCurve { get { return longitudinalGrip; } }

	public bool IsOnGround { get; private set; }

	public float RotationAngle {
		get { return rotationAngle; }
		set { 
			rotationAngle = value;
			// This wraps by at most one turn per set. Steps must stay under 2π to keep the angle
			// within [0, 2π].
			if (rotationAngle > TwoPI) rotationAngle -= TwoPI;
			else if (rotationAngle < 0) rotationAngle += TwoPI;
		}
	}

	/// <summary>
	/// The rigidbody's object must have a BoxCollider, because its centre height sets where forces
	/// are applied. relativePos puts the wheel centre half a diameter above the ride height point.
	/// </summary>
	public VehicleWheel(Transform parent, Rigidbody rigidBody, float rideHeight, float relativeX, float relativeZ, float width, float diameter, bool driven, float inertia, float maxLateralGrip, AnimationCurve lateralGrip, float maxLongitudinalGrip, AnimationCurve longitudinalGrip = null) {
		attachedTransform = parent;
		attachedRigidBody = rigidBody;
			
		relativePos = new Vector3(relativeX, -rideHeight + diameter / 2, relativeZ);
		relativeForcePos = new Vector3(relativeX, rigidBody.transform.GetComponent<BoxCollider>().center.y, relativeZ);
		tyreWidth = width;
		tyreDiameter = diameter;
		drivenWheel = driven;

		this.lateralGrip = lateralGrip;
		this.longitudinalGrip = longitudinalGrip;
		this.inertia = inertia;
		this.maxLateralGripForce = maxLateralGrip;
		this.maxLongitudinalGripForce = maxLongitudinalGrip;

		angularAcceleration = 0;
		angularVelocity = 0;
				
		if (drivenWheel) {
			//Get an ID from the Skid Mark System to use the singleton instead of trying to script each wheel. 
			//This allows the skid mark to continue fading out after the wheel is destroyed. And it needs to be destroyed after every race.
			//It may also retain the skid mark if the player switches to another vehicle.
			skidEmitterID = SkidMarkSystem.GetUniqueEmitterID();
		} else {
			// Non-driven wheels get no ID from the skid system, so -1 is stored.
			skidEmitterID = -1;
		}
	}
		
	//Use this only when tyres are grounded. Output force is clamped to the maximum sideways force.
	public void ApplyTyreForces(float steerAngle, float driveTorque, 
	                            Vector3 weightDistributon, float surfaceFriction, float dt) {   			
				
		if (IsOnGround) {
			Vector3 outputForce = Vector3.zero;

			Vector3 localContactPoint = this.attachedTransform.TransformPoint(relativeForcePos);
			Vector3 wheelForward = new Vector3(Mathf.Sin(steerAngle), 0, Mathf.Cos(steerAngle));
			Vector3 normWheelForward = attachedTransform.TransformDirection(wheelForward);
			Vector3 normWheelSide = Vector3.Cross(attachedTransform.up, normWheelForward);
			Vector3 localVelocity = attachedRigidBody.GetPointVelocity(localContactPoint);
			// Example: relativeForcePos (0.8, 0.3, 1.2) and weightDistributon (0, 0, 0.25) give 1
			// + 0.3 = 1.3. That scales this wheel's grip limits by 1.3.
			float currentWeightMultiplier = 1 + Vector3.Dot(relativeForcePos, weightDistributon);

			//Sliding Forces
			//------------------
			
			//Calculate side slip angle:
			//		tangent(kappa) = q/p
			//q = tyre velocity orthogonal to the carcass
			//p = tyre velocity parallel to the carcass
			//kappa = slip angle
			
			//Calculate local velocity
			Vector2 tyreVelocity;
			tyreVelocity.x = Vector3.Dot(normWheelSide, localVelocity);
			
			//Simulate tyre spin which is sucked to the direction dictated by the wheel's angular velocity.
			//In reality, the tyre simply fights to stay pointing forwards.
			tyreVelocity.y = Vector3.Dot(localVelocity, normWheelForward);
						
			Vector2 slip;
			// The 0.5 floor keeps slip finite near standstill. For example, 0.2 sideways at a
			// total speed of 0.1 gives 0.2 / 0.5 = 0.4.
			slip.x = tyreVelocity.x / Mathf.Max(localVelocity.magnitude, 0.5f);
			// Example: 20 rad/s with diameter 0.6 gives 12, so at a forward speed of 10 the slip
			// is (12 - 10) / 10 = 0.2. Below 8 the divisor stays 8.
			slip.y = (angularVelocity * tyreDiameter - tyreVelocity.y) / Mathf.Max(Mathf.Abs(tyreVelocity.y), 8.0f);
			
			//Get sideways drag forces: medium pressure for cornering while sticking to the ground
			float maxSidewaysForce = maxLateralGripForce * currentWeightMultiplier * surfaceFriction;
			float sidewaysForce = lateralGrip.Evaluate(slip.x) * maxSidewaysForce;
			
			outputForce += -normWheelSide * sidewaysForce;
			
			//Driving Wheels:
			//-------------------
			if (drivenWheel) {
				// Driven wheels need a non-null longitudinalGrip, since the constructor defaults
				// it to null.
				float forwardForce = longitudinalGrip.Evaluate(-slip.y) * maxLongitudinalGripForce * currentWeightMultiplier * surfaceFriction;
				
				// The same grip force acts back on the wheel through the radius and is added to
				// the torque that spins it.
				float resultingTorque = forwardForce * (tyreDiameter / 2);
				driveTorque += resultingTorque;
				
				outputForce += normWheelForward * -forwardForce;
				
				//Physics of the wheel
				angularAcceleration = driveTorque / inertia;
				// Driven wheels need a non-zero inertia here.
				angularVelocity += angularAcceleration * dt;
			} else {
				//Freewheeling
				angularVelocity = LastContactSpeed / tyreDiameter;
			}
			
			//By limiting the combined retarding force, 
			//the chances of making wild velocity changes due to weird slip angles are reduced.
			outputForce = Vector3.ClampMagnitude(outputForce, maxSidewaysForce);
			
			//Apply counter-acting forces to the rigidbody
			attachedRigidBody.AddForceAtPosition(outputForce, localContactPoint);
			
			//Prepare for next frame
			LastLateralSlip = slip.x;
			LastLongitudinalSlip = slip.y;
			
			// The next call's freewheel spin reads this value.
			LastContactSpeed = tyreVelocity.y;
			LastWeightMultiplier = currentWeightMultiplier;
			LastLocalVelocity = localVelocity;
			LastOutputForce = outputForce;
			LastWheelCentre = localContactPoint;
			
		} else {
			//Clear ground based calculations from previous frame
			LastWeightMultiplier = 0;
			LastLateralSlip = 0;
			LastLongitudinalSlip = 0;
			LastContactSpeed = 0;
		}
		
		//The tyre carcass is always visible even when airborne
		RotationAngle += angularVelocity * dt;
	}
	
	//Find ground plane. Should call after apply physics
	public void UpdateGroundNormal() {
		Vector3 localContactPoint = attachedTransform.TransformPoint(relativePos);
		RaycastHit hit;
		float maxDistance = 20;
		// The ray starts 1 unit above the wheel centre, so hit.distance - 1 is the drop from the
		// centre to the ground. Only colliders on the "Ground" layer count. With no hit within 20
		// units, the wheel reports airborne and the last ground values are kept.
		if (Physics.Raycast(localContactPoint + Vector3.up, Vector3.down, out hit, maxDistance, 1 << LayerMask.NameToLayer("Ground"))) {
			LastGroundNormal = hit.normal;
			LastGroundPos = hit.point;
			// Example: with diameter 0.6, the wheel is grounded when the hit is within 1 + 0.3 +
			// 0.1 = 1.4 of the ray origin.
			IsOnGround = hit.distance - 1 < tyreDiameter / 2 + 0.1f;
		} else {
			IsOnGround = false;
		}
	}
	
	//Use a pre-calculated ground plane.
	public void UpdateGroundNormal(Plane groundPlane) {
		Vector3 localContactPoint = attachedTransform.TransformPoint(relativePos);
		Ray ray = new Ray(localContactPoint + Vector3.up, Vector3.down);
		float distanceToPlane;
		// If the plane is not hit, IsOnGround and the ground values keep whatever they held
		// before.
		if (groundPlane.Raycast(ray, out distanceToPlane)) {
			LastGroundNormal = groundPlane.normal;
			LastGroundPos = ray.origin + ray.direction * distanceToPlane;
			IsOnGround = distanceToPlane - 1 < tyreDiameter / 2 + 0.1f;
		}
	}
	
	public void UpdateSkidEmitter() {
		//Skid Mark System will keep track of shared skid mark data
		const float minimumSmoothSlipForSkid = 0.25f;
		
		// Smoothing advances only while grounded and with a skid system present. Airborne frames
		// freeze it.
		if (SkidMarkSystem.Instance != null && IsOnGround) {
			//Smooth traction force to eliminate unwanted marks from sudden static friction changes
			//Smoothing 3/4: (x*3+newvalue)/4
			smoothedLateralSlip = (smoothedLateralSlip * 3 + LastLateralSlip) / 4;
			smoothedLongitudinalSlip = (smoothedLongitudinalSlip * 3 + LastLongitudinalSlip) / 4;
			float totalSlip = Mathf.Abs(smoothedLateralSlip) + Mathf.Abs(smoothedLongitudinalSlip);
			if (totalSlip > minimumSmoothSlipForSkid) {				
				if (LastLocalVelocity.magnitude > 2) {
					// Only the slip above 0.25 is passed on, so marks start from zero strength.
					// Nothing is added at 2 units/s or slower.
					SkidMarkSystem.Instance.AddSkidPoint(skidEmitterID, LastGroundPos, LastGroundNormal, totalSlip - minimumSmoothSlipForSkid, tyreWidth);
				}
			}
		}
	}

	//Draws a representation of a single wheel including a vector representing the direction of the wheel force
	public void DrawWheelGizmo(float steerAngle, Vector3 up, bool showSteeringVector, bool showGripCurves) {
		Vector3 localContactPoint = attachedTransform.TransformPoint(relativePos);
		Vector3 wheelForward = new Vector3(Mathf.Sin(steerAngle), 0, Mathf.Cos(steerAngle));
		Vector3 normWheelForward = attachedTransform.TransformDirection(wheelForward);
		Vector3 normWheelSide = Vector3.Cross(Vector3.up, normWheelForward);
		float halfWidth = tyreWidth / 2;
		float radius = tyreDiameter / 2;
			
		Gizmos.color = Color.red;
		//Draw sphere approximation of wheel spin							
		DrawCircleGizmo(localContactPoint - normWheelSide * halfWidth, up, normWheelForward, radius);
		DrawCircleGizmo(localContactPoint + normWheelSide * halfWidth, up, normWheelForward, radius);
						
		// These are the two ends of a diameter at the current spin angle. The lines between them
		// show the wheel turning.
		Vector3 spotVector = up * radius * Mathf.Cos(RotationAngle) + normWheelForward * radius * Mathf.Sin(RotationAngle);
		Vector3 bottomVector = -up * radius * Mathf.Cos(RotationAngle) + normWheelForward * -radius * Mathf.Sin(RotationAngle);
				
		Gizmos.DrawLine(localContactPoint - normWheelSide * halfWidth + spotVector, localContactPoint - normWheelSide * halfWidth + bottomVector);
		Gizmos.DrawLine(localContactPoint + normWheelSide * halfWidth + spotVector, localContactPoint + normWheelSide * halfWidth + bottomVector);
		Gizmos.DrawLine(localContactPoint - normWheelSide * halfWidth + spotVector, localContactPoint + normWheelSide * halfWidth + spotVector);
		Gizmos.DrawLine(localContactPoint - normWheelSide * halfWidth + bottomVector, localContactPoint + normWheelSide * halfWidth + bottomVector);
			
		if (showSteeringVector) {
			Gizmos.color = Color.gray;
			Gizmos.DrawLine(localContactPoint - normWheelSide * 5, localContactPoint + normWheelSide * 5);
		}
		if (showGripCurves) {
			Gizmos.color = Color.gray;
			Gizmos.DrawLine(localContactPoint - Vector3.right * 1, localContactPoint + Vector3.right * 1);
			Gizmos.DrawLine(localContactPoint - Vector3.forward * 0.3f, localContactPoint + Vector3.forward * 0.3f);
			Gizmos.color = Color.white;
			Gizmos.DrawLine(localContactPoint + Vector3.right * LastLateralSlip - Vector3.forward * 0.3f, 
				localContactPoint + Vector3.right * LastLateralSlip + Vector3.forward * 0.3f);
		}
	}
		
	//Draw a circle gizmo in the YZ plane
	public static void DrawCircleGizmo(Vector3 position, Vector3 axis, float radius) {
		const int points = 32;
		float theta = 0;
		// There are points + 1 entries so the last one lands at about 2π, next to the first, and
		// the drawn loop closes.
		Vector3[] circle = new Vector3[points + 1];
		for (int i = 0; i <= points; i++) {
			// This uses the world Y and Z axes around position, not any object's rotation.
			circle[i] = new Vector3(0, radius * Mathf.Cos(theta), radius * Mathf.Sin(theta));
			theta += TwoPI / points;
		}
		for (int i = 0; i < points; i++) {
			Gizmos.DrawLine(position + circle[i], position + circle[i + 1]);
		}
	}
	
	//Draw a circle gizmo in an arbitrary plane
	public static void DrawCircleGizmo(Vector3 position, Vector3 up, Vector3 forward, float radius) {
		const int points = 32;
		float theta = 0;
		Vector3[] circle = new Vector3[points + 1];
		for (int i = 0; i <= points; i++) {
			circle[i] = up * radius * Mathf.Cos(theta) + forward * radius * Mathf.Sin(theta);
			theta += TwoPI / points;
		}
		for (int i = 0; i < points; i++) {
			Gizmos.DrawLine(position + circle[i], position + circle[i + 1]);
		}
	}
}

/*
 * Turns player input into a throttle position and drive torque, and tracks engine RPM. Update sets
 * the throttle each frame from accelerate, brake, neutral or idle creep, with a rev limiter, and
 * drives the exhaust particles and engine sound. VehicleDynamics reads DriveTorque and feeds wheel
 * spin back through SetWheelRotationRate, so RPM and the torque curve form a loop.
 * CreateParticleEmitter replaces the exhaust particles under a named child.
 */
using UnityEngine;
using BrameRel;

public class VehicleEngine : MonoBehaviour {

	public AnimationCurve torqueCurve;

	public float torqueMultiplier = 50.0f;
	public float gearRatio = 7;
	public float RPM;

	public float idleRPM = 800;
	public float maxRPM = 14000;

	/// <summary>
	/// Throttle used when neither accelerate, brake nor neutral is active, giving a slow forward
	/// crawl.
	/// </summary>
	public float idleCreep = 0.3f;

	private float throttlePosition;

	private ParticleSystem particles;

	/// <summary>
	/// Start sets this to 1; before Start it is 0, so DriveTorque is zero.
	/// </summary>
	public float turboMultiplier = 0;

	public EngineSoundSystem engineSound;
	
	private PlayerInput playerInput;
	
	public float ThrottlePosition {
		get {
			return throttlePosition;
		} set {
			throttlePosition = value;
		}
	}

	/// <summary>
	/// Lazily looks up input on this object only; Start also falls back to the parent.
	/// </summary>
	private PlayerInput PlayerInput {
		get {
			if (playerInput == null) {
				playerInput = GetComponent<PlayerInput>();
			}
			return playerInput;
		}
	}

	public float DriveTorque {
		get {
			// A negative throttle from brake or limiter yields negative torque.
			return GetCurrentTorque() * gearRatio * throttlePosition * turboMultiplier;
		}
	}

	public void SetWheelRotationRate(float wheelRotationRate) {
		// 9.549296 is 60 divided by 2π, converting rad/s to RPM: 10 rad/s times 7 gives about 668,
		// clamped up to 800 idle.
		RPM = Mathf.Clamp(wheelRotationRate * gearRatio * 9.549296f, idleRPM, maxRPM);
	}

	protected void Start() {
		playerInput = GetComponent<PlayerInput>();
		engineSound = GetComponent<EngineSoundSystem>();
		if (playerInput == null) {
			playerInput = GetComponentInParent<PlayerInput>();
		}
		throttlePosition = 0;
		turboMultiplier = 1;

		if (engineSound != null) {
			engineSound.Invoke("Play", 0f);
		}
	}

	protected void Update() {
		if (PlayerInput.AccelButton > 0) {
			if (RPM < maxRPM) {
				// Throttle ramps at 30 per second, capped at the accelerate amount.
				throttlePosition += 30 * RaceManager.DeltaTime;
				
				if (throttlePosition > PlayerInput.AccelButton) {
					throttlePosition = PlayerInput.AccelButton;
				}
			} else {
				// At or above maxRPM the throttle flips to -1 and a limiter pop plays.
				throttlePosition = -1;
				if (engineSound != null) {
					engineSound.PlayRevLimiterPop();
				}
			}
		} else {
			if (PlayerInput.BrakeButton) {
				throttlePosition = -1;
			} else if (PlayerInput.Neutral) {
				throttlePosition = 0;
			} else {
				throttlePosition = idleCreep;
			}
		}

		if (particles != null) {
			if (PlayerInput.AccelButton > 0) {
				if (!particles.isPlaying) {
					particles.Play();
				}
			} else {
				if (particles.isPlaying) {
					particles.Stop();
				}
			}
		}

		if (engineSound != null) {
			engineSound.RPM = RPM;
			engineSound.OnOffBlend = throttlePosition;
		}
	}

	private float GetCurrentTorque() {
		if (PlayerInput.Neutral) {
			return 0;
		}
		if (RPM < maxRPM) {
			// The curve is read in thousands of RPM.
			return torqueCurve.Evaluate(RPM/1000) * torqueMultiplier;
		} else {
			return 0;
		}
	}

	public void CreateParticleEmitter(string emitterPrefabName) {
		var emitter = transform.FindFirstChild("Exhaust_Emitter");
		if (emitter == null) {
			Debug.LogWarning("No \"Exhaust_Emitter\" locator (child) found for engine \"" + name + "\"!");
			return;
		}
		// clear existing particle children
		foreach (var child in emitter.GetComponentsInChildren<ParticleSystem>()) {
			if (child != null && child.gameObject != null) {
				GameObject.DestroyImmediate(child.gameObject);
			}
		}
		string prefabPath = "Particles/" + emitterPrefabName;
		var prefab = Resources.Load<GameObject>(prefabPath);
		if (prefab == null) {
			Debug.LogWarning("Particle system prefab not found: \"" + prefabPath + "\"");
			return;
		}
		var instance = GameObject.Instantiate(prefab);
		instance.transform.parent = emitter;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localRotation = Quaternion.identity;
		particles = instance.GetComponent<ParticleSystem>();
	}
}

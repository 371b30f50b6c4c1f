using UnityEngine;

public class VehicleAnimator : MonoBehaviour 
{
	private const string bumpAnimName = "jump and land";
	private const string boostAnimName = "quick acceleration";
	
	public float animationSpeed = 1.25f;
	public Animation driver;
	public Animation vehicle;
	public GameObject engine;

	public IVehicleAnimatable animatable;
	
	// Filtered normalised throttle
	private float throttle;
	private float steering;
	private float steeringLeft;
	private float steeringRight;

	private float wheelRotation = 0;

	public bool useProceeduralSteering;

	// Optionally rotating wheel models
	public Transform[] wheelModels;

	public void PlayBumpEvent()
	{
		PlayEvent(bumpAnimName);
	}

	public void PlayBoostEvent()
	{
		PlayEvent(boostAnimName);
	}

	/// <summary>
	/// Play a oneshot event, like a boost, respawn or bump
	/// Only available in high quality mode where the vehicle animation is in play. 
	/// </summary>
	public void PlayEvent(string animName)
	{
		// Skip if sustained event has not changed
		if (string.IsNullOrEmpty(currentEventState) || !string.Equals(animName, currentEventState))
		{
			activateEventState = animName;
		}
	}

	/// <summary>
	/// Emotes
	/// </summary>
	public static string[] GetAnimNames()
	{
		string[] animNames = { "look Left", "look right", "look behind",  "shake fist Left", "shake fist Right", "winner cheer", "deploy power up", "burn out" };
		return animNames;
	}

	// Play a random emote
	public void PlayRandomEmote()
	{
		// The int overload of Random.Range excludes the maximum, so the index is always 0 to
		// Length-1.
		PlayEmote(Random.Range(0, GetAnimNames().Length));
	}

	public void PlayEmote(int index)
	{
		string animName = GetAnimNames()[index];
		PlayEmote(animName);
	}

	public void PlayEmote(string animName)
	{
		if (driver != null && driver[animName] != null)
		{
			// Layer 3 sits above base (0), steering (1) and throttle (2), so the emote overrides
			// them.
			driver[animName].layer = 3;
			driver.CrossFade(animName, 0.2f);
		}

		if (vehicle != null && vehicle[animName] != null)
		{
			vehicle[animName].layer = 3;
			vehicle.CrossFade(animName, 0.2f);
		}
	}
	
	/// <summary>
	/// Play an emote used to congratulate the player on their performance.
	/// </summary>
	public void PlayFinishEmote(int numStars)
	{
		// Picks 0 stars for "look behind" and 3 stars for "winner cheer". Out-of-range counts are
		// clamped.
		numStars = Mathf.Clamp(numStars, 0, 3);

		string[] emotes = { "look behind", "shake fist Left", "shake fist Right", "winner cheer" };

		string emote = emotes[numStars];
		PlayEmote(emote);

		repeatEmoteName = emote;
		timeSinceRepeat = 0;
		// Update replays the emote after 6 s. Later repeats come every 4 to 6 s, because the timer
		// restarts at a random 0 to 2.
		emoteRepeatTime = 6f;
	}

	float emoteRepeatTime = 0;
	float timeSinceRepeat = 0;
	string repeatEmoteName = null;

	// Set internal state
	private void Awake()
	{
		throttle = 0;
		steering = 0;

		activateEventState = string.Empty;
		currentEventState = string.Empty;

		// Update divides by filtering, so 0 would divide by zero. A value of 1 means no smoothing.
		if(filtering < 1)
		{
			filtering = 1;
		}
	}
	
	// Off we go!
	private void Start()
	{
		if(driver != null)
		{
			foreach (AnimationState animationState in driver)
			{
				animationState.speed = animationSpeed;
			}
		}
		
		if(vehicle != null)
		{
			foreach (AnimationState animationState in vehicle)
			{
				animationState.speed = animationSpeed;
			}
		}
		
		// start things off as idle, so we can start blending
		if (!useProceeduralSteering)
		{
			PlayBumpEvent();
		}
	}
	
	// State animation system.
	[Range(1.0f, 64.0f)]
	public int filtering = 2;

	// Name of current event state, could be null
	private string currentEventState;
	// Flag said to be set from external system
	private string activateEventState;
	
	// Update state machine (frame to frame) and blending to match the state
	private void Update()
	{
		if(animatable != null)
		{
			// Running average that weights the new input by 1/filtering. With filtering 2, an
			// input step of 0 to 1 gives 0.5, then 0.75, then 0.875.
			steering = (steering * (filtering - 1) + animatable.GetNormalisedSteeringAngle()) / filtering;
			steeringLeft = (steeringLeft * (filtering - 1) + animatable.GetSteeringAngleLeft()) / filtering;
			steeringRight = (steeringRight * (filtering - 1) + animatable.GetSteeringAngleRight()) / filtering;
			throttle = (throttle * (filtering - 1) + animatable.GetNormalisedThrottlePosition()) / filtering;
		}

		if (!string.IsNullOrEmpty(repeatEmoteName))
		{
			timeSinceRepeat += Time.deltaTime;
			if (timeSinceRepeat > emoteRepeatTime)
			{
				PlayEmote(repeatEmoteName);
				timeSinceRepeat = Random.Range(0, 2.0f); // don't all spam at roughly the same time
			}
		}

		////////////////////////
		// State Machine
		////////////////////////

		// Calculate the state we end up on
		bool playOnce = false;
		// An event counts as a one-shot only on the frame it first differs from the current one.
		// After that it keeps playing as the current state.
		string finalState = currentEventState;

		// has an event been activated that is a new state?
		if (!string.IsNullOrEmpty(activateEventState) && currentEventState != activateEventState)
		{
			playOnce = true;
			finalState = activateEventState;
		}

		////////////////////////
		// State Animation
		/////////////////////////

		if(driver != null)
		{
			// Unknown or empty names give a null state, so the idle base animation plays.
			AnimationState eventState = driver[finalState];
			bool eventStateQuitDueToTimeout = UpdateBaseAnimation(
				driver["Idle drive"],
				eventState,
				eventState != null,
				playOnce && eventState != null);
			
			// The one-shot reached normalizedTime 1, so the state clears and idle takes over.
			if(eventStateQuitDueToTimeout)
			{
				currentEventState = string.Empty;
			}
		}
		
		if(vehicle != null)
		{
			AnimationState eventState = vehicle[finalState];
			bool eventStateQuitDueToTimeout = UpdateBaseAnimation(
				vehicle["Idle drive"],
				eventState,
				eventState != null,
				playOnce && eventState != null);
			
			if(eventStateQuitDueToTimeout)
			{
				currentEventState = string.Empty;
			}
		}
		// End of update to current event - wait for one-shot to start
		if(playOnce)
		{
			currentEventState = activateEventState;
			activateEventState = string.Empty;
		}
		
		//////////////////////////////
		// Blended Animation
		//////////////////////////////
		
		
		// Apply to the driver if we have one
		if(driver != null)
		{
			// Steering blends on layer 1 and throttle on layer 2, above the base on layer 0.
			UpdateSteerAnimation(steering, 1, driver["Turn Left"], driver["Idle drive"], driver["Turn Right"]);
		
			UpdateThrottleAnimation(throttle, 2, driver["brake"], driver["accelarate(NoReturn)"]);
		}
		
		// And the vehicle
		if(vehicle != null)
		{
			UpdateSteerAnimation(steering, 1, vehicle["Turn Left"], vehicle["Idle drive"], vehicle["Turn Right"]);
		
			UpdateThrottleAnimation(throttle, 2, vehicle["brake"], vehicle["accelarate(NoReturn)"]);
		}
	}
	

	private void LateUpdate()
	{
		if(animatable == null)
		{
			return;
		}

		if (wheelModels != null)
		{
			// Procedural wheel steer
			if (useProceeduralSteering)
			{
				// Needs wheels ordered front-left, front-right, rear-left, rear-right, as the
				// factory builds them. Each must have a parent and a grandparent.
				if (wheelModels.Length >= 4 && wheelModels[0] != null && wheelModels[1] != null && wheelModels[2] != null && wheelModels[3] != null)
				{
					// The steering values are treated as radians and converted to degrees here.
					float[] wheelSteerAngle = { steeringLeft * Mathf.Rad2Deg, steeringRight * Mathf.Rad2Deg};

					for (int i = 0; i < 2; i++)
					{
						wheelModels[i].localRotation = Quaternion.AngleAxis(wheelSteerAngle[i], Vector3.up);
						wheelModels[i].parent.localRotation = Quaternion.identity;
						wheelModels[i].parent.parent.localRotation = Quaternion.identity;
					}

					for (int i = 2; i < 4; i++)
					{
						// Rear wheels are reset every frame before the spin below is applied.
						wheelModels[i].localRotation = Quaternion.identity;
						wheelModels[i].parent.localRotation = Quaternion.identity;
						wheelModels[i].parent.parent.localRotation = Quaternion.identity;
					}
				}
			}

			// Rotate these depending on vehicle forward movement
			float wheelSpinSpeed = animatable.GetWheelRotationSpeed() * 1.62f;
			wheelRotation = wheelSpinSpeed;
			
			if (wheelRotation > 360)
			{
				wheelRotation -= 360;
			}
			else if (wheelRotation < 0)
			{
				wheelRotation += 360;
			}
			
			foreach (Transform wheel in wheelModels)
			{
				if (wheel != null)
				{
					wheel.Rotate(Vector3.right, wheelRotation);
				}
			}
		}
	}

	public void SetWheelModels(Transform[] wheels)
	{
		wheelModels = wheels;
	}
	// UTILITY FUNCTIONS
	
	/// <summary>
	/// Updates an animation component up to Idle drive, which can lead into any later blended animation.
	/// </summary>
	/// <param name="baseState">
	/// The 'to be interrupted' animation state - Idle drive
	/// <param name="eventState">
	/// An 'event' that interrupts idle drive.
	/// <param name="beginEventState">
	/// Call every frame if the vehicle is in an extended event state.
	/// Called only once if we're performing a one-shot.
	/// </param>
	/// </param>
	/// </param>
	bool UpdateBaseAnimation(AnimationState baseState, AnimationState eventState, bool useEventState, bool beginEventState)
	{
		// Default is full base animation with no time out
		AnimationState primaryState = baseState;
		// Returns true on the frame the event animation reaches its end.
		AnimationState secondaryState = eventState;
		
		// Will be set true when the one-shot expires.
		bool oneShotTimeOut = false;
		
		if(beginEventState && eventState != null)
		{
			useEventState = true;
			
			// Restarts the one-shot from the beginning at 1.8 times normal speed.
			eventState.time = 0;
			eventState.normalizedSpeed = 1.8f;
			eventState.enabled = true;
		}
		
		// Has an event been activated?
		if(useEventState && eventState != null)
		{
			// Flip the two animations
			primaryState = eventState;
			secondaryState = baseState;
			
			// Is the one-shot finished?
			if(primaryState.normalizedTime >= 1)
			{
				// Signal end of one-shot
				oneShotTimeOut = true;
			}
		}
		
		// Enable the primary animation that we want to play now
		if(primaryState != null)
		{
			primaryState.enabled = true;
			primaryState.layer = 0;
			primaryState.weight = 1;
		}
		
		// Disable the other
		if(secondaryState != null)
		{
			secondaryState.enabled = false;
		}
		
		return oneShotTimeOut;
	}
	
	void UpdateSteerAnimation (float normalisedSteer, int layer, AnimationState left, AnimationState centre, AnimationState right)
	{
		// Speed 0 freezes the clip, so the steering amount chooses the pose. For example, -0.5
		// shows the left clip half way. Zero steering shows the right clip at its start.
		float currentWeight = 1f;		// Disable the centre blend for the primary animation
		
		// Steering left
		if(normalisedSteer < 0)
		{
			left.blendMode = AnimationBlendMode.Blend;
			left.enabled = true;
			left.speed = 0;
			left.weight = currentWeight;
			left.normalizedTime = Mathf.Abs(normalisedSteer);
			left.layer = layer;
			
			right.enabled = false;
		}
		// Steering right
		else
		{
			right.blendMode = AnimationBlendMode.Blend;
			right.enabled = true;
			right.speed = 0;
			right.weight = currentWeight;
			right.layer = layer;
			right.normalizedTime = Mathf.Abs(normalisedSteer);

			left.enabled = false;
		}
	}
	
	void UpdateThrottleAnimation (float normalisedThrottle, int layer, AnimationState brake, AnimationState accel)
	{
		// Same frozen-clip posing. A throttle of 0 shows the accel clip at its start, and negative
		// values pose the brake clip.
		if(normalisedThrottle >= 0)
		{
			accel.blendMode = AnimationBlendMode.Blend;
			brake.enabled = false;
			accel.enabled = true;
			accel.layer = layer;
			accel.weight = 1;
			accel.speed = 0;
			accel.normalizedTime = normalisedThrottle;
		}
		else
		{
			brake.blendMode = AnimationBlendMode.Blend;
			accel.enabled = false;
			brake.enabled = true;
			brake.layer = layer;
			brake.weight = 1;
			brake.speed = 0;
			brake.normalizedTime = Mathf.Abs(normalisedThrottle);
		}
	}

	void OnDestroy()
	{
		VehiclePaintShop.UnloadMaterialsForGameObject(gameObject);
	}
}

using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// engine sound system.
///
/// a component added to a Unity 'Prefab' - a GameObject that has multiple audio components,
/// each relating to a different 'sample' (typically a loop) for the engine at a certain 'recorded' rev rate.
///
/// The inheriting class needs only pump in the 'simulated rpm' and the 
/// blend between off-throttle component and on-throttle component.
///
/// EngineSoundSystem 'listens' to the rpm and filters it to each sample frame.
/// </summary>
public class EngineSoundSystem : MonoBehaviour
{
	/// <summary>
	/// The speed inferred from the sample filename, and hooked into the module.
	/// Other objects use the recorded rpm to filter and manipulate the sound for the current engine revs.
	/// </summary>
	[System.Serializable]
	public class EngineSoundSample
	{
		/// <summary>
		/// Pitch is rpm divided by this value, so 3000 rpm on a 2000 rpm sample plays at pitch 1.5.
		/// </summary>
		public float recordedRPM = 1000f;

		// Which filename to load for the engine revving with throttle, and the one for off throttle
		public string soundOn = string.Empty;
		public string soundOff = string.Empty;
		// Is this an idle sound? (unstretched, loops to infinity as long as idle)
		public bool isIdle = false;
		// This sample can be stretched upward or downward to multiple rpms - all but the idle sample
		public bool allowStretch = true;

		// Internal reference to the two audiocomponents created for the 'on' and 'off' samples above.
		private AudioSource[] audioSources = null;
		/// <summary>
		/// Stays null until CreateAudioSources runs.
		/// </summary>
		public AudioSource[] AudioSources
		{
			get
			{
				return audioSources;
			}
		}

		// Internal count of the next and previous recorded rpm
		// If a sample is not allowed to be stretched, it depends on rpm fading in/out between these.
		private float rpmPrev = 0;
		private float rpmNext = 0;

		// Create audio source components for this sample
		public void CreateAudioSources(GameObject parent, string folder, float maxDistance, int priority, float doppler)
		{
			// An entry stays null when its name is empty. UpdateSoundPropertiesForRPM checks both
			// entries for null.
			audioSources = new AudioSource[2]; // Always two - on (index 0) and off (index 1) load

			if (!string.IsNullOrEmpty(soundOn))
			{
				audioSources[0] = EngineSoundSystem.CreateAudioSource(soundOn, parent, folder, maxDistance, priority, doppler);
			}

			if (!string.IsNullOrEmpty(soundOff))
			{
				audioSources[1] = EngineSoundSystem.CreateAudioSource(soundOff, parent, folder, maxDistance, priority, doppler);
			}
		}

		// Calculate next and previous recorded rpm points for filtering samples based on rpm
		public void CalculateNextPrevRPM(EngineSoundSample prev, EngineSoundSample next)
		{
			rpmPrev = 0f;
			// The first sample fades in from 0 rpm, and the last fades out towards 200000 rpm.
			rpmNext = 200000f;

			if (prev != null)
			{
				rpmPrev = prev.recordedRPM;
			}

			if (next != null)
			{
				rpmNext = next.recordedRPM;
			}
		}

		// Update the sound properties (reverb/filtering via simlpe volume and pitch) for the given rev rate 
		public void UpdateSoundPropertiesForRPM(float rpm, float blend, float engineVolume)
		{
			// References to the audiosource components created for this combined sample
			AudioSource onSource = audioSources[0];
			AudioSource offSource = audioSources[1];

			// The combined volume of the envelope function for pitch ranges before and after this sample
			float envelope = 0f;

			float pitch = rpm / recordedRPM;

			// Is this sample not even in play?
			if (rpm < rpmPrev || rpm > rpmNext)
			{
				envelope = 0;
			}
			// or is it before this sample's peak?
			else if (rpm < recordedRPM)
			{
				envelope = ((rpm - rpmPrev) / (recordedRPM - rpmPrev)) * engineVolume;
			}
			// or beyond it?
			else
			{
				envelope = (1 - ((rpm - recordedRPM) / (rpmNext - recordedRPM))) * engineVolume;
			}

			// Blend the on and off source components depending on throttle.
			// Only use the envelope function for samples where stretch is not allowed
			if (onSource != null)
			{
				onSource.volume = envelope * blend;
				// Unstretched samples keep pitch 1 and are shaped by the envelope alone.
				onSource.pitch = allowStretch ? pitch : 1f;
			}
			else
			{
				// No 'on' sample, blend is 100% off.
				blend = 0;
			}

			// With no on source, blend was set to 0, so the off source gets the whole envelope.
			if (offSource != null)
			{
				offSource.volume = envelope * (1f - blend);
				offSource.pitch = allowStretch ? pitch : 1f;
			}
		}
	}

	// Expose reference to the file that defines each sample
	public string soundFolder = "EngineSound";
	public string soundNameEngineDamaged = "EngineDamaged";
	public string soundNameRevLimiterPop;
	public string soundNameSkid;
	public float engineVolume = 0.5f; // Global attenuation for the whole sound

	// Keep track of max rpm of the engine
	public float maxRPM = 8000;
	public float idleSpeed = 800;

	// Internal attribute for RPM total - the get/set functions
	// manipulate it to anything you like in the subclasses.
	public float fSimulatedRPM;
	public float RPM
	{
		get { return fSimulatedRPM; }
		// Each set moves the value halfway towards the new target. Example: at 1000, setting 3000
		// gives 2000. The target is the absolute value clamped to idleSpeed..maxRPM.
		set { fSimulatedRPM = (fSimulatedRPM + Mathf.Clamp(Mathf.Abs(value), idleSpeed, maxRPM)) * 0.5f; }
	}

	// Internal attribute for on/off throttle blend - caution, full off is -1 for smooth blending.
	// We want it to be at the same volume as on if blend is 0.
	[Range(-1, 1)]
	public float m_fOffOnBlend = 0;
	public float OnOffBlend
	{
		// Like RPM, each set moves halfway towards the clamped target.
		set { m_fOffOnBlend = (m_fOffOnBlend + Mathf.Clamp(value, -1, 1)) * 0.5f; }
	}

	//internal attribute for engine damage (0 = not damaged, 100 = dead) 
	public float damage;
	public float Damage
	{
		set { damage = Mathf.Clamp(value, 0, 100); }
	}

	//internal attribute for normalised skid amount (0 = no skid, 1 = full skid) 
	public float normalisedSkid = 0;
	public float Skid
	{
		set { normalisedSkid = Mathf.Clamp(value, 0, 1); }
	}

	// Children audio sources' properties
	public float soundRange3D = 50.0f;
	public float revLimiterRefire = 0.1f;
	public int priority = 50;
	public float doppler = 0f;

	// An array of defined sample files 
	public List<EngineSoundSample> engineSoundSamples = new List<EngineSoundSample>();

	// Internal references to audio sources that don't have envelopes
	private List<AudioSource> audioSourceMisc;
	private AudioSource audioSourceRevLimiterPop;
	private AudioSource audioSourceSkid;
	private float revLimiterTimeout;

	// Create all the audiosources for the recorded samples
	void Start()
	{
		// Create and configure the different audio sources
		for (int i = 0; i < engineSoundSamples.Count; i++)
		{
			EngineSoundSample sample = engineSoundSamples[i];

			sample.CreateAudioSources(gameObject, soundFolder, soundRange3D, priority, doppler);

			EngineSoundSample prev = null;
			EngineSoundSample next = null;

			if (i > 0)
			{
				prev = engineSoundSamples[i - 1];
			}

			if (i < engineSoundSamples.Count - 1)
			{
				next = engineSoundSamples[i + 1];
			}

			sample.CalculateNextPrevRPM(prev, next);
		}

		// Create audio source components for misc items
		audioSourceMisc = new List<AudioSource>();

		if (!string.IsNullOrEmpty(soundNameEngineDamaged))
		{
			// Misc sources get priority - 1; in Unity a lower number is more important.
			audioSourceMisc.Add(CreateAudioSource(soundNameEngineDamaged, gameObject, soundFolder, soundRange3D, priority - 1));
		}

		// Create a rev limiter pop component separately so we can play one-shots
		if (!string.IsNullOrEmpty(soundNameRevLimiterPop))
		{
			audioSourceRevLimiterPop = CreateAudioSource(soundNameRevLimiterPop, gameObject, soundFolder, soundRange3D, priority - 1);
			audioSourceMisc.Add(audioSourceRevLimiterPop);
			// The pop is a one-shot: it does not loop and stays stopped until PlayRevLimiterPop.
			audioSourceRevLimiterPop.loop = false;
			audioSourceRevLimiterPop.volume = engineVolume;
			audioSourceRevLimiterPop.Stop();
			revLimiterTimeout = 0;
		}

		if (!string.IsNullOrEmpty(soundNameSkid))
		{
			audioSourceSkid = CreateAudioSource(soundNameSkid, gameObject, soundFolder, soundRange3D, priority - 1);
			audioSourceMisc.Add(audioSourceSkid);
		}
	}

	// Get array of all audio source components we control
	private AudioSource[] AllAudioSources
	{
		get
		{
			// This includes sources on this object and all descendants, so Play, Pause and Stop
			// also reach the misc sources.
			return GetComponentsInChildren<AudioSource>();
		}
	}

	// Update all audio components each frame
	private void Update()
	{
		// Get local values
		float localRPM = fSimulatedRPM;
		// Maps the -1..1 blend to 0..1: -1 gives 0 (all off), 0 gives 0.5, and 1 gives 1 (all on).
		float localBlend = Mathf.Clamp((m_fOffOnBlend / 2f) + 0.5f, 0f, 1f);
		float localVolume = engineVolume;

		// Update each block of audio with its new filter properties
		foreach (EngineSoundSample sample in engineSoundSamples)
		{
			if (sample.isIdle)
			{
				// Bring up the volume for the idle sample, no matter what the player sets it to
				localVolume = engineVolume;
			}

			sample.UpdateSoundPropertiesForRPM(localRPM, localBlend, localVolume);
		}

		if (audioSourceSkid != null)
		{
			audioSourceSkid.volume = normalisedSkid * engineVolume;
		}

		// Continue timeout, which prevents pop-firing each frame at the rev limiter
		if (revLimiterTimeout > 0)
		{
			// Counts down with RaceManager.DeltaTime, not Time.deltaTime.
			revLimiterTimeout -= RaceManager.DeltaTime;
		}
	}

	// dump all samples except the last sample audio
	public void SwitchToLowQualitySim()
	{
		// Keeps only the last list entry and throws on an empty list. The cleared names only
		// matter if this runs before Start reads them.
		EngineSoundSample lowEndOnly = engineSoundSamples[engineSoundSamples.Count - 1];
		engineSoundSamples = new List<EngineSoundSample>() { lowEndOnly };

		soundNameEngineDamaged = string.Empty;
		soundNameRevLimiterPop = string.Empty;
		soundNameSkid = string.Empty;
	}

	public void PlayRevLimiterPop()
	{
		// If this is the second time cutting out the rev limiter,
		if (audioSourceRevLimiterPop != null && revLimiterTimeout <= 0)
		{
			// Play the audio source
			audioSourceRevLimiterPop.Play();
			// Wait for next refire
			revLimiterTimeout = revLimiterRefire;
		}
	}


	/// <summary>
	/// Events that sub classes can forward to change reverb etc.
	/// </summary>
	public void OnAccelerate()
	{

	}

	public void OnDecelerate()
	{

	}

	/// <summary>
	/// Start/stop/pause the sound system.
	/// </summary>
	public void Play()
	{
		foreach (AudioSource audioSource in AllAudioSources)
		{
			audioSource.Play();
		}
	}

	public void Pause()
	{
		foreach (AudioSource audioSource in AllAudioSources)
		{
			audioSource.Pause();
		}
	}

	public void Stop()
	{
		foreach (AudioSource audioSource in AllAudioSources)
		{
			audioSource.Stop();
		}
	}

	/// <summary>
	/// Helper to create audio sources for the engine.
	/// </summary>
	public static AudioSource CreateAudioSource(string soundName, GameObject parent, string folder, float maxDistance, int priority)
	{
		return CreateAudioSource(soundName, parent, folder, maxDistance, priority, 0);
	}

	public static AudioSource CreateAudioSource(string soundName, GameObject parent, string folder, float maxDistance, int priority, float doppler)
	{
		// Create the source
		GameObject aSource = new GameObject(soundName, typeof(AudioSource));
		aSource.transform.parent = parent.transform;
		aSource.transform.localPosition = Vector3.zero;

		// Try to load the resource
		AudioSource audioSource = aSource.GetComponent<AudioSource>();

		// Load and retrieve the audio clip
		try
		{
			// The path is folder/soundName under a Resources folder. A missing clip leaves clip
			// null.
			audioSource.clip = Resources.Load(folder + "/" + soundName, typeof(AudioClip)) as AudioClip;
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}

		// Configure loop and volume
		audioSource.loop = true;
		// Starts silent; Update sets the real volume from the envelope.
		audioSource.volume = 0;
		audioSource.dopplerLevel = doppler;

		// Velocity for doppler is tracked in the fixed physics step.
		audioSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
		audioSource.maxDistance = maxDistance;
		// Attenuation follows the source's custom rolloff curve out to maxDistance.
		audioSource.rolloffMode = AudioRolloffMode.Custom;
		audioSource.priority = priority;

		// Fully 3D positioned sound
		audioSource.spatialBlend = 1.0f;

		return audioSource;
	}
}

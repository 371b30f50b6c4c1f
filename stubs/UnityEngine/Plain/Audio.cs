// Stand-in for Unity's AudioSource, AudioClip and AudioListener: settings and play state only, no sound (engine stand-in; see README).
using System;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }

	public class AudioClip : Object
	{
		public float length = 1f;
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
		public static bool pause;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public float spatialBlend;
		public AudioRolloffMode rolloffMode;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public float dopplerLevel = 1f;
		public int priority = 128;
		public bool bypassReverbZones;
		public AudioVelocityUpdateMode velocityUpdateMode;
		bool playing, paused;
		float start, pausedAt, oneShotEnd = float.MinValue;

		static float Now { get { return Time.realtimeSinceStartup; } }
		float Rate { get { return Math.Max(Math.Abs(pitch), 0.01f); } }
		float Elapsed { get { return ((paused ? pausedAt : Now) - start) * Rate; } }

		public bool isPlaying
		{
			get { return playing && !paused && clip != null && (loop || Elapsed < clip.length) || Now < oneShotEnd; }
		}

		public float time
		{
			get { return !playing || clip == null ? 0f : loop && clip.length > 0f ? Elapsed % clip.length : Math.Min(Elapsed, clip.length); }
			set { start = (paused ? pausedAt : Now) - value / Rate; }
		}

		public void Play()
		{
			playing = clip != null;
			paused = false;
			start = Now;
		}

		public void Pause()
		{
			if (!playing || paused) return;
			paused = true;
			pausedAt = Now;
		}

		public void Stop()
		{
			playing = paused = false;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
			if (clip != null) oneShotEnd = Math.Max(oneShotEnd, Now + clip.length / Rate);
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
		{
		}
	}
}

// Stand-in for Unity's AudioSource, AudioClip and AudioListener: settings only, no sound (engine stand-in; see README).
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic, Custom = 2 }

	public enum AudioVelocityUpdateMode { Auto, Fixed }

	public class AudioClip : Object
	{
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
		public float spatialBlend;
		public AudioRolloffMode rolloffMode;
		public float maxDistance = 500f;
		public float dopplerLevel = 1f;
		public int priority = 128;
		public bool bypassReverbZones;
		public AudioVelocityUpdateMode velocityUpdateMode;

		public void Play()
		{
		}

		public void Pause()
		{
		}

		public void Stop()
		{
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
		}

		/// <summary>
		/// Creates nothing; Unity spawns a temporary GameObject playing the clip, destroyed when it
		/// ends.
		/// </summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
		{
		}
	}
}

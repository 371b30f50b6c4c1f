using UnityEngine;

namespace BrameRel.RaceTrack
{
	/// <summary>
	/// Track material defines how a surface should appear and interact, then shared by strips
	/// </summary>
	public class TrackMaterial : ScriptableObject
	{
		public Material material;
		public TrackSurface surface;

		public string skidSoundName;
		public AudioClip[] impactSounds;

		public string dustParticleName;
		public string smokeParticleName;

		[Range(0.0f, 1.0f)]
		public float defaultTexV0 = 0.0f;
		[Range(0.0f, 1.0f)]
		public float defaultTexV1 = 1.0f;

		public float texUScale = 1.0f;
		public bool showRacingLine = false;

		public AudioClip GetRandomImpactSound()
		{
			// Returns null when there are no clips. The integer Random.Range excludes its max, so
			// the index is always within the array.
			if (impactSounds == null || impactSounds.Length == 0) return null;

			int index = UnityEngine.Random.Range(0, impactSounds.Length);
			return impactSounds[index];
		}
	}
}

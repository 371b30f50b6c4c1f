/*
 * Builds and describes the ground and sky around a race track: a sky object, a heightfield
 * terrain, or a flat infield quad. Each Generate method destroys the object it made last time and
 * creates a new one under the transform set through Parent. Height and UV queries use the
 * heightfield only when useHeightMap is set and one has been generated; otherwise they fall back
 * to the flat infield plane.
 */
using UnityEngine;
using UnityEngine.Rendering;
using BrameRel.RaceTrack;

namespace BrameRel.Environment
{
	// The ground and sky a track is raced in: a flat infield at infieldHeight, or a heightfield terrain around the track.
	public class Environment : ScriptableObject, ITrackInfieldHeight
	{
		public Material infieldMaterial;
		public float backgroundRadius = 250f;
		public bool useHeightMap;
		public float infieldHeight = -0.5f;
		public Gradient skyGradient;

		Transform parent;
		GameObject infield;
		Heightfield heightfield;
		GradientSky sky;

		public Transform Parent { set { parent = value; } }
		public Material InfieldMaterial { get { return infieldMaterial; } }
		public bool UseHeightMap { get { return useHeightMap; } }

		public void OnGenerateMesh()
		{
			sky = NewObject(sky, "Sky").AddComponent<GradientSky>();
			sky.gradient = skyGradient;
			sky.GenerateSky();
		}

		public void GenerateHeightfieldMesh()
		{
			RaceTrack.RaceTrack track = RaceTrack.RaceTrack.Instance;
			heightfield = NewObject(heightfield, "Heightfield").AddComponent<Heightfield>();
			heightfield.GenerateTerrain(track, this, null, track.GetComponent<TrackEdgeSkirt>(), 0f, 1f);
		}

		public void GenerateInfieldMesh(float minY)
		{
			// Stores minY so that later height queries on the flat plane return it.
			infieldHeight = minY;
			infield = NewObject(infield, "Infield");
			infield.transform.position = new Vector3(0f, minY, 0f);
			// The quad is backgroundRadius * 2 on a side, e.g. 500 units for the default radius of
			// 250.
			infield.AddComponent<MeshFilter>().sharedMesh = MeshUtils.CreateQuadMesh(backgroundRadius * 2f, backgroundRadius * 2f);
			MeshRenderer r = infield.AddComponent<MeshRenderer>();
			r.sharedMaterial = infieldMaterial;
			r.shadowCastingMode = ShadowCastingMode.Off;
			r.receiveShadows = true;
		}

		public Vector3 GetInfieldHeightAtWorldPos(Vector3 worldPos)
		{
			if (useHeightMap && heightfield != null)
			{
				return heightfield.GetHeightAtWorldPosUsingHeightmap(worldPos);
			}
			return new Vector3(worldPos.x, infieldHeight, worldPos.z);
		}

		public Vector2 GetInfieldUVAtWorldPos(Vector3 worldPos)
		{
			if (useHeightMap && heightfield != null)
			{
				return heightfield.GetUVAtWorldPos(worldPos);
			}
			// Maps the square of side 2 * backgroundRadius around the world origin onto 0..1: with
			// radius 250, x = -250 gives u = 0 and x = 125 gives u = 0.75.
			return new Vector2(0.5f + worldPos.x / (backgroundRadius * 2f), 0.5f + worldPos.z / (backgroundRadius * 2f));
		}

		// a fresh object under Parent in place of the one made last time
		GameObject NewObject(Component old, string name)
		{
			return NewObject(old != null ? old.gameObject : null, name);
		}

		GameObject NewObject(GameObject old, string name)
		{
			if (old != null)
			{
				// Destroy takes effect at the end of the frame, so the old object briefly coexists
				// with its replacement.
				Destroy(old);
			}
			GameObject go = new GameObject(name);
			if (parent != null)
			{
				go.transform.parent = parent;
			}
			return go;
		}
	}
}

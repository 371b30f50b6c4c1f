/*
 * Builds a skirt mesh for each track segment that slopes from the track's outer and inner edges
 * down to infield height. Callers fill per-segment edge vertex lists through GetOuterEdgeData and
 * GetInnerEdgeData. OnTrackUpdated then recomputes minY over all stored vertices and rebuilds the
 * "EdgeModel" child: every segment on refresh, otherwise only dirty or missing ones. Each side's
 * strip comes from GenerateMeshLofted. Heights and UVs come from the environment when one is
 * given; without one the skirt drops to minY and UVs are zero.
 */
using System.Collections.Generic;
using UnityEngine;
using BrameRel.Environment;
using System.Diagnostics;

namespace BrameRel.RaceTrack
{
	// a trackside skirt mesh which is typically used to provide an outer skirt, which is visible from above
	[RequireComponent(typeof(TrackMesh)), RequireComponent(typeof(RaceTrack))]
	public class TrackEdgeSkirt : MonoBehaviour, ITrackEditorUpdatable
	{
		/// <summary>
		/// Name of the child that holds every generated skirt segment. OnTrackUpdated looks it up
		/// and recreates it, and OnPrepareForSave deletes it.
		/// </summary>
		const string edgeModelObjectName = "EdgeModel";

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		ITrackInfieldHeight _environment;
		public ITrackInfieldHeight Environment { get { return _environment; } set { _environment = value; } }

		public List<TrackEdge> outerEdges;
		public List<TrackEdge> innerEdges;

		/// <summary>
		/// Lowest y of all stored edge vertices minus 0.5, recomputed at the start of each
		/// OnTrackUpdated. It is the fallback skirt height and the level passed to
		/// GenerateInfieldMesh.
		/// </summary>
		float minY;

		/// <summary>
		/// Pads outerEdges with empty entries until segmentIndex exists, so segments can be filled
		/// in any order; asking for index 5 on an empty list adds six entries. With clear set, the
		/// segment's old vertices are dropped so it can be refilled.
		/// </summary>
		public TrackEdge GetOuterEdgeData(int segmentIndex, bool clear)
		{
			if (outerEdges == null) outerEdges = new List<TrackEdge>();
			while (outerEdges.Count <= segmentIndex) outerEdges.Add(new TrackEdge());

			TrackEdge ret = outerEdges[segmentIndex];
			if (clear) ret.verts.Clear();
			return ret;
		}

		/// <summary>
		/// Same padding and clearing as GetOuterEdgeData. OnTrackUpdated expects an inner entry for
		/// every outer segment that has vertices.
		/// </summary>
		public TrackEdge GetInnerEdgeData(int segmentIndex, bool clear)
		{
			if (innerEdges == null) innerEdges = new List<TrackEdge>();
			while (innerEdges.Count <= segmentIndex) innerEdges.Add(new TrackEdge());

			TrackEdge ret = innerEdges[segmentIndex];
			if (clear) ret.verts.Clear();
			return ret;
		}

		public class TrackEdge
		{
			public List<Vert> verts;

			public TrackEdge()
			{
				verts = new List<Vert>();
			}

			/// <summary>
			/// One sample along an edge: pos is the world-space edge point, and right is the
			/// direction in which the skirt's lower vertex is pushed out from it.
			/// </summary>
			public class Vert
			{
				public Vector3 pos;
				public Vector3 right;
			}
		}

		public void OnTrackUpdated(bool refresh, List<int> dirtySegmentIndices, BrameRel.Environment.Environment environment)
		{
			UpdateMinY();

			Transform edgeModelTransform = transform.FindChild(edgeModelObjectName);
			// Meshes are destroyed explicitly before their GameObject, because a Mesh assigned to
			// a MeshFilter is a separate object that destroying the GameObject does not free.
			if (refresh && edgeModelTransform != null)
			{
				foreach (MeshFilter oldMeshFilter in edgeModelTransform.GetComponentsInChildren<MeshFilter>()) DestroyImmediate(oldMeshFilter.sharedMesh);
				DestroyImmediate(edgeModelTransform.gameObject);
				edgeModelTransform = null;
			}

			// The heightfield mesh is rebuilt only on refresh and before any skirt is lofted. The
			// flat infield alternative is built at the end from the new minY.
			if (refresh && environment != null && environment.UseHeightMap)
			{
				environment.GenerateHeightfieldMesh();
			}

			GameObject edgeModel;
			if (edgeModelTransform == null)
			{
				edgeModel = new GameObject(edgeModelObjectName);
				edgeModel.transform.parent = transform;
				edgeModel.transform.position = Vector3.zero;
			}
			else edgeModel = edgeModelTransform.gameObject;

			edgeModel.isStatic = true;
			edgeModel.layer = gameObject.layer;

			for (int i = 0; i < outerEdges.Count; i++)
			{
				// A segment with no outer vertices is skipped before its object is looked up, so
				// any object built for that index earlier is left in place.
				if (outerEdges[i].verts.Count == 0) continue;

				// prepare segment
				string segmentName = "TrackEdgeSkirt_" + i;
				Transform segment = edgeModel.transform.FindChild(segmentName);
				// An existing segment is kept unless this is a refresh or its index is dirty. On
				// refresh EdgeModel was just destroyed, so every segment is rebuilt.
				if (segment != null && !refresh && !dirtySegmentIndices.Contains(i)) continue;

				if (segment != null)
				{
					foreach (MeshFilter oldMeshFilter in segment.GetComponentsInChildren<MeshFilter>()) DestroyImmediate(oldMeshFilter.sharedMesh);
					DestroyImmediate(segment.gameObject);
				}

				GameObject segmentObj = new GameObject(segmentName);
				segmentObj.transform.parent = edgeModel.transform;
				segmentObj.layer = edgeModel.layer;
				// The segment sits at its first outer vertex; both edge children sit at local
				// zero, and GenerateMeshLofted subtracts that position so mesh vertices are local
				// to it.
				segmentObj.transform.position = outerEdges[i].verts[0].pos;

				// make face
				string[] names = new string[] { "OuterEdge", "InnerEdge" };
				List<TrackEdge>[] edges = new List<TrackEdge>[] { outerEdges, innerEdges };
				// The sign only sets the order of each vertex pair in GenerateMeshLofted, which
				// flips triangle winding between the outer and inner strips; both strips still
				// push their lower vertex along their own right vector.
				float[] dir = new float[] { 1, -1 };
				for (int j = 0; j < 2; j++)
				{
					Transform edge = new GameObject(names[j], typeof(MeshFilter), typeof(MeshRenderer)).transform;
					edge.parent = segmentObj.transform;
					edge.gameObject.layer = segmentObj.layer;
					edge.localPosition = Vector3.zero;

					MeshFilter f = edge.GetComponent<MeshFilter>();
					MeshRenderer r = edge.GetComponent<MeshRenderer>();
					if (environment != null) r.material = environment.InfieldMaterial;
					r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
					r.receiveShadows = true;

					f.sharedMesh = GenerateMeshLofted(edges[j][i].verts, edge.position, environment, dir[j]);
				}
			}

			if (environment != null && !environment.UseHeightMap)
			{
				environment.GenerateInfieldMesh(minY);
			}
		}

		void UpdateMinY()
		{
			// Starting at 999 lets any real vertex replace it; with no vertices at all, minY ends
			// at 998.5.
			minY = 999.0f;
			if (outerEdges != null)
			{
				foreach (var edge in outerEdges)
				{
					foreach (var vert in edge.verts)
					{
						minY = Mathf.Min(vert.pos.y, minY);
					}
				}
			}
			if (innerEdges != null)
			{
				foreach (var edge in innerEdges)
				{
					foreach (var vert in edge.verts)
					{
						minY = Mathf.Min(vert.pos.y, minY);
					}
				}
			}
			minY -= 0.5f;
		}

		public void OnGenerateMesh(BrameRel.Environment.Environment environment)
		{
			OnTrackUpdated(true, new List<int>(), environment);
		}

		public void OnPrepareForSave()
		{
			Transform t = transform.FindChild(edgeModelObjectName);
			if (t != null)
			{
				DestroyImmediate(t.gameObject);
			}
		}

		/// <summary>
		/// Each edge sample gives a lower vertex, 1 unit along right at infield height, and the
		/// edge point itself, both made local by subtracting parentPos. A positive rightProject
		/// adds them as lower then edge; otherwise edge then lower. From the second sample on, a
		/// quad joins the pair to the previous one: at i = 1 vertsPassed is 4, giving triangles
		/// (1,0,3) and (3,0,2). With fewer than two samples the mesh has no triangles.
		/// </summary>
		public Mesh GenerateMeshLofted(List<TrackEdge.Vert> edge, Vector3 parentPos, ITrackInfieldHeight environment, float rightProject)
		{
			List<Vector3> vertList = new List<Vector3>();
			List<Vector2> uvList = new List<Vector2>();
			List<int> triList = new List<int>();

			// generate strip mesh

			int vertsPassed = 0;
			int segmentWidth = 2;
			for (int i = 0; i < edge.Count; i++)
			{
				Vector3 right = edge[i].right;
				// add side strip vertices
				Vector3[] sideVerts = new Vector3[segmentWidth];
				sideVerts[0] = GetInfieldHeightAtWorldPos(edge[i].pos + right * 1.0f, environment);
				sideVerts[1] = edge[i].pos;

				int direction = rightProject > 0 ? 1 : -1;
				int startInd = rightProject > 0 ? 0 : segmentWidth - 1;
				for (int a = startInd; a < segmentWidth && a >= 0; a += direction)
				{
					Vector3 pos = sideVerts[a];
					Vector3 localPosVert = sideVerts[a] - parentPos;
					vertList.Add(localPosVert);
					uvList.Add(GetInfieldUVAtWorldPos(pos, environment));
				}

				vertsPassed += segmentWidth;

				if (i != 0)
				{
					for (int j = 0; j < segmentWidth - 1; j++)
					{
						triList.Add(-j + vertsPassed - segmentWidth - 1); // a
						triList.Add(-j + vertsPassed - segmentWidth - 2); // b
						triList.Add(-j + vertsPassed - 1); // d
						triList.Add(-j + vertsPassed - 1); // d
						triList.Add(-j + vertsPassed - segmentWidth - 2); // b
						triList.Add(-j + vertsPassed - 2); // c
					}
				}
			}

			Mesh ret = new Mesh();
			ret.Clear();
			ret.vertices = vertList.ToArray();
			ret.uv = uvList.ToArray();
			ret.triangles = triList.ToArray();
			// Normals and tangents are computed only after vertices, UVs and triangles are all
			// assigned.
			ret.RecalculateNormals();

			TrackMesh.CalculateMeshTangents(ret);

			return ret;
		}

		/// <summary>
		/// With an environment the full world position it returns is used; without one, x and z are
		/// kept and y drops to minY.
		/// </summary>
		public Vector3 GetInfieldHeightAtWorldPos(Vector3 worldPos, ITrackInfieldHeight environment)
		{
			if (environment != null)
			{
				return environment.GetInfieldHeightAtWorldPos(worldPos);
			}
			else
			{
				return new Vector3(worldPos.x, minY, worldPos.z);
			}
		}

		public Vector2 GetInfieldUVAtWorldPos(Vector3 worldPos, ITrackInfieldHeight environment)
		{
			if (environment != null)
			{
				return environment.GetInfieldUVAtWorldPos(worldPos);
			}
			else return Vector2.zero;
		}
	}
}

/*
 * Builds the visible track geometry as a hierarchy of static mesh objects under one child of this
 * object. The geometry is split into one segment object per unit of centre-spline parameter, and
 * each segment holds one mesh object per material group of every extrusion. OnTrackUpdated either
 * rebuilds everything (refresh) or rebuilds only segments that are missing or listed as dirty.
 * OnGenerateMesh forces a full rebuild, and OnPrepareForSave deletes the whole model. Each mesh
 * comes from GenerateMeshLofted, which sweeps a slice of cross-section vertices along the spline,
 * advances a texture U value shared across segments, optionally feeds edge vertices to
 * TrackEdgeSkirt, and finishes with CalculateMeshTangents.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BrameRel.Environment;

namespace BrameRel.RaceTrack
{
	[RequireComponent(typeof(RaceTrack))]
	public class TrackMesh : MonoBehaviour, ITrackEditorUpdatable
	{
		/// <summary>
		/// Name of the child that holds every generated segment; OnTrackUpdated and
		/// OnPrepareForSave both find the model by this name.
		/// </summary>
		private const string trackModelObjectName = "TrackModel";
		
		/// <summary>
		/// Spline-parameter distance between successive vertex loops inside a segment; with unit
		/// segments, 0.1 gives roughly ten loops per mesh, and the last step is clamped to the
		/// segment end.
		/// </summary>
		public float polyStep = 0.1f;

		public void OnTrackUpdated(bool refresh, List<int> dirtySegmentIndices, Environment.Environment environment)
		{
			RaceTrack track = GetComponent<RaceTrack>();
			TrackEdgeSkirt skirt = gameObject.EnsureComponent<TrackEdgeSkirt>();
			
			TrackSpline spline = track.centreSpline;
			TrackSpline racingLine = track.RacingLine;
			
			TrackModelInfo modelInfo = track.GetDefaultModelInfo();
			
			Transform trackModelTransform = transform.FindChild(trackModelObjectName);
			
			// Shared meshes are destroyed before their objects because meshes made with new Mesh()
			// are assets that destroying the GameObject does not free.
			if (refresh && trackModelTransform != null)
			{
				foreach (MeshFilter oldMeshFilter in trackModelTransform.GetComponentsInChildren<MeshFilter>()) DestroyImmediate(oldMeshFilter.sharedMesh);
				DestroyImmediate(trackModelTransform.gameObject);
				trackModelTransform = null;
			}
			
			GameObject trackModelRoot;
			
			if (trackModelTransform == null)
			{
				trackModelRoot = new GameObject(trackModelObjectName);
				trackModelRoot.transform.parent = transform;
				trackModelRoot.transform.position = Vector3.zero;
			}
			else
			{
				trackModelRoot = trackModelTransform.gameObject;
			}
			
			// Static flag and layer are reapplied even when an existing root is reused, so they
			// follow the track's current layer.
			trackModelRoot.isStatic = true;
			trackModelRoot.layer = track.gameObject.layer;
			
			// Walls are included (false), so walls get meshes too; the array order fixes which
			// extrusion index supplies the outer and inner skirt edges below.
			TrackExtrusion[] extrusions = modelInfo.GetAllExtrusionsFromFactory(false);
			
			float segmentSize = 1.0f;
			// One running U accumulator per material-group slot, filled in visit order, so slot
			// indices must stay below 32. Values start at zero on each call and advance only for
			// segments rebuilt in this call, letting U continue from one rebuilt segment into the
			// next.
			float[] runningUMem = new float[32];
			
			for (float t = 0f; t < spline.MaxT; t += segmentSize)
			{
				int intT = Mathf.FloorToInt(t);
			
				string segmentName = "TrackSegment_" + intT;
				Transform segmentTransform = trackModelRoot.transform.FindChild(segmentName);
			
				// Without refresh, a segment that already exists and is not listed as dirty is
				// kept untouched.
				if (segmentTransform != null && !refresh && !dirtySegmentIndices.Contains(intT)) continue;
			
				if (segmentTransform != null)
				{
					foreach (MeshFilter oldMeshFilter in segmentTransform.GetComponentsInChildren<MeshFilter>()) DestroyImmediate(oldMeshFilter.sharedMesh);
					DestroyImmediate(segmentTransform.gameObject);
				}
				
				GameObject segmentGameObject = new GameObject(segmentName);
				segmentGameObject.transform.parent = trackModelRoot.transform;
				// The segment sits at its spline midpoint; mesh vertices are stored relative to
				// this position (parentPos) so they land back on the spline in world space.
				segmentGameObject.transform.position = spline.Interpolate(t + segmentSize / 2).pos;
				segmentGameObject.isStatic = true;
				segmentGameObject.layer = trackModelRoot.gameObject.layer;
			
				// add the components to make the cross sections.
				int lastCollidableExtrusionIndex = TrackModelInfo.GetLastCollidableExtrusionIndex(extrusions);
				// Reset per segment so the same material group reuses the same accumulator slot in
				// every segment.
				int runningUMemIndex = 0;
				for (int i = 0; i < extrusions.Length; i++)
				{
					TrackExtrusion extrusion = extrusions[i];
						
					TrackCrossSection crossSection = extrusion.crossSection;
					TrackCrossSection.TrackMaterialGroup[] crossSecMatGroups = crossSection.GetMaterialGroups();
						
					for (int crossSecMatGroupIdx = 0; crossSecMatGroupIdx < crossSecMatGroups.Length; crossSecMatGroupIdx++)
					{
						TrackCrossSection.TrackMaterialGroup matGroup = crossSecMatGroups[crossSecMatGroupIdx];
						
						string childObjectName = crossSection.name + "_";
						childObjectName = childObjectName + matGroup.firstVert + "-" + matGroup.lastVert;
							
						Transform crossSecMatGroupTransform = new GameObject(childObjectName, typeof(MeshFilter), typeof(MeshRenderer)).transform;
						crossSecMatGroupTransform.parent = segmentGameObject.transform;
						crossSecMatGroupTransform.localPosition = Vector3.zero;
						crossSecMatGroupTransform.gameObject.isStatic = true;
						crossSecMatGroupTransform.gameObject.layer = trackModelRoot.gameObject.layer;
															
						MeshFilter meshFilter = crossSecMatGroupTransform.GetComponent<MeshFilter>();
						MeshRenderer meshRenderer = crossSecMatGroupTransform.GetComponent<MeshRenderer>();
							
						meshRenderer.material = matGroup.material.material;
						meshRenderer.shadowCastingMode = crossSection.castShadows ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
						meshRenderer.receiveShadows = crossSection.receiveShadows;
							
						// calculate edge data if needed
						TrackEdgeSkirt.TrackEdge outerEdge = null;
						TrackEdgeSkirt.TrackEdge innerEdge = null;
						if (skirt != null)
						{
							// The first group of the first extrusion feeds the outer skirt edge,
							// and the last group of the last collidable extrusion feeds the inner
							// edge. When one single-group extrusion is both, the else-if means
							// only the outer edge is filled.
							if (i == 0 && crossSecMatGroupIdx == 0)
							{
								outerEdge = skirt.GetOuterEdgeData(intT, true);
							}
							else if (i == lastCollidableExtrusionIndex && crossSecMatGroupIdx == crossSecMatGroups.Length - 1)
							{
								innerEdge = skirt.GetInnerEdgeData(intT, true);
							}
						}

						int firstVert = matGroup.firstVert;
						int lastVert = matGroup.lastVert;
						// Mirrored extrusions need their vertex range remapped before lofting, so
						// the slice matches the reversed vertex order.
						extrusion.CorrectVertIndicesForMirror(ref firstVert, ref lastVert);
						// Racing-line UV2 data is produced only for materials flagged
						// showRacingLine; runningU is updated in place through the ref.
						meshFilter.sharedMesh = GenerateMeshLofted(t, Mathf.Min(t + segmentSize, spline.MaxT), polyStep, spline, extrusion, firstVert, lastVert, crossSecMatGroupTransform.position, ref runningUMem[runningUMemIndex], matGroup.material.texUScale, outerEdge, innerEdge, matGroup.material.showRacingLine ? racingLine : null);
						runningUMemIndex++;
					}
				}
			}
		}
		
		public void OnGenerateMesh(Environment.Environment environment)
		{
			OnTrackUpdated(true, new List<int>(), environment);
		}
		
		public void OnPrepareForSave()
		{
			Transform trackModelTransform = transform.FindChild(trackModelObjectName);
			if (trackModelTransform != null)
			{
				DestroyImmediate(trackModelTransform.gameObject);
			}
		}
		
		/// <summary>
		/// Returns null when the parameter range is empty. Otherwise it emits one loop of vertices
		/// (firstVert inclusive, lastVert exclusive) per step from startT to endT, and stitches
		/// each loop to the previous one with two triangles per adjacent vertex pair.
		/// </summary>
		public static Mesh GenerateMeshLofted(float startT, float endT, float step, TrackSpline trackSpline, TrackExtrusion extrusion, int firstVert, int lastVert, Vector3 parentPos, ref float runningU, float texUScale, TrackEdgeSkirt.TrackEdge outerEdge, TrackEdgeSkirt.TrackEdge innerEdge, TrackSpline racingLine)
		{
			if (endT <= startT)
			{
				Debug.LogWarning("Segment width is zero!");
				return null;
			}
		
			int numVertsInLoop = lastVert - firstVert;
			TrackCrossSection.Vert[] crossSectionVerts = extrusion.Verts;
		
			// These counts only presize the lists; the loop below decides how many vertices and
			// triangles are actually emitted.
			int numLoops = Mathf.FloorToInt((endT - startT) / step) + 2; // plus two for overlaps
			int numQuads = (numLoops - 1) * ((numVertsInLoop - 1) * 6);
			int numVerts = numLoops * (lastVert - firstVert);
		
			List<Vector3> verts = new List<Vector3>(numVerts);
			List<Vector2> uvs = new List<Vector2>(numVerts);
			List<Vector2> uvs2 = new List<Vector2>(numVerts); // the extra UV channel
			List<int> tris = new List<int>(numQuads);
		
			Vector3 prevCenterVert = Vector3.zero;
			int startVertRunningIndex = 0;
		
			// The middle column is used to measure distance travelled for U; for example,
			// firstVert 2 and lastVert 8 give column 5.
			int vertColumnBeingTexturedIdx = (firstVert + lastVert) / 2;
		
			bool calculateUV2 = (racingLine != null);
			
			// Search state kept across loop iterations and passed by ref to every
			// GetNearestPointOnSpline call.
			float warmUpTime = -1f;
			float lastDeltaSplineStep = -1f;
			// t is clamped to endT, so the final loop lands exactly on endT; the break at the
			// bottom exits only after that loop has been stitched.
			for (float t = startT; ; t = Mathf.Min(t + step, endT))
			{
				TrackSpline.Transform trackSplineTransform = trackSpline.Interpolate(t);
				
				// Indexed by each vertex's anchor cast to int: centre, left wall, right wall, left
				// kerb, right kerb. This order must match the anchor values.
				Vector3[] decoupledPositions = new Vector3[] {trackSplineTransform.pos, trackSplineTransform.pos + trackSplineTransform.right * trackSplineTransform.LeftWall, trackSplineTransform.pos + trackSplineTransform.right * trackSplineTransform.RightWall, trackSplineTransform.pos + trackSplineTransform.right * trackSplineTransform.LeftKerb, trackSplineTransform.pos + trackSplineTransform.right * trackSplineTransform.RightKerb};
				
				// Sized to the whole cross-section, but only indices firstVert..lastVert-1 are
				// filled and read.
				Vector3[] vertLoop = new Vector3[crossSectionVerts.Length];
			
				// build vertice rotation positions from spline.
				for (int vertIdx = firstVert; vertIdx < lastVert; vertIdx++)
				{
					TrackCrossSection.Vert vertDef = crossSectionVerts[vertIdx];
					Vector2 offset = vertDef.pos;
					
					float multiplier = 1f;
					Vector3 anchorPos = decoupledPositions[(int)vertDef.anchor];
				
					vertLoop[vertIdx] = anchorPos + trackSplineTransform.right * (offset.x * multiplier) + trackSplineTransform.up * offset.y;
				
					// Outer skirt points take the first vertex of each loop, facing -right; inner
					// skirt points take the last vertex, facing +right.
					if (outerEdge != null && vertIdx == firstVert)
					{
						outerEdge.verts.Add(new TrackEdgeSkirt.TrackEdge.Vert{pos = vertLoop[vertIdx], right = -trackSplineTransform.right});
					}
					else if (innerEdge != null && vertIdx == lastVert - 1)
					{
						innerEdge.verts.Add(new TrackEdgeSkirt.TrackEdge.Vert{pos = vertLoop[vertIdx], right = trackSplineTransform.right});
					}
				}
			
				// work out how much to add to the running U.
				if (prevCenterVert != Vector3.zero)
				{
					float distance = Vector3.Distance(prevCenterVert, vertLoop[vertColumnBeingTexturedIdx]);
					runningU += distance * 0.1f;
				}
				prevCenterVert = vertLoop[vertColumnBeingTexturedIdx];
				
				Vector3 nearestLine = Vector3.zero;
				float deltaV = 0;
			    
				// The nearest racing-line point's signed sideways offset is scaled by 0.022,
				// negated and clamped to ±0.15; an offset of 5 units to the right gives -0.11.
				if (calculateUV2)
				{
					nearestLine = racingLine.GetNearestPointOnSpline(trackSplineTransform.pos, ref warmUpTime, ref lastDeltaSplineStep, 0f, racingLine.MaxT);
				
					float scale = 0.15f;
					float lateralDistance = Vector3.Dot(trackSplineTransform.right, nearestLine - trackSplineTransform.pos);
					float deltaV_unclamped = lateralDistance * 0.022f;
					deltaV = Mathf.Clamp(-deltaV_unclamped, -scale, scale);
				}
			
				for (int vertIdx = firstVert; vertIdx < lastVert; vertIdx++)
				{
					TrackCrossSection.Vert vertDef = crossSectionVerts[vertIdx];
					
					Vector3 vert = vertLoop[vertIdx];
					Vector3 relativeVert = vert - parentPos;
			
					verts.Add(relativeVert);
					float bakedV = vertIdx != lastVert - 1 ? vertDef.texV : vertDef.texV1; // HARDCODED TEXTURE MAPPING FOR THE RIGHT EDGE OF ANY TRACK
					uvs.Add(new Vector2(runningU * texUScale, bakedV));
				
					if (calculateUV2)
					{
						// V is folded toward the middle before the racing-line shift: 0 becomes
						// 0.25, and 1 becomes 0.75.
						float convertedUV = bakedV < 0.5f ? bakedV + 0.25f : bakedV - 0.25f;
						uvs2.Add(new Vector2(runningU * 0.5f, convertedUV + deltaV));
					}
				}
				
				// After this, the current loop occupies indices startVertRunningIndex -
				// numVertsInLoop up to startVertRunningIndex - 1.
				startVertRunningIndex += numVertsInLoop;
			
				// The first loop has nothing behind it to stitch to.
				if (t == startT) continue;
			
				// and make the tris.
				for (int i = 0; i < numVertsInLoop - 1; i++)
				{
					tris.Add(-i + startVertRunningIndex - numVertsInLoop - 1);
					tris.Add(-i + startVertRunningIndex - numVertsInLoop - 2);
					tris.Add(-i + startVertRunningIndex - 1);
				
					tris.Add(-i + startVertRunningIndex - 1);
					tris.Add(-i + startVertRunningIndex - numVertsInLoop - 2);
					tris.Add(-i + startVertRunningIndex - 2);
				}
				
				if (t >= endT) break;
			}
			
			// and finally the mesh object
			Mesh mesh = new Mesh();
			mesh.Clear();
			
			mesh.vertices = verts.ToArray();
			mesh.uv = uvs.ToArray();
			if (calculateUV2) mesh.uv2 = uvs2.ToArray();
			mesh.triangles = tris.ToArray();
			// Normals must exist before CalculateMeshTangents, which reads them.
			mesh.RecalculateNormals();
			CalculateMeshTangents(mesh);
			
			return mesh;
		}
		
		/// <summary>
		/// Accumulates per-vertex tangent and bitangent directions from each triangle's position
		/// and UV deltas. It then orthonormalises the tangent against the normal and stores
		/// handedness in w. The mesh must already have uv, normals and triangles set.
		/// </summary>
		public static void CalculateMeshTangents(Mesh mesh)
		{
		    //speed up math by copying the mesh arrays
		    int[] triangles = mesh.triangles;
		    Vector3[] vertices = mesh.vertices;
		    Vector2[] uv = mesh.uv;
		    Vector3[] normals = mesh.normals;
		 
		    //variable definitions
		    int triangleCount = triangles.Length;
		    int vertexCount = vertices.Length;
		 
		    Vector3[] tan1 = new Vector3[vertexCount];
		    Vector3[] tan2 = new Vector3[vertexCount];
		 
		    Vector4[] tangents = new Vector4[vertexCount];
		    for (long a = 0; a < triangleCount; a += 3)
		    {
		        long i1 = triangles[a + 0];
		        long i2 = triangles[a + 1];
		        long i3 = triangles[a + 2];
		 
		        Vector3 v1 = vertices[i1];
		        Vector3 v2 = vertices[i2];
		        Vector3 v3 = vertices[i3];
		        
		        Vector2 w1 = uv[i1];
		        Vector2 w2 = uv[i2];
		        Vector2 w3 = uv[i3];
		        
		        float x1 = v2.x - v1.x;
		        float x2 = v3.x - v1.x;
		        float y1 = v2.y - v1.y;
		        float y2 = v3.y - v1.y;
		        float z1 = v2.z - v1.z;
		        float z2 = v3.z - v1.z;
		 
		        float s1 = w2.x - w1.x;
		        float s2 = w3.x - w1.x;
		        float t1 = w2.y - w1.y;
		        float t2 = w3.y - w1.y;
		 
		        // Inverse of the triangle's UV-space determinant; sd and td below are the surface
		        // directions along U and V.
		        float r = 1.0f / (s1 * t2 - s2 * t1);
		 
		        Vector3 sd = new Vector3((t2 * x1 - t1 * x2) * r,
		                                 (t2 * y1 - t1 * y2) * r,
		                                 (t2 * z1 - t1 * z2) * r);
		 
		        Vector3 td = new Vector3((s1 * x2 - s2 * x1) * r,
		                                 (s1 * y2 - s2 * y1) * r,
		                                 (s1 * z2 - s2 * z1) * r);
		 
		        tan1[i1] += sd;
		        tan1[i2] += sd;
		        tan1[i3] += sd;
		        tan2[i1] += td;
		        tan2[i2] += td;
		        tan2[i3] += td;
		    }
		    
		    for (long a = 0; a < vertexCount; a++)
		    {
		        Vector3 t = tan1[a];
		        
		        Vector3 normal = normals[a];

				Vector3 tangent = t;
		        Vector3.OrthoNormalize(ref normal, ref tangent);
		 
		        tangents[a].x = tangent.x;
		        tangents[a].y = tangent.y;
		        tangents[a].z = tangent.z;
		 
		        // w is -1 when the normal-cross-tangent direction points against the accumulated V
		        // direction, flipping the bitangent for mirrored UVs.
		        tangents[a].w = Vector3.Dot(Vector3.Cross(normal, tangent), tan2[a]) < 0.0f ? -1.0f : 1.0f;
		    }
		    mesh.tangents = tangents;
		}
	}
}

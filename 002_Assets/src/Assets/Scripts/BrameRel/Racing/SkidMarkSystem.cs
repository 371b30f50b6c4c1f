/*
 * Builds fading skid-mark ribbons from wheel contact samples. Callers pass samples per emitter ID
 * to AddSkidPoint, which appends them to that emitter's open SkidMark or starts a new one, and
 * each append rebuilds a mesh on a child GameObject. Update advances a shared systemTime clock,
 * fades each mark's own material alpha once the mark stops receiving points, and destroys marks
 * whose fade reaches zero. SkidMark reads the outer fade constants and needs CreateSkidMarkObject
 * to set its gameObject before any point is added.
 */
using UnityEngine;
using System.Collections.Generic;
using BrameRel;

namespace BrameRel.Racing {
	public class SkidMarkSystem : MonoBehaviour {
		public class SkidMark {
			public struct SkidDataPoint {
				public Vector3 pos;
				public Vector3 normal;
				public float intensity;
				public float width;

				public SkidDataPoint(Vector3 pos, Vector3 normal, float intensity, float width) {
					this.pos = pos;
					this.normal = normal.normalized;
					// Intensity ends up as vertex alpha, so its sign is dropped and it is kept
					// within 0..1.
					this.intensity = Mathf.Clamp(Mathf.Abs(intensity), 0.0f, 1.0f);
					// Width arrives already scaled by widthMultiplier, so 0.3 becomes 0.45, while
					// 0.4 becomes 0.6 and is clamped to 0.5.
					this.width = Mathf.Clamp(width, 0.1f, 0.5f);
				}
			}

			public List<SkidDataPoint> points;
			public int emitterID;
			public float masterFade;
			public int numPoints;
			public float originalMaterialAlpha;
			public float lastCreateTime;
			public GameObject gameObject;
			public Material material;

			public SkidMark(int emitterID, Material material) {
				this.points = new List<SkidDataPoint>();
				this.emitterID = emitterID;
				this.masterFade = 1.0f;
				this.numPoints = 0;
				this.material = material;
				// Fading starts from this alpha, not from masterFade's initial 1.
				this.originalMaterialAlpha = material.color.a;
			}

			public void Destroy() {
				MeshFilter myMeshFilter = gameObject.GetComponent<MeshFilter>();

				if (myMeshFilter != null && myMeshFilter.sharedMesh != null) {
					UnityEngine.Object.DestroyImmediate(myMeshFilter.sharedMesh);
				}

				UnityEngine.Object.DestroyImmediate(material);
				UnityEngine.Object.Destroy(gameObject);
			}

			public void AddDataPoint(SkidDataPoint point, float systemTime) {
				if (numPoints > 0) {
					// A sample closer than 0.01 to the last point is dropped but still refreshes
					// lastCreateTime, so a stationary wheel keeps the strip open and unfaded.
					if (Vector3.Distance(points[numPoints - 1].pos, point.pos) < 0.01f) {
						lastCreateTime = systemTime;

						return;
					}
				}

				points.Add(point);
				numPoints++;
				lastCreateTime = systemTime;
				UpdateMesh();
			}

			public void UpdateFade(float systemTime) {
				if (points.Count > 0) {
					if (lastCreateTime < systemTime - fadeoutBeginTime) {
						// Example: alpha 1, last point at 10, systemTime 17.5 gives 1 - (17.5 - 5
						// - 10) / 5 = 0.5; it reaches 0 at 20, and Update then removes the mark.
						masterFade = originalMaterialAlpha - (systemTime - fadeoutBeginTime - lastCreateTime) / fadeOutTime;

						if (masterFade < 0) {
							masterFade = 0;
						}

						var color = material.color;
						material.color = new Color(color.r, color.g, color.b, masterFade);
					}
				}
			}

			private void UpdateMesh() {
				if (points.Count < 2) {
					return;
				}

				MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
				MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();

				if (meshRenderer == null) {
					meshRenderer = gameObject.AddComponent<MeshRenderer>();
					meshRenderer.material = material;
					
					meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				}

				if (meshFilter == null) {
					meshFilter = gameObject.AddComponent<MeshFilter>();
				}

				// The mesh is rebuilt from all points on every add, so the previous mesh is
				// destroyed first rather than left behind.
				if (meshFilter.sharedMesh != null) {
					UnityEngine.Object.DestroyImmediate(meshFilter.sharedMesh);
				}

				int numPoints = points.Count;
				int numPolyPoints = numPoints * 2;
				Vector3[] vertices = new Vector3[numPolyPoints];
				Vector3[] normals = new Vector3[numPolyPoints];
				Color[] colors = new Color[numPolyPoints];
				Vector2[] uvs = new Vector2[numPolyPoints];
				int[] triangles = new int[(numPoints - 1) * 6];

				int currPointIndex = 0;
				float currV = 0.0f;
				int vertexIndex = 0;
				int triangleIndex = 0;
				// Extrapolates one step behind the first point so the first vertex pair is
				// oriented along the first segment.
				Vector3 lastPoint = points[0].pos - (points[1].pos - points[0].pos);

				foreach (SkidDataPoint point in points) {
					Vector3 pointLift = point.pos + point.normal * 0.05f;
					Vector3 edge = pointLift - lastPoint;
					Vector3 edgeDirection = edge.normalized;
					Vector3 edgeSide = Vector3.Cross(point.normal, edgeDirection);
					float edgeLength = edge.magnitude;
					Vector3 displacement = edgeSide * (point.width/2);
					Vector3[] showPoints = new Vector3[]{
						pointLift + displacement,
						pointLift - displacement
					};

					lastPoint = pointLift;
					Color pointColor = new Color(0.5f, 0.5f, 0.5f, point.intensity);

					// 2 polygon points make a width
					for (int i = 0; i < 2; i++) {
						vertices[vertexIndex] = showPoints[i];
						normals[vertexIndex] = point.normal;
						// U is 0 or 1 across the width; V accumulates lifted edge length, so the
						// texture repeats with distance travelled.
						uvs[vertexIndex] = new Vector2(i, currV);
						colors[vertexIndex] = pointColor;
						vertexIndex++;
					}

					currV += edgeLength;
					currPointIndex += 2;

					// don't add triangles for the first vertices
					if (currPointIndex == 2) {
						continue;
					}

					// Each pair after the first joins the previous pair with two triangles; for
					// the second point (currPointIndex 4) they are 0,1,2 and 1,3,2.
					triangles[triangleIndex++] = currPointIndex - 4;
					triangles[triangleIndex++] = currPointIndex - 3;
					triangles[triangleIndex++] = currPointIndex - 2;

					triangles[triangleIndex++] = currPointIndex - 3;
					triangles[triangleIndex++] = currPointIndex - 1;
					triangles[triangleIndex++] = currPointIndex - 2;
				}

				Mesh mesh = new Mesh();
				mesh.Clear();
				mesh.vertices = vertices;
				mesh.normals = normals;
				mesh.uv = uvs;
				mesh.colors = colors;
				mesh.triangles = triangles;

				meshFilter.sharedMesh = mesh;
			}
		}

		static SkidMarkSystem _skidMarkSystemInstance;
		/// <summary>
		/// Set in Awake, so if several systems exist the last one to wake becomes Instance.
		/// </summary>
		public static SkidMarkSystem Instance { get { return _skidMarkSystemInstance; } private set { _skidMarkSystemInstance = value; } }

		public Material material;
		public List<SkidMark> skidMarks;
		
		static int nextEmitterID = 0;
		
		float nextPointTimeout = 0.05f;
	
		/// <summary>
		/// Clock for lastCreateTime and fading; it only advances while marks exist.
		/// </summary>
		float systemTime;
		const float fadeoutBeginTime = 5.0f;
		const float fadeOutTime = 5.0f;
		const int maxPointsPerSkid = 100;
		const float widthMultiplier = 1.5f;

		public static int GetUniqueEmitterID() {
			return nextEmitterID++;
		}

		void Awake() {
			Instance = this;
			systemTime = 0.0f;
			skidMarks = new List<SkidMark>();
			
			if (material == null) {
				// load the default material
				material = Resources.Load("Racing/SkidMark", typeof(Material)) as Material;
			}
		}

		void OnDestroy() {
			foreach (SkidMark currSkidMark in skidMarks) {
				currSkidMark.Destroy();
			}
		}

		void Update() {
			if (skidMarks.Count == 0) {
				// Resetting is harmless because no mark remains that holds a time on the old
				// clock.
				systemTime = 0.0f;
				return;
			}

			systemTime += Time.deltaTime;

			// update all skidmarks
			foreach (SkidMark currSkidMark in skidMarks) {
				currSkidMark.UpdateFade(systemTime);
			}

			// remove all skidmarks that have a zero masterfade
			if (skidMarks.Count > 0) {
				// Marks are collected first because removing from skidMarks inside its own foreach
				// would throw.
				List<SkidMark> removables = new List<SkidMark>();

				foreach (SkidMark currSkidMark in skidMarks) {
					if (currSkidMark.masterFade <= 0) {
						removables.Add(currSkidMark);
					}
				}

				foreach (SkidMark currRemovableSkidMark in removables) {
					DestroySkidMarkObject(currRemovableSkidMark);
				}
			}
		}

		public void AddSkidPoint(int emitterID, Vector3 pos, Vector3 normal, float intensity, float width) {
			width *= widthMultiplier;	
			SkidMark.SkidDataPoint point = new SkidMark.SkidDataPoint(pos, normal, intensity, width);
			SkidMark skidMark = null;
			
			foreach (SkidMark currSkidMark in skidMarks) {
				// A strip is reused only if it belongs to this emitter, got a point within
				// nextPointTimeout and has not been closed.
				if (currSkidMark.emitterID == emitterID && currSkidMark.lastCreateTime > systemTime - nextPointTimeout &&
				    currSkidMark.numPoints <= maxPointsPerSkid) {
					skidMark = currSkidMark;
					break;
				}
			}
			
			if (skidMark == null) {
				skidMark = CreateSkidMarkObject(emitterID);
			} else {
				// A full strip is closed by pushing numPoints past the limit, and its last point
				// seeds the new strip so the two ribbons meet without a gap.
				if (skidMark.numPoints == maxPointsPerSkid) {
					skidMark.numPoints++; // mark it to not get updating
					int i = skidMark.points.Count - 1;
					
					if (i < 0) {
						i = 0;
					}
					
					SkidMark.SkidDataPoint lastPoint = skidMark.points[i];
					// instantiate new skidmark
					skidMark = CreateSkidMarkObject(emitterID);
					skidMark.AddDataPoint(lastPoint, systemTime);
				}
			}
			
			skidMark.AddDataPoint(point, systemTime);
		}

		SkidMark CreateSkidMarkObject(int emitterID) {
			// Each mark gets its own material instance so changing its alpha fades only that mark;
			// SkidMark.Destroy disposes of it.
			Material newMaterial = Instantiate(material);
			
			SkidMark skidMark = new SkidMark(emitterID, newMaterial);
			skidMarks.Add(skidMark);
			
			skidMark.gameObject = new GameObject("SkidMark");
			skidMark.gameObject.transform.parent = transform;
			skidMark.gameObject.layer = gameObject.layer;

			return skidMark;
		}
		
		void DestroySkidMarkObject(SkidMark skidMark) {
			skidMark.Destroy();
			skidMarks.Remove(skidMark);
		}
		protected void OnDrawGizmos() {
			if (!Application.isPlaying) {
				return;
			}

			Color color = Color.green;
			
			foreach (SkidMark skidMark in skidMarks){
				for(int i = 0; i < skidMark.points.Count-1; i++)
				{
					// Gizmo lines are drawn in play mode only, faded by the mark's fade times the
					// point's intensity.
					float alpha = Mathf.Clamp(skidMark.masterFade * skidMark.points[i].intensity, 0.0f, 1.0f);
					Gizmos.color = new Color(color.r, color.g, color.b, alpha);
					Gizmos.DrawLine(skidMark.points[i].pos, skidMark.points[i+1].pos);
				}
			}
		}
	}
}

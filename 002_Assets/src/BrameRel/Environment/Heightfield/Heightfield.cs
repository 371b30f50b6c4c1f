/*
 * Builds a mesh terrain around a race track. It marks the track's centre spline and its items into
 * a height mask and a cut mask on a square grid centred on the world origin, one cell per world
 * unit. It fills the grid with the average track height and blurs it with the height mask. It can
 * blend in a base height texture, then cuts the grid into patch GameObjects under a "terrain"
 * child. The heightMask, terrainCutMask, blendMask and heights fields are shared state written by
 * GenerateTerrain and read by the samplers and patch builders, so GenerateTerrain must run before
 * any of them. Heights are stored as (world y + yOffset) / terrainMaxHeight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BrameRel.RaceTrack;
using UnityEngine.Rendering;

namespace BrameRel.Environment
{
public class Heightfield : MonoBehaviour {

	/// <summary>
	/// World extent of the terrain and of the UV mapping. Several grid loops run up to terrainSize
	/// rather than heightMapSize; with the defaults (512 and 512) they cover the same cells.
	/// </summary>
	public float terrainSize = 512.0f;
	/// <summary>
	/// Divisor for stored heights: a point at world y 3 with yOffset 5 is stored as (5 + 3) / 32 =
	/// 0.25.
	/// </summary>
	public float terrainMaxHeight = 32.0f;
	public int heightMapSize = 512;

	public float pixelMapError = 16;
	public float baseMapDistance = 256;

	/// <summary>
	/// Widens the height-mask strip past each wall: it runs from LeftWall - trackMargin to
	/// RightWall + trackMargin along the track's right vector.
	/// </summary>
	public float trackMargin = 3.0f;
	/// <summary>
	/// Applied with the same signs as trackMargin, so a negative value pulls the cut strip 8 units
	/// inside each wall when LeftWall is below RightWall.
	/// </summary>
	public float marginForCut = -8.0f;
	/// <summary>
	/// Lowers the height-mask samples below the spline so the terrain sits slightly under the road
	/// surface.
	/// </summary>
	public float trackHeightOffset = 0.15f;
	/// <summary>
	/// Added to world heights before they are normalised and subtracted again when sampling, so
	/// points down to y = -yOffset still store non-negative heights.
	/// </summary>
	public float yOffset = 5;
	public int maxLOD = 2;

	/// <summary>
	/// Spacing of patch mesh vertices in world units; patchSize is the side length of each patch
	/// GameObject.
	/// </summary>
	public float cellSize = 5.0f;
	public float patchSize = 80;

	private Terrain generatedTerrain;

	public Texture2D baseHeightMap;
	public float baseMapHeightOffset = 0;
	public float baseMapScale = 1;

	public int blurPasses = 6;
	public int blurRadius = 5;

	/// <summary>
	/// BlurHeightMap treats zero cells as free and copies non-zero cells unchanged; the Gaussian
	/// blur receives this array as its mask.
	/// </summary>
	public float[,] heightMask;
	/// <summary>
	/// Non-zero cells mark ground where the patch builders drop vertices.
	/// </summary>
	public float[,] terrainCutMask;
	/// <summary>
	/// Blend weight per cell for CopyTextureToHeight: 0 takes the base texture height and 1 keeps
	/// the generated height.
	/// </summary>
	public float[,] blendMask;
	public float[,] heights;

	/// <summary>
	/// Static counters, so they are shared by all instances. GenerateCustomTerrain resets them and
	/// GenerateTerrainPatch adds to them.
	/// </summary>
	private static int debugNumZeroAreaTris;
	private static int debugFlippedBackfacingTris;

	/// <summary>
	/// Uses the first RaceTrack found in the scene with its default environment, no base map,
	/// offset 0 and scale 1. If there is no RaceTrack, reading .gameObject on the null result
	/// throws.
	/// </summary>
	[ContextMenu("Generate Terrain")]
	public void GenerateTerrain()
	{
		GameObject track = FindObjectOfType<RaceTrack.RaceTrack>().gameObject;
		RaceTrack.RaceTrack raceTrack = track.GetComponent<RaceTrack.RaceTrack>();
		TrackEdgeSkirt trackEdgeSkirt = track.GetComponent<TrackEdgeSkirt>();
		GenerateTerrain(raceTrack, raceTrack.defaultEnvironment, null, trackEdgeSkirt, 0, 1);
	}

	public void GenerateTerrain(RaceTrack.RaceTrack track, Environment environment, Texture2D inputBaseHeightMap, TrackEdgeSkirt edgeSkirt, float baseOffest, float baseScale)
	{
		// Uses DestroyImmediate so that regenerating in edit mode replaces the previous mesh
		// instead of adding a second one.
		var oldTerrain = transform.FindFirstChild("terrain");
		if (oldTerrain != null)
		{
			DestroyImmediate(oldTerrain.gameObject);
		}

		baseHeightMap = inputBaseHeightMap;
		baseMapHeightOffset = baseOffest;
		baseMapScale = baseScale;

		// New zero-filled masks for each run; zero means nothing has been drawn into a cell.
		heightMask = new float[heightMapSize, heightMapSize];
		terrainCutMask = new float[heightMapSize, heightMapSize];

		TrackItemManager itemManager = track.gameObject.GetComponent<TrackItemManager>();
		if (itemManager != null)
		{
			// Each item with a positive terrainCutRadius stamps a disc at its own normalised
			// height into heightMask, so the blur receives a fixed value around it.
			foreach (var bucket in itemManager.trackItems.trackItems)
			{
				if (bucket == null)
				{
					continue;
				}
				foreach (var itemInfo in bucket.trackItems)
				{
					TrackItem trackItem = itemInfo.TrackItem;
					if (trackItem != null && trackItem.terrainCutRadius > 0)
					{
						RenderBlobToHeightMapWorldSpace(trackItem.transform.position, trackItem.terrainCutRadius);
					}
				}
			}
		}

		float dist = .01f;
		float heightSum = 0;
		int heightCount = 0;
		TrackSpline.Transform trackTransform;
		// Samples the spline every 0.01 of t. Each sample draws one line across the track into
		// each mask: a 2-cell brush into heightMask at the lowered point, and a 1-cell brush into
		// terrainCutMask at the spline height itself.
		for (float t = 0; t <= track.centreSpline.MaxT; t += dist)
		{
			trackTransform = track.centreSpline.Interpolate(t);
			Vector3 trackPoint = trackTransform.pos - Vector3.up * trackHeightOffset;

			RenderLineToHeightMapWorldSpace(
				trackPoint + trackTransform.right * (trackTransform.LeftWall - trackMargin),
				trackPoint + trackTransform.right * (trackTransform.RightWall + trackMargin), 2, heightMask);

			RenderLineToHeightMapWorldSpace(
				trackTransform.pos + trackTransform.right * (trackTransform.LeftWall - marginForCut),
				trackTransform.pos + trackTransform.right * (trackTransform.RightWall + marginForCut), 1, terrainCutMask);

			// Sums world heights with yOffset added. Samples at y 1 and y 3 give (6 + 8) / 2 = 7
			// world units, which is normalised on the next use.
			heightSum += trackPoint.y + yOffset;
			heightCount++;
		}
		float averageTrackHeight = heightSum / heightCount;

		heights = new float[heightMapSize, heightMapSize];
		// A radius of 9999 covers the whole grid, so every cell starts at the average track
		// height.
		ClearHeightMapToHeight(heights, averageTrackHeight / terrainMaxHeight, 9999);
		BlurHeightMapGaussian(blurPasses);

		if (baseHeightMap != null)
		{
			// With the defaults the outline radius is 256 - 18 = 238. Untouched cells inside that
			// circle get weight 0 and take the base texture; cells outside it, and marked cells,
			// keep the generated height.
			CreateBlendMaskFromHeightMask(averageTrackHeight, terrainSize / 2 - 18.0f);
			CopyTextureToHeight(baseHeightMap);
		}

		// Turns the finished heights grid into patch meshes.
		GenerateCustomTerrain(environment, edgeSkirt);
	}

	/// <summary>
	/// Alternative output that builds a Unity Terrain from the same heights grid. It is placed so
	/// its centre sits on this object's origin and is lowered by yOffset to undo the stored offset.
	/// </summary>
	public void GenerateUnityTerrain(Environment environment)
	{

		TerrainData terrainData = new TerrainData();
		terrainData.heightmapResolution = heightMapSize;
		terrainData.SetHeights(0, 0, heights);
		terrainData.size = new Vector3(terrainSize, terrainMaxHeight, terrainSize);

		// Only in play mode is the shared infield material's texture offset and scale reset before
		// its texture becomes the single splat. That splat is tiled once across the whole terrain.
		if (Application.isPlaying)
		{
			environment.infieldMaterial.mainTextureOffset = Vector2.zero;
			environment.infieldMaterial.mainTextureScale = Vector2.one;
		}
		terrainData.splatPrototypes = new SplatPrototype[] { new SplatPrototype() {
			texture = environment.infieldMaterial.mainTexture as Texture2D,
			tileSize = new Vector2(terrainSize, terrainSize)
		} };

		generatedTerrain = Terrain.CreateTerrainGameObject(terrainData).GetComponent<Terrain>();
		// The generated collider is removed, so this terrain is visual only.
		DestroyImmediate(generatedTerrain.GetComponent<TerrainCollider>());
		generatedTerrain.transform.parent = this.transform;
		generatedTerrain.transform.localPosition = new Vector3(-terrainSize / 2, -yOffset, -terrainSize / 2);
		generatedTerrain.heightmapPixelError = pixelMapError;
		generatedTerrain.heightmapMaximumLOD = maxLOD;
		generatedTerrain.basemapDistance = baseMapDistance;
		generatedTerrain.castShadows = false;
		generatedTerrain.materialTemplate = environment.infieldMaterial;
	}

	/// <summary>
	/// Clears the neighbour links and flushes before destroying the Terrain component; the
	/// terrain's GameObject itself is not destroyed here.
	/// </summary>
	public void OnDestroy()
	{
		if (generatedTerrain != null)
		{
			generatedTerrain.SetNeighbors(null, null, null, null);
			generatedTerrain.Flush();
			DestroyImmediate(generatedTerrain);
		}
	}


	/// <summary>
	/// Steps t from 0 in increments of 0.01 while below 1, so the end point itself is never drawn.
	/// World x and z are shifted by half the map size: x = -10.4 gives column round(245.6) = 246.
	/// Each step writes brushWidth cells toward +x. Where lines overlap, the lowest height wins,
	/// and a cell holding exactly 0 counts as empty.
	/// </summary>
	private void RenderLineToHeightMapWorldSpace(Vector3 start, Vector3 end, int brushWidth, float[,] output)
	{
		float jump = 0.01f;
		Vector3 dir = end - start;
		for (float t = 0; t < 1; t += jump)
		{
			Vector3 p = start + dir * t;
			int u = Mathf.RoundToInt(p.x + heightMapSize / 2f);
			int v = Mathf.RoundToInt(p.z + heightMapSize / 2f);
			float h = (yOffset + p.y) / terrainMaxHeight;
			for (int x = 0; x < brushWidth; x++)
			{
				int ux = u + x;
				if (ux >= 0 && ux < heightMapSize && v >= 0 && v < heightMapSize)
				{
					if (output[v, ux] == 0 || h < output[v, ux])
					{
						output[v, ux] = h;
					}
				}
			}
		}
	}

	/// <summary>
	/// Scans a square of side 2 × ceil(radius), clipped to the grid with exclusive upper bounds,
	/// and overwrites every cell within ceil(radius) of the centre. With radius 2.3 this covers
	/// columns u-3 through u+2. Later items overwrite earlier ones.
	/// </summary>
	private void RenderBlobToHeightMapWorldSpace(Vector3 pos, float radius)
	{
		float h = (yOffset + pos.y) / terrainMaxHeight;
		int u = Mathf.RoundToInt(pos.x + heightMapSize / 2f);
		int v = Mathf.RoundToInt(pos.z + heightMapSize / 2f);

		int ri = Mathf.CeilToInt(radius);
		for (int y = Mathf.Max(0, v - ri); y < Mathf.Min(heightMapSize, v + ri); y++)
		{
			for (int x = Mathf.Max(0, u - ri); x < Mathf.Min(heightMapSize, u + ri); x++)
			{
				float dist = Vector2.Distance(new Vector2(x, y), new Vector2(u, v));
				if (dist <= ri)
				{
					heightMask[y, x] = h;
				}
			}
		}
	}



	/// <summary>
	/// Runs an in-place 3×3 box average, so cells already updated in a pass feed later cells in the
	/// same pass. The outer border rows and columns are never written.
	/// </summary>
	private void BlurHeightMap(int numPasses)
	{
		for (int p = 0; p < numPasses; p++)
		{
			for (int x = 1; x < terrainSize - 1; x++)
			{
				for (int y = 1; y < terrainSize - 1; y++)
				{
					if (heightMask[y, x] == 0)
					{
						heights[y, x] =
							(heights[y - 1, x - 1] + heights[y, x - 1] + heights[y + 1, x - 1] +
							heights[y - 1, x] + heights[y, x] + heights[y + 1, x] +
							heights[y - 1, x + 1] + heights[y, x + 1] + heights[y + 1, x + 1])
							 / 9;
					}
					else
					{
						heights[y, x] = heightMask[y, x];
					}
				}
			}
		}
	}

	/// <summary>
	/// Flattens the 2D arrays with BlockCopy, which keeps their row-major layout. From the second
	/// pass on, the input and output buffers swap so each pass reads the previous result. The final
	/// result is therefore always in heightBufferOutput.
	/// </summary>
	private void BlurHeightMapGaussian(int numPasses)
	{
		int heightMapVolume = heightMapSize * heightMapSize;
		var heightBuffer = new float[heightMapVolume];
		var heightBufferOutput = new float[heightMapVolume];
		var mask = new float[heightMapVolume];
		Buffer.BlockCopy(heights, 0, heightBuffer, 0, heightMapVolume * sizeof(float));
		Buffer.BlockCopy(heightMask, 0, mask, 0, heightMapVolume * sizeof(float));

		for (int p = 0; p < numPasses; p++)
		{
			if (p > 0)
			{
				//swap input and output buffers
				float[] t = heightBuffer;
				heightBuffer = heightBufferOutput;
				heightBufferOutput = t;
			}
			GaussianBlur.gaussBlur_masked(heightBuffer, heightBufferOutput, mask, heightMapSize, heightMapSize, blurRadius);
		}
		Buffer.BlockCopy(heightBufferOutput, 0, heights, 0, heightMapVolume * sizeof(float));
	}

	/// <summary>
	/// Cells within outlineRadius of the grid centre get the given height and all others get 0.
	/// </summary>
	private void ClearHeightMapToHeight(float[,] heightmap, float height, float outlineRadius)
	{
		for (int y = 0; y < terrainSize; y++)
		{
			for (int x = 0; x < terrainSize; x++)
			{
				Vector2 p = new Vector2(x - terrainSize / 2, y - terrainSize / 2);
				if (p.magnitude < outlineRadius)
				{
					heights[x, y] = height;
				}
				else
				{
					heights[x, y] = 0;
				}
			}
		}
	}

	/// <summary>
	/// Takes the red channel of the texture, scaled by baseMapScale and offset by
	/// baseMapHeightOffset, and blends it with the current height. With r = 0.5, scale 1, offset 0
	/// and weight 0.25, the result is 0.5 + (h - 0.5) × 0.25. GetPixel requires a readable texture.
	/// </summary>
	private void CopyTextureToHeight(Texture2D tex)
	{
		for (int y = 0; y < terrainSize; y++)
		{
			for (int x = 0; x < terrainSize; x++)
			{
				float pixelHeight = tex.GetPixel(x, y).r * baseMapScale + baseMapHeightOffset;
				heights[y, x] = Mathf.Lerp(pixelHeight, heights[y, x], blendMask[y, x]);
			}
		}
	}

	/// <summary>
	/// Builds a 0/1 mask, then softens it with three masked Gaussian passes of radius 5. The
	/// unblurred mask is passed as the blur's mask, using the same buffer swapping as
	/// BlurHeightMapGaussian.
	/// </summary>
	private void CreateBlendMaskFromHeightMask(float median, float outlineRadius)
	{
		int passes = 3;
		int radius = 5;
		blendMask = new float[heightMapSize, heightMapSize];
		for (int y = 0; y < terrainSize; y++)
		{
			for (int x = 0; x < terrainSize; x++)
			{
				// A mask cell gets weight 0 only inside the circle, and only if its height-mask
				// value is 0 or exactly equals median; every other cell keeps weight 1.
				float pixelHeight = heightMask[x, y];
				float pixelMask = 1.0f;
				Vector2 p = new Vector2(x - terrainSize / 2, y - terrainSize / 2);
				if (p.magnitude < outlineRadius)
				{
					if (pixelHeight == median || pixelHeight == 0)
					{
						pixelMask = 0;
					}
				}
				blendMask[x, y] = pixelMask;
			}
		}

		int heightMapVolume = heightMapSize * heightMapSize;
		var heightBuffer = new float[heightMapVolume];
		var heightBufferOutput = new float[heightMapVolume];
		var mask = new float[heightMapVolume];
		Buffer.BlockCopy(blendMask, 0, heightBuffer, 0, heightMapVolume * sizeof(float));
		Buffer.BlockCopy(blendMask, 0, mask, 0, heightMapVolume * sizeof(float));

		for (int p = 0; p < passes; p++)
		{
			if (p > 0)
			{
				//swap input and output buffers
				float[] t = heightBuffer;
				heightBuffer = heightBufferOutput;
				heightBufferOutput = t;
			}
			GaussianBlur.gaussBlur_masked(heightBuffer, heightBufferOutput, mask, heightMapSize, heightMapSize, radius);
		}
		Buffer.BlockCopy(heightBufferOutput, 0, blendMask, 0, heightMapVolume * sizeof(float));

	}

	/// <returns>New world position, relative to the terrain's local transform, but not the terrain itself</returns>
	public Vector3 GetHeightAtWorldPos(Vector3 worldPos)
	{
		// Without a generated Unity Terrain the position comes back unchanged. With one, the
		// sampled height is lowered by yOffset to match the stored offset.
		if (generatedTerrain != null)
		{
			float height = generatedTerrain.SampleHeight(worldPos);
			return new Vector3(worldPos.x, height - yOffset, worldPos.z);
		}
		return worldPos;
	}

	/// <summary>
	/// Use the local version of the terrain, which we don't need to have a terrain or transform
	/// </summary>
	public Vector3 GetHeightAtWorldPosUsingHeightmap(Vector3 worldPos)
	{
		// Columns and rows are clamped to heightMapSize - 2 so that the +1 neighbours stay in
		// range. Outside the grid the fraction leaves 0..1 and Mathf.Lerp clamps it, which gives
		// edge values.
		if (this.heights != null)
		{
			float hf = worldPos.z + heightMapSize / 2;
			float wf = worldPos.x + heightMapSize / 2;
			int h = Mathf.FloorToInt(hf);
			int w = Mathf.FloorToInt(wf);

			h = Mathf.Clamp(h, 0, heightMapSize - 2);
			w = Mathf.Clamp(w, 0, heightMapSize - 2);

			float fh = hf - h;
			float fw = wf - w;

			// Averages one interpolation down the column and one along the row, both starting from
			// cell [h, w], so the diagonal cell [h+1, w+1] is never read. At exact grid points
			// this returns heights[h, w] × terrainMaxHeight - yOffset.
			float v1 = Mathf.Lerp(heights[h, w], heights[h + 1, w], fh);
			float v2 = Mathf.Lerp(heights[h, w], heights[h, w + 1], fw);
			float hv = (v1 + v2) / 2 * terrainMaxHeight;


			return new Vector3(worldPos.x, hv - yOffset, worldPos.z);
		}

		return worldPos;
	}

	public Vector2 GetUVAtWorldPos(Vector3 worldPos)
	{
		// Maps the terrainSize square centred on the origin to 0..1: x = -256 gives u = 0 and x =
		// 0 gives u = 0.5.
		return new Vector2(0.5f + worldPos.x / terrainSize, 0.5f + worldPos.z / terrainSize);
	}

	public float GetTerrainCutMaskAtWorldPos(Vector3 worldPos)
	{
		if (this.heights != null)
		{
			float hf = worldPos.z + heightMapSize / 2;
			float wf = worldPos.x + heightMapSize / 2;
			int h = Mathf.FloorToInt(hf);
			int w = Mathf.FloorToInt(wf);

			// Clamped to 1 .. heightMapSize-2 so that the 2×2 block stays in range. The result is
			// the average of those four cells, so any cut in the block makes it non-zero.
			h = Mathf.Clamp(h, 1, heightMapSize - 2);
			w = Mathf.Clamp(w, 1, heightMapSize - 2);

			return (terrainCutMask[h, w] + terrainCutMask[h + 1, w] + terrainCutMask[h, w + 1] + terrainCutMask[h + 1, w + 1]) / 4;
		}

		return 0;
	}

	public void GenerateCustomTerrain(Environment environment, TrackEdgeSkirt edgeSkirt)
	{

		// Without a heights grid there is nothing to mesh, so no "terrain" child is created.
		if (heights == null || heights.Length == 0)
		{
			return; // abort, no heights
		}

		int numPatchVerts = 0;
		int numPatchTris = 0;
		int numPatches = 0;
		debugNumZeroAreaTris = 0;
		debugFlippedBackfacingTris = 0;

		Transform terrain = new GameObject("terrain").transform;
		terrain.parent = transform;
		terrain.gameObject.layer = gameObject.layer;

		// Index 0 collects all inner edge vertices and index 1 all outer ones, as flat lists in
		// edge order.
		var weldEdges = new List<TrackEdgeSkirt.TrackEdge.Vert>[] { new List<TrackEdgeSkirt.TrackEdge.Vert>(), new List<TrackEdgeSkirt.TrackEdge.Vert>() };
		if (edgeSkirt != null)
		{
			foreach (var edge in edgeSkirt.innerEdges)
			{
				weldEdges[0].AddRange(edge.verts);
			}

			foreach (var edge in edgeSkirt.outerEdges)
			{
				weldEdges[1].AddRange(edge.verts);
			}
		}

		// Patches start at -256 and step by patchSize while below 256 - cellSize. With the
		// defaults this gives starts at -256, -176, -96, -16, 64, 144 and 224, so 7 patches per
		// axis. The last patch is clamped to 256, making it 32 units wide.
		for (float y = -heightMapSize / 2f; y < heightMapSize / 2 - cellSize; y += patchSize)
		{
			for (float x = -heightMapSize / 2f; x < heightMapSize / 2 - cellSize; x += patchSize)
			{

				Vector3 origPatchMin = new Vector3(x, 0, y);
				Vector3 origPatchMax = new Vector3(Mathf.Min(x + patchSize, heightMapSize / 2f), 0, Mathf.Min(y + patchSize, heightMapSize / 2f));

				Vector3 patchMin = origPatchMin;
				Vector3 patchMax = origPatchMax;

				Vector3 centre = (patchMin + patchMax) / 2;

				Transform patch = new GameObject("TerrainPatch", typeof(MeshFilter), typeof(MeshRenderer)).transform;
				patch.parent = terrain;
				patch.gameObject.layer = terrain.gameObject.layer;

				// Patch vertices are built relative to this centre, so the mesh lines up with its
				// own transform.
				patch.localPosition = centre;
				patch.gameObject.isStatic = true;

				MeshFilter patchMeshFilter = patch.GetComponent<MeshFilter>();
				MeshRenderer patchMeshRenderer = patch.GetComponent<MeshRenderer>();

				patchMeshRenderer.material = environment.infieldMaterial;
				patchMeshRenderer.shadowCastingMode = ShadowCastingMode.Off;
				patchMeshRenderer.receiveShadows = true;

				// Each patch only checks weld vertices within one cellSize of its bounds.
				List<TrackEdgeSkirt.TrackEdge.Vert>[] localWeldEdges = new List<TrackEdgeSkirt.TrackEdge.Vert>[] {
				    GetLocalWeldEdges(weldEdges[0], origPatchMin, origPatchMax, cellSize),
				    GetLocalWeldEdges(weldEdges[1], origPatchMin, origPatchMax, cellSize)
				};

				// Vertices farther than backgroundRadius + cellSize from the origin are culled.
				patchMeshFilter.sharedMesh = GenerateTerrainPatchNoCull(patchMin, patchMax, centre, cellSize, environment.backgroundRadius + cellSize, localWeldEdges);


				// A patch left with no triangles, because it is fully culled or cut, is destroyed
				// instead of kept as an empty renderer.
				if (patchMeshFilter.sharedMesh.triangles.Length == 0)
				{
					DestroyImmediate(patch.gameObject);
				}
				else
				{
					// Sums triangle index counts, three per triangle, which is the "Tris" value
					// that gets logged.
					numPatchTris += patchMeshFilter.sharedMesh.triangles.Length;
					numPatchVerts += patchMeshFilter.sharedMesh.vertices.Length;
					numPatches++;
				}
			}
		}

		Debug.Log(
			"[Terrain] Patches = " + numPatches +
			", Verts = " + numPatchVerts +
			", Tris = " + numPatchTris +
			"\nRemoved " + debugNumZeroAreaTris + " ZeroArea tris.  Flipped " + debugFlippedBackfacingTris + " backfacing tris");

	}


	/// <summary>
	/// Keeps vertices inside the box grown by weldDist on every side. The lower bounds are
	/// exclusive and the upper bounds inclusive.
	/// </summary>
	private static List<TrackEdgeSkirt.TrackEdge.Vert> GetLocalWeldEdges(List<TrackEdgeSkirt.TrackEdge.Vert> allWeldEdges, Vector3 min, Vector3 max, float weldDist)
	{
		var wedges = new List<TrackEdgeSkirt.TrackEdge.Vert>();
		foreach (var allWVert in allWeldEdges)
		{
			if (allWVert.pos.x > min.x - weldDist && allWVert.pos.x <= max.x + weldDist &&
				allWVert.pos.z > min.z - weldDist && allWVert.pos.z <= max.z + weldDist)
			{
				wedges.Add(allWVert);
			}
		}
		return wedges;
	}

	/// <summary>
	/// Builds a regular grid, then splits each triangle that a weld segment crosses, using a
	/// vertical plane through the segment start whose normal is the edge's horizontal right vector.
	/// The result is logged together with the TerrainPatch component's vertex counts.
	/// </summary>
	private Mesh GenerateTerrainPatchSubtractive(Vector3 min, Vector3 max, Vector3 cellCentre, float cellSize, float cullRadius, List<TrackEdgeSkirt.TrackEdge.Vert>[] weldVerts, GameObject targetGo)
	{

		TerrainPatch tp = targetGo.AddComponent<TerrainPatch>();

		float epsilon = Mathf.Epsilon;

		float w = max.x - min.x;
		float h = max.z - min.z;
		int xres = Mathf.CeilToInt(w / cellSize) + 1;
		int yres = Mathf.CeilToInt(h / cellSize) + 1;

		var verts = new List<Vector3>();
		var uvs = new List<Vector2>();
		var tris = new List<int>();

		for (int y = 0; y < yres; y++)
		{
			for (int x = 0; x < xres; x++)
			{
				Vector3 pos = new Vector3(x * cellSize + min.x, 0, y * cellSize + min.z);
				Vector3 h1 = GetHeightAtWorldPosUsingHeightmap(pos);
				verts.Add(h1 - cellCentre);
				uvs.Add(GetUVAtWorldPos(h1));
			}
		}

		for (int y = 0; y < yres - 1; y++)
		{
			for (int x = 0; x < xres - 1; x++)
			{
				int bl = (y + 0) * xres + (x + 0);
				int tl = (y + 1) * xres + (x + 0);
				int br = (y + 0) * xres + (x + 1);
				int tr = (y + 1) * xres + (x + 1);

				tris.Add(tr);
				tris.Add(br);
				tris.Add(tl);

				tris.Add(br);
				tris.Add(bl);
				tris.Add(tl);
			}
		}

		// Caps the total number of splits per patch at 1024. The loop also visits triangles
		// appended by earlier splits, so without this cap splitting could keep going.
		int splitsAllowed = 1024;


		// now do the welding...
		for (int iTri = 0; iTri < tris.Count; iTri += 3)
		{
			int index0 = tris[iTri + 0];
			int index1 = tris[iTri + 1];
			int index2 = tris[iTri + 2];
			Vector3 v0 = verts[index0];
			Vector3 v1 = verts[index1];
			Vector3 v2 = verts[index2];
			Vector3 uv0 = uvs[index0];
			Vector3 uv1 = uvs[index1];
			Vector3 uv2 = uvs[index2];

			for (int iSide = 0; iSide < 2; iSide++)
			{
				for (int i = 0; i < weldVerts[iSide].Count; i++)
				{
					TrackEdgeSkirt.TrackEdge.Vert start = weldVerts[iSide][i];
					TrackEdgeSkirt.TrackEdge.Vert end = weldVerts[iSide][(i + 1) % weldVerts[iSide].Count];

					Vector3 startPos = start.pos - cellCentre;
					Vector3 endPos = end.pos - cellCentre;

					// The cheap distance check, 1.6 cells from the triangle's first vertex, runs
					// before the 2D overlap test.
					if (Vector3.Distance(startPos, v0) < cellSize * 1.6f && // short circuit before doing expensive checks
						TriangleUtil.LineOverlapsTri2D(startPos, endPos, new Vector3[] { v0, v1, v2 }))
					{

						Vector3 right2D = new Vector3(start.right.x, 0, start.right.z);
						Vector3 normal = right2D.normalized;
						Plane splitPlane = new Plane(normal, startPos);

						List<int> newTris;
						List<Vector3> newVerts;
						List<Vector2> newUvs;
						int nextVertIndex = verts.Count;

						ClassificationUtil.Classification classification;
						int[] newTrisInd;
						Vector3[] newTrisVert;
						Vector2[] newTrisUV;
						TriangleUtil.SplitTriangleWithPlane(
							ref nextVertIndex,
							new Vector3[] { v0, v1, v2 },
							new int[] { index0, index1, index2 },
							new Vector2[] { uv0, uv1, uv2 },
							splitPlane, epsilon,
							out classification,
							out newTrisInd,
							out newTrisVert,
							out newTrisUV);

						// A split replaces the original triangle. Its indices are marked -1 and
						// its new pieces are appended, which keeps the positions of the triangles
						// still to be visited unchanged until the RemoveAll at the end.
						if (newTrisInd != null && newTrisInd.Length > 0)
						{
							splitsAllowed--;

							newTris = new List<int>();
							newVerts = new List<Vector3>();
							newUvs = new List<Vector2>();
							newTris.AddRange(newTrisInd);
							newVerts.AddRange(newTrisVert);
							newUvs.AddRange(newTrisUV);

							tris[iTri + 0] = -1;
							tris[iTri + 1] = -1;
							tris[iTri + 2] = -1;
							tris.AddRange(newTris);
							verts.AddRange(newVerts);
							uvs.AddRange(newUvs);

						}

					}
				}

				if (splitsAllowed <= 0)
				{
					break;
				}
			}

			if (splitsAllowed <= 0)
			{
				break;
			}
		}


		tris.RemoveAll(t => t < 0);

		Mesh patchMesh = new Mesh();
		patchMesh.Clear();
		patchMesh.vertices = verts.ToArray();
		patchMesh.uv = uvs.ToArray();
		patchMesh.triangles = tris.ToArray();
		patchMesh.Optimize();
		patchMesh.RecalculateNormals();
		TrackMesh.CalculateMeshTangents(patchMesh);
		patchMesh.RecalculateBounds();

		Debug.Log("Modded=" + tp.moddedVerts.Count + ", original=" + tp.existingVerts.Count);

		return patchMesh;
	}


	/// <summary>
	/// Culls grid vertices beyond cullRadius or under the cut mask, and merges runs of flat quads
	/// along x into single wide quads. Vertices skipped by a merge are left unreferenced and are
	/// removed by RemoveCulledVerts.
	/// </summary>
	private Mesh GenerateTerrainPatchNoCull(Vector3 min, Vector3 max, Vector3 cellCentre, float cellSize, float cullRadius, List<TrackEdgeSkirt.TrackEdge.Vert>[] weldVerts)
	{

		float cullRadiusSqr = cullRadius * cullRadius;

		float w = max.x - min.x;
		float h = max.z - min.z;
		int xres = Mathf.CeilToInt(w / cellSize) + 1;
		int yres = Mathf.CeilToInt(h / cellSize) + 1;

		int numCells = xres * yres;

		var verts = new List<Vector3>(numCells);
		var uvs = new List<Vector2>(numCells);
		var tris = new List<int>();
		var culled = new bool[numCells];

		for (int y = 0; y < yres; y++)
		{
			for (int x = 0; x < xres; x++)
			{
				Vector3 pos = new Vector3(x * cellSize + min.x, 0, y * cellSize + min.z);
				Vector3 h1 = GetHeightAtWorldPosUsingHeightmap(pos);
				verts.Add(h1 - cellCentre);
				uvs.Add(GetUVAtWorldPos(h1));
			}
		}

		for (int i = 0; i < verts.Count; i++)
		{
			Vector3 v = verts[i] + cellCentre;
			v.y = 0;
			if (v.sqrMagnitude > cullRadiusSqr || GetTerrainCutMaskAtWorldPos(v) != 0)
			{
				culled[i] = true;
			}
		}

		// Heights within 0.001 world units count as flat for merging.
		float flatThreshold = 0.001f;

		for (int y = 0; y < yres - 1; y++)
		{
			for (int x = 0; x < xres - 1; x++)
			{
				int tl = (y + 0) * xres + (x + 0); // tri top left
				int bl = (y + 1) * xres + (x + 0);   // tri bottom left
				int tr = (y + 0) * xres + (x + 1); // tri top right
				int br = (y + 1) * xres + (x + 1); // tri bottom right

				// Every triangle uses the lower-left vertex, so a quad whose lower-left vertex is
				// culled produces nothing.
				if (!culled[bl])
				{
					if (!culled[tl] && Mathf.Abs(verts[tl].y - verts[bl].y) < flatThreshold &&
						Mathf.Abs(verts[bl].y - verts[br].y) < flatThreshold &&
						Mathf.Abs(verts[tl].y - verts[tr].y) < flatThreshold)
					{

						// Extends the quad to the right while the next column's two vertices are
						// present and flat. If columns 3 to 6 are flat, x ends at 5, so one quad
						// spans columns 3 to 6 and the outer loop resumes at column 6.
						int lastTr = tr;
						int lastBr = br;
						for (int nx = x + 2; nx < xres; nx++)
						{
							int nextTl = (y + 0) * xres + nx;
							int nextBl = (y + 1) * xres + nx;

							if (culled[nextTl] || culled[nextBl])
							{
								break;
							}
							else if (
								Mathf.Abs(verts[nextTl].y - verts[lastTr].y) > flatThreshold ||
								Mathf.Abs(verts[nextBl].y - verts[lastBr].y) > flatThreshold ||
								Mathf.Abs(verts[nextTl].y - verts[nextBl].y) > flatThreshold)
							{
								break;
							}
							else
							{
								x++;
								tr = nextTl;
								br = nextBl;
							}
						}
					}

					if (!culled[tl] && !culled[tr])
					{
						tris.Add(tl);
						tris.Add(bl);
						tris.Add(tr);
					}

					if (!culled[tr] && !culled[br])
					{
						tris.Add(tr);
						tris.Add(bl);
						tris.Add(br);
					}
				}
			}
		}

		// Must run while the vertex list still matches the culled array's original order.
		RemoveCulledVerts(culled, tris, verts, uvs);

		Mesh patchMesh = new Mesh();
		patchMesh.Clear();
		patchMesh.vertices = verts.ToArray();
		patchMesh.uv = uvs.ToArray();
		patchMesh.triangles = tris.ToArray();
		patchMesh.Optimize();
		patchMesh.RecalculateNormals();
		TrackMesh.CalculateMeshTangents(patchMesh);
		patchMesh.RecalculateBounds();
		return patchMesh;
	}


	/// <summary>
	/// Grid patch that snaps vertices onto nearby track edge strips and culls those behind them. It
	/// then removes small triangles, flips downward-facing ones, drops culled and unreferenced
	/// vertices, and appends edge strip triangles.
	/// </summary>
	private Mesh GenerateTerrainPatch(Vector3 min, Vector3 max, Vector3 cellCentre, float cellSize, float cullRadius, List<TrackEdgeSkirt.TrackEdge.Vert>[] weldVerts)
	{
		float cullRadiusSqr = cullRadius * cullRadius;

		float weldThreshold = cellSize;
		float edgeWidth = 0.5f;

		float w = max.x - min.x;
		float h = max.z - min.z;
		int xres = Mathf.CeilToInt(w / cellSize) + 1;
		int yres = Mathf.CeilToInt(h / cellSize) + 1;

		var verts = new Vector3[xres * yres];
		var uvs = new Vector2[xres * yres];

		var culled = new bool[xres * yres];

		var tris = new List<int>();

		for (int y = 0; y < yres; y++)
		{
			for (int x = 0; x < xres; x++)
			{
				int i = y * xres + x;
				Vector3 pos = new Vector3(x * cellSize + min.x, 0, y * cellSize + min.z);
				Vector3 h1 = GetHeightAtWorldPosUsingHeightmap(pos);
				// Snapping for side 1 starts from the result of side 0. A vertex is culled if
				// either side culls it.
				for (int iSide = 0; iSide < weldVerts.Length; iSide++)
				{
					bool cull;
					Vector3 newH1 = SnapToEdge(h1, weldVerts[iSide], edgeWidth, weldThreshold, out cull);
					// Vertices on a patch's left and right borders keep their x, and those on the
					// top and bottom borders keep their z. Corner vertices keep both x and z.
					if (x > 0 && x < xres - 1)
					{
						h1.x = newH1.x;
						h1.y = newH1.y;
					}
					if (y > 0 && y < yres - 1)
					{
						h1.z = newH1.z;
						h1.y = newH1.y;
					}
					if (cull)
					{
						culled[i] = true;
					}
				}
				verts[i] = h1 - cellCentre;
				uvs[i] = GetUVAtWorldPos(h1);
			}
		}

		for (int i = 0; i < verts.Length; i++)
		{
			Vector3 v = verts[i] + cellCentre;
			v.y = 0;
			if (v.sqrMagnitude > cullRadiusSqr || GetTerrainCutMaskAtWorldPos(v) != 0)
			{
				culled[i] = true;
			}
		}

		for (int y = 0; y < yres - 1; y++)
		{
			for (int x = 0; x < xres - 1; x++)
			{
				int tl = (y + 0) * xres + (x + 0); // tri top left
				int bl = (y + 1) * xres + (x + 0);   // tri bottom left
				int tr = (y + 0) * xres + (x + 1); // tri top right
				int br = (y + 1) * xres + (x + 1); // tri bottom right

				if (!culled[bl])
				{
					if (!culled[tl] && !culled[tr])
					{
						tris.Add(tl);
						tris.Add(bl);
						tris.Add(tr);
					}

					if (!culled[tr] && !culled[br])
					{
						tris.Add(tr);
						tris.Add(bl);
						tris.Add(br);
					}
				}
			}
		}

		List<Vector3> vertList = verts.ToList();
		List<Vector2> uvList = uvs.ToList();
		// Both passes work on indices into the full vertex list, so they must run before
		// RemoveCulledVerts reindexes it. Edge strips come last so their appended vertices are not
		// touched by the culled array.
		debugNumZeroAreaTris += RemoveZeroAreaTriangles(tris, vertList, uvList);
		debugFlippedBackfacingTris += FlipBackFacingTriangles(tris, vertList, uvList);

		RemoveCulledVerts(culled, tris, vertList, uvList);

		GenerateEdgeStrips(edgeWidth, cellCentre, weldVerts, tris, vertList, uvList);

		Mesh patchMesh = new Mesh();
		patchMesh.Clear();
		patchMesh.vertices = vertList.ToArray();
		patchMesh.uv = uvList.ToArray();
		patchMesh.triangles = tris.ToArray();
		patchMesh.Optimize();
		patchMesh.RecalculateNormals();
		TrackMesh.CalculateMeshTangents(patchMesh);
		patchMesh.RecalculateBounds();
		return patchMesh;

	}

	
	/// <summary>
	/// For every edge vertex it appends a pair: the nearest grid vertex within 8 units horizontally
	/// of pos + right × edgeWidth, or that offset point if none is found, plus the track vertex
	/// itself. Consecutive pairs are joined into quads.
	/// </summary>
	public void GenerateEdgeStrips(float edgeWidth, Vector3 cellCentre, List<TrackEdgeSkirt.TrackEdge.Vert>[] edgeVerts, List<int> tris, List<Vector3> verts, List<Vector2> uvs)
	{
		// Only the vertices that existed before this call are searched, so strip vertices never
		// snap to other strip vertices.
		int standardVertsOnly = verts.Count;
		int totalVerts = verts.Count;

		for (int iSide = 0; iSide < edgeVerts.Length; iSide++)
		{
			for (int i = 0; i < edgeVerts[iSide].Count; i++)
			{
				Vector3[] hAndGround = new Vector3[2];
				var trackVert = edgeVerts[iSide][i];
				hAndGround[0] = trackVert.pos + trackVert.right * edgeWidth;
				hAndGround[1] = trackVert.pos;

				Vector3 centreh = hAndGround[0];
				centreh.y = 0;
				float distTol = 8;
				float nearestDist = distTol;
				for (int j = 0; j < standardVertsOnly; j++)
				{
					Vector3 h = verts[j] + cellCentre;
					h.y = 0;
					float dist = Vector3.Distance(h, centreh);
					if (dist < nearestDist)
					{
						nearestDist = dist;
						hAndGround[0] = verts[j] + cellCentre;
					}
				}
				if (nearestDist == distTol)
				{
					Debug.LogWarning("Nearest vert not found!");
				}

				// Side 0 adds the ground vertex first and side 1 adds the upper vertex first, so
				// the quad winding is mirrored between the two sides.
				int dir = iSide <= 0 ? -1 : 1;
				int startIdx = dir > 0 ? 0 : 1;
				for (int iStrip = startIdx; iStrip < 2 && iStrip >= 0; iStrip += dir)
				{
					Vector3 h = hAndGround[iStrip];
					Vector3 v = hAndGround[iStrip] - cellCentre;
					verts.Add(v);
					uvs.Add(GetUVAtWorldPos(h));
				}

				totalVerts += 2;

				// Joins this pair to the previous one only if their first vertices lie less than
				// 10 units apart. With n = totalVerts, the previous pair is n-4, n-3 and the
				// current pair is n-2, n-1. When i is 0 no quad is made, so the two sides are
				// never joined.
				if (i != 0 && Vector3.Distance(verts[totalVerts - 2], verts[totalVerts - 4]) < 10)
				{
					tris.Add(totalVerts - 2 - 1);
					tris.Add(totalVerts - 2 - 2);
					tris.Add(totalVerts - 1);
					tris.Add(totalVerts - 1);
					tris.Add(totalVerts - 2 - 2);
					tris.Add(totalVerts - 2);
				}
			}
		}
	}

	/// <summary>
	/// Drops triangles with an area under 1.5 square units; a full half-cell at cellSize 5 has an
	/// area of 12.5. Indices are marked -1 first, so the loop's positions stay valid until the
	/// single RemoveAll.
	/// </summary>
	public int RemoveZeroAreaTriangles(List<int> tris, List<Vector3> verts, List<Vector2> uvs)
	{
		int numRemoved = 0;
		for (int i = 0; i <= tris.Count - 3; i += 3)
		{
			Vector3 v0 = verts[tris[i + 0]];
			Vector3 v1 = verts[tris[i + 1]];
			Vector3 v2 = verts[tris[i + 2]];
			float area = 0.5f * Vector3.Cross(v2 - v0, v1 - v0).magnitude;
			if (area < 1.5f)
			{
				tris[i + 0] = -1;
				tris[i + 1] = -1;
				tris[i + 2] = -1;
				numRemoved++;
			}
		}
		tris.RemoveAll(t => t < 0);
		return numRemoved;
	}

	/// <summary>
	/// Reverses the winding of any triangle whose cross product has a y component below 0.1. This
	/// includes near-vertical triangles as well as downward-facing ones.
	/// </summary>
	public int FlipBackFacingTriangles(List<int> tris, List<Vector3> verts, List<Vector2> uvs)
	{
		int numFlipped = 0;
		for (int i = 0; i <= tris.Count - 3; i += 3)
		{
			Vector3 v0 = verts[tris[i + 0]];
			Vector3 v1 = verts[tris[i + 1]];
			Vector3 v2 = verts[tris[i + 2]];
			var cross = Vector3.Cross(v1 - v0, v2 - v0);
			if (cross.y < 0.1f)
			{
				int oi0 = tris[i + 0];
				int oi1 = tris[i + 1];
				int oi2 = tris[i + 2];
				tris[i + 0] = oi0;
				tris[i + 1] = oi2;
				tris[i + 2] = oi1;
				numFlipped++;
			}
		}
		return numFlipped;
	}

	/// <summary>
	/// Walks the original vertex order with i, while vIdx tracks the same vertex's position in the
	/// shrinking lists. Removing a vertex that is culled or unreferenced shifts every higher index
	/// down by one. The culled array must therefore have one entry per vertex that existed before
	/// the patch's own additions.
	/// </summary>
	public void RemoveCulledVerts(bool[] culled, List<int> tris, List<Vector3> verts, List<Vector2> uvs)
	{

		// now remove culled verts
		int vIdx = 0;
		for (int i = 0; i < culled.Length; i++)
		{
			if (culled[i] || !tris.Contains(vIdx))
			{
				verts.RemoveAt(vIdx);
				uvs.RemoveAt(vIdx);
				for (int t = 0; t < tris.Count; t++)
				{
					if (tris[t] > vIdx)
					{
						tris[t]--;
					}
				}
			}
			else
			{
				vIdx++;
			}
		}
	}


	/// <summary>
	/// Finds the nearest strip segment, offset by right × edgeWidth, within 12 units horizontally.
	/// Segments 10 units or longer are skipped as gaps, and the list does not wrap around. With
	/// weldDist 5 and edgeWidth 0.5, a point 4.6 units behind the strip is culled, 4.4 behind is
	/// projected onto it, and 7 in front is returned unchanged.
	/// </summary>
	public static Vector3 SnapToEdge(Vector3 point, List<TrackEdgeSkirt.TrackEdge.Vert> edgeVerts, float edgeWidth, float weldDist, out bool cull)
	{
		cull = false;
		int lastBestStrip = -1;
		float closestDist = 12;
		Vector3 closestPoint = Vector3.zero;

		Vector3 point2d = FlattenTo2D(point);
		for (int i = 0; i < edgeVerts.Count - 1; i++) 
		{
			Vector3 start3d = edgeVerts [i].pos + edgeVerts [i].right * edgeWidth;
			Vector3 end3d = edgeVerts [i + 1].pos + edgeVerts [i + 1].right * edgeWidth;

			Vector3 start = FlattenTo2D (start3d);
			Vector3 end = FlattenTo2D (end3d);


			if (Vector3.Distance (start, end) < 10) {
				Vector3 closest = Math3d.ProjectPointOnLineSegment (start, end, point2d);
				float dist = Vector3.Distance (closest, point2d);	
				if (dist < closestDist) {
					lastBestStrip = i;
					closestDist = dist;
					closestPoint = closest;
				}
			}
		}

		if (lastBestStrip >= 0) 
		{
			int idx = lastBestStrip;

			// The side test uses the right vector of the segment's start vertex.
			Vector3 trackRightDir = FlattenTo2D (edgeVerts [idx].right).normalized;
			Vector3 hVecDir = (point2d - closestPoint).normalized;
			float dot = Vector3.Dot (trackRightDir, hVecDir);
			if (dot < 0) {
				if (closestDist > weldDist - edgeWidth) {
					// vert is on the wrong side of strip edge
					// we are just before the beginning of the strip
					cull = true;
					return point;
				}
			}

			if (closestDist < weldDist) 
			{
				// project h onto edge strip
				Vector3 v0pos = edgeVerts [idx].pos + edgeVerts [idx].right * edgeWidth;
				Vector3 v1pos = edgeVerts [idx + 1].pos + edgeVerts [idx + 1].right * edgeWidth;

				// Projecting onto the 3D segment gives the point the strip's own height as well as
				// its position.
				Vector3 prot = Math3d.ProjectPointOnLineSegment (v0pos, v1pos, point);

				cull = false;
				return prot;
			}

		}
		cull = false;
		return point;
	}

	/// <summary>
	/// Drops height so that distances and projections are measured in the horizontal plane only.
	/// </summary>
	private static Vector3 FlattenTo2D(Vector3 v)
	{
		return new Vector3(v.x, 0, v.z);
	}

}
}

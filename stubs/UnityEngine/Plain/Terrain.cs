// Stand-in for Unity's Terrain, TerrainData, SplatPrototype and TerrainCollider: store what they are given (engine stand-in; see README).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Holds terrain data as given: heights are clamped to 0..1 on write, and SampleHeight reads
	/// them back by bilinear sampling.
	/// </summary>
	public sealed class SplatPrototype
	{
		public Texture2D texture;
		public Vector2 tileSize = new Vector2(15f, 15f);
	}

	public sealed class TerrainData : Object
	{
		float[,] heights = new float[33, 33];
		public Vector3 size;
		public SplatPrototype[] splatPrototypes = new SplatPrototype[0];

		public int heightmapResolution
		{
			get { return heights.GetLength(0); }
			set { heights = new float[value, value]; }
		}

		public void SetHeights(int xBase, int yBase, float[,] values)
		{
			for (int y = 0; y < values.GetLength(0) && yBase + y < heights.GetLength(0); y++)
				for (int x = 0; x < values.GetLength(1) && xBase + x < heights.GetLength(1); x++)
					heights[yBase + y, xBase + x] = Math.Clamp(values[y, x], 0f, 1f);
		}

		internal float Sample(float u, float v)
		{
			int n = heights.GetLength(0) - 1;
			float x = Math.Clamp(u, 0f, 1f) * n, y = Math.Clamp(v, 0f, 1f) * n;
			int x0 = (int)x, y0 = (int)y, x1 = Math.Min(x0 + 1, n), y1 = Math.Min(y0 + 1, n);
			return Mathf.Lerp(Mathf.Lerp(heights[y0, x0], heights[y0, x1], x - x0), Mathf.Lerp(heights[y1, x0], heights[y1, x1], x - x0), y - y0);
		}
	}

	public class Terrain : Behaviour
	{
		public TerrainData terrainData;
		public float heightmapPixelError = 5f;
		public int heightmapMaximumLOD;
		public float basemapDistance = 1000f;
		public bool castShadows = true;
		public Material materialTemplate;

		public static GameObject CreateTerrainGameObject(TerrainData assignTerrain)
		{
			var go = new GameObject("Terrain");
			go.AddComponent<Terrain>().terrainData = assignTerrain;
			go.AddComponent<TerrainCollider>();
			return go;
		}

		public float SampleHeight(Vector3 worldPosition)
		{
			var d = terrainData;
			if (d == null || d.size.x <= 0f || d.size.z <= 0f) return 0f;
			var p = worldPosition - transform.position;
			return d.Sample(p.x / d.size.x, p.z / d.size.z) * d.size.y;
		}

		/// <summary>
		/// Does nothing here, where Unity links the neighbouring terrains.
		/// </summary>
		public void SetNeighbors(Terrain left, Terrain top, Terrain right, Terrain bottom)
		{
		}

		/// <summary>
		/// Empty here; Unity applies pending terrain changes.
		/// </summary>
		public void Flush()
		{
		}
	}

	public class TerrainCollider : Behaviour
	{
	}
}

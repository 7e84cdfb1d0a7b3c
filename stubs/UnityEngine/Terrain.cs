// Stand-in for the Unity engine: Terrain, TerrainData (heights, alphamaps, splat prototypes, size) and SplatPrototype.
using System;

namespace UnityEngine
{
	/// <summary>
	/// A ground texture layer of a terrain.
	/// </summary>
	public class SplatPrototype
	{
		public Texture2D texture;
		public Texture2D normalMap;
		public Vector2 tileSize = new Vector2(15f, 15f);
		public Vector2 tileOffset;
	}

	/// <summary>
	/// Terrain data: a square heightmap (values 0..1 scaled by size.y), alphamaps per splat layer and the world size.
	/// Arrays are indexed [y, x] as in the engine.
	/// </summary>
	public class TerrainData : Object
	{
		private int heightRes = 33;
		private float[,] heights = new float[33, 33];
		private int alphaRes = 16;
		private float[,,] alphamaps = new float[16, 16, 0];
		private SplatPrototype[] splats = new SplatPrototype[0];
		private Vector3 terrainSize = new Vector3(1000f, 600f, 1000f);
		public int baseMapResolution = 1024;
		private int detailRes = 1024;

		public int heightmapResolution
		{
			get { return heightRes; }
			set
			{
				heightRes = Math.Max(1, value);
				heights = new float[heightRes, heightRes];
			}
		}

		public int heightmapWidth { get { return heightRes; } }
		public int heightmapHeight { get { return heightRes; } }

		public Vector3 size
		{
			get { return terrainSize; }
			set { terrainSize = value; }
		}

		public int alphamapResolution
		{
			get { return alphaRes; }
			set
			{
				alphaRes = Math.Max(1, value);
				alphamaps = new float[alphaRes, alphaRes, splats.Length];
			}
		}

		public int alphamapWidth { get { return alphaRes; } }
		public int alphamapHeight { get { return alphaRes; } }
		public int alphamapLayers { get { return splats.Length; } }

		public SplatPrototype[] splatPrototypes
		{
			get { return splats; }
			set
			{
				splats = value ?? new SplatPrototype[0];
				alphamaps = new float[alphaRes, alphaRes, splats.Length];
			}
		}

		public int detailResolution { get { return detailRes; } }

		public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
		{
			detailRes = detailResolution;
		}

		public void SetHeights(int xBase, int yBase, float[,] values)
		{
			for (int y = 0; y < values.GetLength(0) && yBase + y < heightRes; y++)
				for (int x = 0; x < values.GetLength(1) && xBase + x < heightRes; x++)
					heights[yBase + y, xBase + x] = Mathf.Clamp01(values[y, x]);
		}

		public float GetHeight(int x, int y)
		{
			x = Math.Min(Math.Max(x, 0), heightRes - 1);
			y = Math.Min(Math.Max(y, 0), heightRes - 1);
			return heights[y, x] * terrainSize.y;
		}

		/// <summary>
		/// Height in world units at normalized coordinates (0..1), blended between the four nearest samples.
		/// </summary>
		public float GetInterpolatedHeight(float x, float y)
		{
			float fx = Mathf.Clamp01(x) * (heightRes - 1), fy = Mathf.Clamp01(y) * (heightRes - 1);
			int x0 = (int)fx, y0 = (int)fy;
			float tx = fx - x0, ty = fy - y0;
			float bottom = GetHeight(x0, y0) * (1 - tx) + GetHeight(x0 + 1, y0) * tx;
			float top = GetHeight(x0, y0 + 1) * (1 - tx) + GetHeight(x0 + 1, y0 + 1) * tx;
			return bottom * (1 - ty) + top * ty;
		}

		public void SetAlphamaps(int x, int y, float[,,] map)
		{
			int layers = Math.Min(map.GetLength(2), alphamaps.GetLength(2));
			for (int j = 0; j < map.GetLength(0) && y + j < alphaRes; j++)
				for (int i = 0; i < map.GetLength(1) && x + i < alphaRes; i++)
					for (int l = 0; l < layers; l++)
						alphamaps[y + j, x + i, l] = map[j, i, l];
		}
	}

	/// <summary>
	/// A terrain in the scene: its data and its height under a world point.
	/// </summary>
	public class Terrain : Behaviour
	{
		public TerrainData terrainData;

		public static Terrain activeTerrain
		{
			get { return FindObjectOfType<Terrain>(); }
		}

		public void Flush()
		{
		}
	}
}

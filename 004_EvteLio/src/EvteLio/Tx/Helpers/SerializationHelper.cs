using UnityEngine;

namespace EvteLio.Tx.Helpers
{
	/// <summary>
	/// Turns Unity values into plain data for level files and back: vectors as float arrays,
	/// terrain heights and splat weights from the level's images.
	/// </summary>
	public static class SerializationHelper
	{
		public static float[] Vector3ToArray(Vector3 vector)
		{
			return new float[] { vector.x, vector.y, vector.z };
		}

		/// <summary>
		/// Sets each terrain height from the grey value (red channel) of the image, sampled over
		/// the whole heightmap so any image size fits.
		/// </summary>
		public static void TerrainTextureToHeightmap(TerrainData terrainData, Texture2D heightmap)
		{
			int width = terrainData.heightmapWidth;
			int height = terrainData.heightmapHeight;
			float[,] heights = new float[height, width];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int px = width > 1 ? x * (heightmap.width - 1) / (width - 1) : 0;
					int py = height > 1 ? y * (heightmap.height - 1) / (height - 1) : 0;
					heights[y, x] = heightmap.GetPixel(px, py).r;
				}
			}
			terrainData.SetHeights(0, 0, heights);
		}

		/// <summary>
		/// Each image holds three splat layers in its red, green and blue channels, in prototype
		/// order: image 0 has layers 0-2, image 1 layers 3-5 and so on.
		/// </summary>
		public static void TexturesToTerrainSplatmaps(TerrainData terrainData, Texture2D[] maps)
		{
			int width = terrainData.alphamapWidth;
			int height = terrainData.alphamapHeight;
			int layers = terrainData.alphamapLayers;
			float[,,] alphamaps = new float[height, width, layers];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					for (int layer = 0; layer < layers; layer++)
					{
						Texture2D map = maps[layer / 3];
						int px = width > 1 ? x * (map.width - 1) / (width - 1) : 0;
						int py = height > 1 ? y * (map.height - 1) / (height - 1) : 0;
						Color color = map.GetPixel(px, py);
						alphamaps[y, x, layer] = layer % 3 == 0 ? color.r : (layer % 3 == 1 ? color.g : color.b);
					}
				}
			}
			terrainData.SetAlphamaps(0, 0, alphamaps);
		}
	}
}

using System.Collections.Generic;
using EvteLio.Tx.Entities.Grid;
using UnityEngine;

namespace EvteLio.Tx.View.Entities
{
	/// <summary>
	/// Scene view of the grid model. It is linked, not created: the object in the scene keeps it.
	/// Tile (i, j) has its centre at the grid's position plus (i, 0, j) times scale, so a world
	/// point belongs to the tile whose centre is nearest.
	/// </summary>
	public class GridView : EntityView, IGridView
	{
		/// <summary>
		/// Width of one tile in world units; InitView sets it to the block size.
		/// </summary>
		public float scale = 1f;

		private List<GridTile> tiles = new List<GridTile>();
		private int m;
		private int n;

		public Vector3 position
		{
			get { return transform.position; }
		}

		public GridTileType TileType
		{
			get { return GridTileType.Square; }
		}

		public Transform MainContainer
		{
			get { return transform; }
		}

		protected override void InitView()
		{
			scale = TXSetup.blockSize.x;
			GridModel model = GetEntity<GridModel>();
			m = model.M;
			n = model.N;
			tiles.Clear();
			foreach (TileModel tile in model.Tiles)
			{
				tiles.Add(new GridTile(this, tile.Id, tile.IPos, tile.JPos));
			}
		}

		public override void Clear()
		{
			tiles.Clear();
		}

		public GridTile GetTile(int id)
		{
			if (id < 0 || id >= tiles.Count)
			{
				return null;
			}
			return tiles[id];
		}

		/// <summary>
		/// Null when the point lies outside the grid.
		/// </summary>
		public GridTile GetTile(Vector3 worldPosition)
		{
			Vector3 local = worldPosition - position;
			int i = Mathf.RoundToInt(local.x / scale);
			int j = Mathf.RoundToInt(local.z / scale);
			if (i < 0 || i >= m || j < 0 || j >= n)
			{
				return null;
			}
			return GetTile(i * n + j);
		}

		public void ObjectPosedToTile(GridTile tile, GameObject obj)
		{
			obj.transform.position = tile.GetObjectPosition();
		}

		public GameObject GetStatePrefab(string stateName)
		{
			return null;
		}

		public bool IsStateInvisible(string stateName)
		{
			return false;
		}
	}
}

using UnityEngine;

namespace EvteLio.Tx.View.Entities
{
	/// <summary>
	/// View side of one grid tile: its id (the model tile's id) and where an object standing on it
	/// is placed in the world.
	/// </summary>
	public class GridTile
	{
		private readonly GridView grid;
		private readonly int id;
		private readonly int iPos;
		private readonly int jPos;

		public GridTile(GridView grid, int id, int iPos, int jPos)
		{
			this.grid = grid;
			this.id = id;
			this.iPos = iPos;
			this.jPos = jPos;
		}

		public int GetId()
		{
			return id;
		}

		/// <summary>
		/// Centre of the tile on the grid's plane: row i along x and column j along z, one grid
		/// scale apart.
		/// </summary>
		public Vector3 GetObjectPosition()
		{
			return grid.position + new Vector3(iPos * grid.scale, 0, jPos * grid.scale);
		}

		public override string ToString()
		{
			return "GridTile " + id + " [" + iPos + "; " + jPos + "]";
		}
	}
}

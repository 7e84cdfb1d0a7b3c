using EvteLio.Tx.View.Entities;
using UnityEngine;

namespace EvteLio.Tx.Controller
{
	/// <summary>
	/// First receiver of pointer input on the tactical map, told before the input message goes
	/// out. It keeps what the pointer is over and what was last pressed; the representation acts
	/// on the message.
	/// </summary>
	public class GameController
	{
		private GridTile overTile = null;
		private GridTile pressedTile = null;
		private GameObject overObject = null;

		public void TileClicked(GridTile tile, TileClickType type, int mb)
		{
			if (type == TileClickType.Over)
			{
				overTile = tile;
				overObject = null;
				return;
			}
			pressedTile = tile;
			Debug.Log(7, "GameController: tile " + tile + " " + type + " mb " + mb);
		}

		public void ObjectClicked(GameObject obj, TileClickType type, int mb)
		{
			if (type == TileClickType.Over)
			{
				overObject = obj;
				overTile = null;
				return;
			}
			Debug.Log(7, "GameController: object " + obj.name + " " + type + " mb " + mb);
		}

		public void ObjectOut()
		{
			overObject = null;
		}

		public void EmptyClick(TileClickType type, int mb)
		{
			overTile = null;
			if (type != TileClickType.Over)
			{
				pressedTile = null;
			}
		}
	}
}

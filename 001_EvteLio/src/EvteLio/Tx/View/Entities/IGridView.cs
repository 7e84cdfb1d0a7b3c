/*
 * View-side contract for a grid: it gives its tile shape and root transform, is told when an
 * object is placed on a tile, and gives a prefab and an invisibility flag for each state name.
 */
using UnityEngine;
using EvteLio.Tx;
using EvteLio.Tx.Entities;
using EvteLio.Tx.View;
using EvteLio.Tx.View.Entities;

namespace EvteLio.Tx.View.Entities
{
	public interface IGridView
	{
		GridTileType TileType { get; }

		void ObjectPosedToTile(GridTile tile, GameObject obj);

		Transform MainContainer { get; }

		GameObject GetStatePrefab(string stateName);
		bool IsStateInvisible(string stateName);
	}
}

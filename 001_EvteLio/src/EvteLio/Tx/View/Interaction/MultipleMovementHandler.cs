/*
 * Sends a group of player units to one clicked tile during the game phase. The group is the
 * current turn unit plus every living player unit marked as multiple-selected. Units are ordered
 * by the action-point cost of their path to the target. The cheapest unit gets the target tile
 * itself. Each later unit takes a free tile reached by a search that starts from the tile assigned
 * just before it. Every unit that got a tile then receives a move command.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvteLio;
using EvteLio.Tx;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.View;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Pathfinding;
using GarroTix.NetworkedCombatSystem.Model.Phases;

namespace EvteLio.Tx.View.Interaction
{
	public class MultipleMovementHandler
	{
		private static MultipleMovementHandler instance;

		private MultipleMovementHandler ()
		{
		}

		public static MultipleMovementHandler Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new MultipleMovementHandler ();
				}
				return instance;
			}
		}

		public bool CanSelectMultipleUnits(JAFUnit unit)
		{
			// Adding a unit to the group requires a Control key held, the unit to have no running
			// command, and the game phase.
			return (Input.GetKey (KeyCode.LeftControl) || Input.GetKey (KeyCode.RightControl)) && unit.CurrentCommand == null && MissionModel.Instance.IsPhase<GamePhase> ();
		}

		public bool ShouldDoMultipleMovement()
		{
			if (!MissionModel.Instance.IsPhase<GamePhase> ())
			{
				return false;
			}
			return HasMultipleSelection ();
		}

		public bool HasMultipleSelection()
		{
			foreach (JAFUnit unit in MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Player))
			{
				if (unit.MultipleSelected)
				{
					return true;
				}
			}
			return false;
		}

		public void PerformMultiMovement(JAFTileModel tile)
		{
			var multipleUnits = GetMultipleSelectedUnits ();
			// If any group member is still running a command, the whole move is dropped and no
			// unit is given a tile.
			foreach (var unit in multipleUnits)
			{
				if (unit.CurrentCommand != null)
				{
					return;
				}
			}

			Dictionary<int, JAFTileModel> unitTiles = new Dictionary<int, JAFTileModel>();

			// Units with no usable path are already removed here, so they never get a tile or a
			// command.
			var sortedUnits = GetSortedUnitsByPathDistance (multipleUnits, tile);
			if (sortedUnits.Count == 0)
			{
				return;
			}

			// Setup closest unit
			JAFUnit firstUnit = sortedUnits[0];
			sortedUnits.RemoveAt (0);
			unitTiles [firstUnit.Id] = tile;

			var nextTile = tile;
			// Setup group units
			while (sortedUnits.Count > 0)
			{
				var unit = sortedUnits [0];
				sortedUnits.RemoveAt (0);
				// This set is rebuilt from every claimed tile on each pass, so the search cannot
				// hand out a tile that is already taken.
				Hashtable tileIds = new Hashtable ();
				foreach (var takenTiles in unitTiles.Values)
				{
					tileIds [takenTiles.Id] = takenTiles;
				}
				var newTile = SearchAccessibleTile (unit, nextTile, tileIds);
				if (newTile == null)
				{
					// The unit stays unassigned and nextTile is unchanged, so the next unit
					// searches from the same anchor.
					continue;
				}
				nextTile = newTile;
				unitTiles [unit.Id] = newTile;
			}
			foreach (var unit in multipleUnits)
			{
				JAFTileModel unitTile;
				if (!unitTiles.TryGetValue (unit.Id, out unitTile))
				{
					continue;
				}
				EvteLio.Tx.TXC.GameManager.ExecuteCommand (new Commands.MoveUnitCommand (unitTile, true), unit);
			}
		}

		private List<JAFUnit> GetMultipleSelectedUnits()
		{
			JAFUnit selectedUnit = EvteLio.Tx.TXC.TurnController.GetCurrentUnit ();
			List<JAFUnit> multipleUnits = new List<JAFUnit> ();
			foreach (JAFUnit unit in MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Player))
			{
				// The current turn unit is always included, even when it is not marked.
				if (!unit.MultipleSelected && unit != selectedUnit)
				{
					continue;
				}
				multipleUnits.Add (unit);
			}
			return multipleUnits;
		}

		private List<JAFUnit> GetSortedUnitsByPathDistance(List<JAFUnit> multipleUnits, JAFTileModel tile)
		{
			var distances = new Dictionary<int, int> ();
			// We need sort units, so we should find pathes from units to tile
			foreach (var unit in multipleUnits)
			{
				var path = Commands.MoveUnitCommand.CalculateFastPath (unit.SafeTile, tile);
				// Error calculating path!
				if (path == null ||
				   path.Count < 2)
				{
					Debug.LW ("Cannot get path to the tile " + tile + "; for unit: " + unit.Dump ());
					distances [unit.Id] = -1;
					continue;
				}
				distances [unit.Id] = path[path.Count - 1].AP;
			}
			var sortedUnits = new List<JAFUnit> ();
			foreach (var unit in multipleUnits)
			{
				if (distances [unit.Id] == -1)
				{
					continue;
				}
				sortedUnits.Add (unit);
			}
			// Sorts by ascending cost: for costs 4 and 7, 4 - 7 = -3, so the 4-AP unit comes
			// first.
			sortedUnits.Sort ((JAFUnit u1, JAFUnit u2) => {
				return distances[u1.Id] - distances[u2.Id];
			});
			return sortedUnits;
		}

		private JAFTileModel SearchAccessibleTile(JAFUnit unit, JAFTileModel tile, Hashtable takenTileIds)
		{
			Dictionary<int, WavePathNode> pathNodes;
			PathHelper.Instance.Search (unit, tile, -1, delegate(JAFUnit u, JAFTileModel t1, JAFTileModel t2) {
				// The step is blocked when the target tile is already claimed or a standing unit
				// cannot pass from t1 to t2.
				if (takenTileIds[t2.Id] != null || !PathRules.TestAccess(null, UnitStance.Standing, t1, t2))
				{
					return true;
				}
				return false;
			}, delegate(JAFUnit u, JAFTileModel t) {
				return true;
			}, out pathNodes);
			// Returns the first enumerated node whose tile is not the anchor, or null if there is
			// none.
			foreach (var node in pathNodes.Values)
			{
				if (node.Tile != tile)
				{
					return node.Tile;
				}
			}
			return null;
		}
	}
}

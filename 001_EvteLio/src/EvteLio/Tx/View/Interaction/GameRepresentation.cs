/*
 * Keeps the current unit's interaction state and handles grid input. UpdateView clears and then
 * rebuilds the reachable tiles, the path search nodes and the attackable units, except in
 * GamePhase, and pushes highlights to ViewManager. Hover events drive path previews and GUI broker
 * messages. Left clicks go to the GameCommandHandler created in InitCommandHandler, which reads
 * MovableTiles and AttackableEnemies to validate moves and attacks. Right clicks open the radial
 * menu or select a unit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Evtelio.JAF.Items;
using EvteLio.Tx;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Messages;
using EvteLio.Tx.Pathfinding;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model.Phases;

namespace EvteLio.Tx.View.Interaction
{
    public class GameRepresentation : Representation
    {
        public GameRepresentation() : base()
        {
        }

        public static readonly string ID = "GameRepresentation";
		/// <summary>
		/// Filled by the path search. It stays null after UpdateView when the search is skipped,
		/// and that null is still passed to ShowPathOutline.
		/// </summary>
		private Dictionary<int, WavePathNode> moveNodes;
		private List<JAFUnit> attackableEnemies = new List<JAFUnit>();
		private List<JAFTileModel> movableTiles = new List<JAFTileModel>();

        protected override void InitCommandHandler()
        {
            commandHandler = new GameCommandHandler(this);
        }

		/// <summary>
		/// Searches from the unit's tile with its IAP budget and records the tile of every node
		/// reached. Units with no AP get nothing.
		/// </summary>
		private void GatherMovableTiles(JAFUnit unit)
		{
			if (unit.AP <= 0)
			{
				return;
			}
			PathHelper.Instance.Search(unit, unit.SafeTile, unit.IAP, null, null, out moveNodes);

			foreach (var node in moveNodes.Values)
			{
				var tileFromNode = node.Tile;
				movableTiles.Add(tileFromNode);
			}
		}

		/// <summary>
		/// Adds the unit on every occupied tile the weapon can reach; this method applies no
		/// faction filter.
		/// </summary>
		private void GatherAttackableEnemies(JAFUnit unit)
		{
			var weapon = unit.GetEquippedWeapon();

            if (weapon == null)
			{
				return;
			}

            foreach (JAFTileModel availableTile in weapon.GetAvailableTiles())
            {
                // No hay unidad
                if (availableTile.IsEmpty())
                {
                    continue;
                }

				attackableEnemies.Add(availableTile.Unit);
			}
		}

		/// <summary>
		/// Environment units are not handled yet. The current unit opens its own tile's menu,
		/// another friendly unit is selected, and an enemy opens a menu on that unit.
		/// </summary>
		private void HandleUnitRightClick(JAFUnit clickedUnit)
		{
			var clickedUnitView = clickedUnit.View;
			var currentUnit = TXC.TurnController.GetCurrentUnit();

			if (clickedUnitView.Unit.Controller == UnitControllerType.Environment)
			{
				Debug.LW("Implement right clicking on NPC here");
				return;
			}

			if (!clickedUnitView.Unit.IsEnemy(currentUnit))
			{
				if (currentUnit == clickedUnitView.Unit)
				{
					TXC.GUIManager.RadialMenu.ShowMenu(currentUnit.SafeTile);
				}
				else
				{
					TXC.GameManager.ExecuteCommand(new SelectUnitCommand(clickedUnitView.Unit, true, false), MissionModel.Instance);
				}
			}
			else
			{
				TXC.GUIManager.RadialMenu.ShowMenu(clickedUnitView.Unit);
			}
		}

		private void HandleEmptyTileHovered(JAFTileModel tile, JAFUnit unit)
		{
			ViewManager.Instance.SelectConfirmationTile(tile);
			ViewManager.Instance.UpdateUnitPathAndAP(unit, tile);
		}

		private void HandleBlockedTileHovered()
		{
			ViewManager.Instance.ClearPath();
			var currentUnitPortrait = TXC.GUIManager.UnitsPanel.GetCurrentPortrait();
            if (currentUnitPortrait != null)
            {
                currentUnitPortrait.UpdateAp();
            }
        }

		private void HandleUnitHovered(JAFUnit hoveredUnit)
		{
			ViewManager.Instance.ClearPath();
			// GUI listeners read the hovered unit from the "unit" key.
			var parameters = new Dictionary<string, object>();
			parameters.Add("unit", hoveredUnit);
			MessageBroker.Instance.Send(CombatViewQueues.GUIMessages, GUIMessages.UnitHovered, parameters, this);
		}

		private void HandleUnitOut(JAFUnit hoveredUnit)
		{
			var parameters = new Dictionary<string, object>();
			parameters.Add("unit", hoveredUnit);
			MessageBroker.Instance.Send(CombatViewQueues.GUIMessages, GUIMessages.UnitOut, parameters, this);
		}

		/// <summary>
		/// Highlights only the destination of a running move; any other state sends an empty list,
		/// which clears the highlight.
		/// </summary>
		private void UpdateCommandMarkups()
		{
			var tilesToHighlight = new List<JAFTileModel>();
			var currentUnit = JAFTurnController.Instance.GetCurrentUnit();
			if (currentUnit == null)
			{
				ViewManager.Instance.SelectMoveDestinationTiles(tilesToHighlight);
				return;
			}

			var currentCommand = currentUnit.CurrentCommand as MoveUnitCommand;
			if(currentCommand != null)
			{
				tilesToHighlight.Add(currentCommand.Tile);
			}

			ViewManager.Instance.SelectMoveDestinationTiles(tilesToHighlight);
		}

		public List<JAFTileModel> MovableTiles
		{
			get
			{
				return movableTiles;
			}
		}

		public List<JAFUnit> AttackableEnemies
		{
			get
			{
				return attackableEnemies;
			}
		}

        /// <summary>
        /// The lists are cleared first so stale entries from the previous unit never remain. Free
        /// units and GamePhase stop before gathering, leaving the lists empty.
        /// </summary>
        public override void UpdateView()
        {
			attackableEnemies.Clear();
			movableTiles.Clear();
			moveNodes = null;

			ViewManager.Instance.ClearGrayout();
			ViewManager.Instance.ClearPathOutline();

			var unit = TXI.TurnController.GetCurrentUnit() as JAFUnit;
			if(unit == null)
			{
				return;
			}

			if (unit.IsFree())
			{
				return;
			}

			UpdateCommandMarkups();

	        if (MissionModel.Instance.IsPhase<GamePhase>())
	        {
		        return;
	        }

            GatherMovableTiles(unit);
			GatherAttackableEnemies(unit);

			ViewManager.Instance.ShowPathOutline(moveNodes, unit);
			ViewManager.Instance.SetEnemiesGrayout(attackableEnemies);
        }

		public override void ClearView()
		{
			ViewManager.Instance.ClearSelection();
		}

		public override void HandleTileHovered(JAFTileModel tile)
		{
			var unit = JAFTurnController.Instance.GetCurrentUnit();

			if(unit == null)
			{
				return;
			}

			// Placeable tiles show path and AP; blocked ones clear the preview and refresh the
			// portrait AP.
			if (tile.CanPlaceUnit(unit, true))
			{
				HandleEmptyTileHovered(tile, unit);
			}
			else
			{
				HandleBlockedTileHovered();
			}
		}

		public override void HandleTileOut(JAFTileModel tile)
		{
			ViewManager.Instance.DeselectConfirmation();
		}

		public override void HandleTileLeftClick(JAFTileModel tile)
		{
			CommandHandler.HandleTileExecution(tile);
		}

		public override void HandleTileRightClick(JAFTileModel tile)
		{
			// Only empty tiles open the menu, and only while a unit has the turn.
			if (tile.IsEmpty())
			{
				var currentUnit = TXC.TurnController.GetCurrentUnit();
				if(currentUnit == null)
				{
					return;
				}

				TXC.GUIManager.RadialMenu.ShowMenu(tile);
			}
		}


		public override void HandleEntityHovered(Entity entity)
        {
			var unit = entity as JAFUnit;
			if (unit != null)
			{
				if(!unit.IsDead())
				{
					HandleUnitHovered(unit);
				}
				else
				{
	                // The corpse's pack is highlighted only when auto-loot would be allowed, that
	                // is, when the check returns anything but -1.
	                var ap = TXC.InteractionManager.GetCommandAP<InventoryCommand>(InventoryManipulation.AutoLoot, null, unit);
	                if (ap != -1)
		            {
	                    unit.View.DeadInventoryPack.Hover();
	                }
				}
			}

		}

		public override void HandleEntityOut(Entity entity)
		{
			var unit = entity as JAFUnit;
			if (unit != null)
			{
				if (!unit.IsDead())
				{
					HandleUnitOut(unit);
				}
				else if (unit.View != null && unit.View.DeadInventoryPack != null)
				{
					unit.View.DeadInventoryPack.Unhover();
				}
			}
		}

		public override void HandleEntityLeftClick(Entity entity)
		{
			commandHandler.HandleEntityExecution(entity);
		}

		public override void HandleEntityRightClick(Entity entity)
		{
			var unit = entity as JAFUnit;
			if (unit != null)
			{
				// Right clicks on dead units are ignored.
				if(!unit.IsDead())
				{
					HandleUnitRightClick(unit);
				}
			}
		}
    }
}

/*
 * Turns player input into game commands for the unit whose turn it is. GetCommandAP reads the
 * command type and its positional arguments, then calls a Check method that returns an AP cost, or
 * -1 when the action is not allowed; outside combat some checks return 0 instead of a cost.
 * PerformCommand and the tile and entity click handlers call matching Perform methods, which check
 * again and then queue commands through TXC.GameManager. Moves and attacks are validated against
 * the owning GameRepresentation's MovableTiles and AttackableEnemies, so its UpdateView must run
 * first for those lists to be current.
 */
using UnityEngine;
using System;
using System.Linq;
using Evtelio.JAF.Items;
using EvteLio.Tx;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model.Phases;

namespace EvteLio.Tx.View.Interaction
{
    public class GameCommandHandler : CommandHandler
    {
        /// <summary>
        /// Casts the base representation with `as`, so this is null if the handler was built with
        /// another Representation type.
        /// </summary>
        public GameRepresentation Representation
        {
            get
            {
                return base.Representation as GameRepresentation;
            }
        }

		public GameCommandHandler(Representation representation) : base(representation)
        {
        }

		/// <summary>
		/// Expected arguments: stance change [stance]; move [tile, stance]; attack [target, aiming,
		/// auto-fire]; inventory [manipulation, item, optional other unit].
		/// </summary>
		public override int GetCommandAP<T>(params object[] arguments)
		{
			if (typeof(T) == typeof(ChangeStanceCommand))
			{
				return CheckChangeStanceAvalable(TXC.TurnController.GetCurrentUnit(), (UnitStance) arguments[0]);
			}

			if (typeof(T) == typeof(MoveUnitCommand))
			{
				return CheckMoveAvalable(TXC.TurnController.GetCurrentUnit(), (JAFTileModel) arguments[0], (UnitStance) arguments[1]);
			}

			if (typeof(T) == typeof(AttackCommand))
			{
				var unit = TXC.TurnController.GetCurrentUnit();
				return CheckAttackAvailable(unit, unit.GetEquippedWeapon(), (JAFUnit) arguments[0], (AimingMode) arguments[1], (AutoFireMode) arguments[2]);
			}

			if (typeof(T) == typeof(InventoryCommand))
			{
				var unit = TXC.TurnController.GetCurrentUnit();
				// The item is read with `as`, so it may be null, as it is for auto-loot; the other
				// unit is read only when a third argument exists.
				return CheckInventoryAvailable(unit, (InventoryManipulation) arguments[0], arguments[1] as JAFUnitItem, arguments.Length > 2 ? (JAFUnit) arguments[2] : null);
			}

			// Unrecognised command types get the same -1 as an unavailable action.
			return -1;
		}

		/// <summary>
		/// Move requests are not dispatched here; movement enters through HandleTileExecution.
		/// </summary>
		public override void PerformCommand<T>(params object[] arguments)
		{
			if (typeof(T) == typeof(AttackCommand))
			{
				PerformAttack(
					TXC.TurnController.GetCurrentUnit(), 
					(JAFUnit) arguments[0], 
					(AimingMode) arguments[1], 
					(AutoFireMode) arguments[2],
					(UnitBodyPart) arguments[3]);
			}
			else if (typeof(T) == typeof(ChangeStanceCommand))
			{
				// One argument means stance only; two means stance plus destination; any other
				// count does nothing.
				if (arguments.Length == 1)
				{
					PerformChangeUnitStance((UnitStance) arguments[0]);
				}
				else if (arguments.Length == 2)
				{
					PerformChangeStanceAndMovement(TXC.TurnController.GetCurrentUnit(), (UnitStance) arguments[0], (JAFTileModel) arguments[1]);
				}
			}
			else if (typeof(T) == typeof(InventoryCommand))
			{
				var unit = TXC.TurnController.GetCurrentUnit();
				PerformInventoryCommand(unit, (InventoryManipulation) arguments[0], arguments[1] as JAFUnitItem, arguments.Length > 2 ? (JAFUnit) arguments[2] : null);
			}
		}

		public override void HandleTileExecution(JAFTileModel tile)
		{
			var unit = TXI.TurnController.GetCurrentUnit() as JAFUnit;

			// When MultipleMovementHandler asks for it, the tile goes to that handler and the
			// single-unit path is skipped.
			if (MultipleMovementHandler.Instance.ShouldDoMultipleMovement())
			{
				MultipleMovementHandler.Instance.PerformMultiMovement(tile);
			}
			else
			{
				PerformMovement(unit, tile);
			}
		}

		/// <summary>
		/// Checks in order: a weapon is equipped, the attacker has enough AP, it is idle, the
		/// target is alive, and the target is in range. Example: a weapon costing 4 AP for the
		/// chosen modes against an attacker with 3 AP returns -1.
		/// </summary>
		private int CheckAttackAvailable(JAFUnit attacker, JAFWeapon weapon, JAFUnit target, AimingMode mode, AutoFireMode autoFireMode)
		{
            if (weapon == null)
			{
				return -1;
			}

            var ap = weapon.GetAPCost(mode, autoFireMode);
            if (attacker.AP < ap)
			{
				return -1;
			}

			if (attacker.CurrentCommand != null)
			{
				return -1;
			}

			if (target.IsDead())
			{
				return -1;
			}

			// Range is the set of tiles the weapon reports; the target's SafeTile must be one of
			// them.
			if (!weapon.GetAvailableTiles().Contains(target.SafeTile))
			{
				return -1;
			}

			return ap;
		}

		/// <summary>
		/// Non-unit entities are ignored. Clicking the current unit itself does nothing.
		/// </summary>
		public override void HandleEntityExecution(Entity entity)
		{
			var unit = entity as JAFUnit;

			if (unit == null)
			{
				return;
			}

			var currentUnit = JAFTurnController.Instance.GetCurrentUnit();

			// An ally clicking a dead hostile asks TXC.InteractionManager to auto-loot, with a
			// null item and the corpse as the other unit.
			if (unit.IsDead() && unit.Faction == UnitFaction.Hostile && currentUnit.Faction == UnitFaction.Ally)
			{
                TXC.InteractionManager.PerformCommand<InventoryCommand> (InventoryManipulation.AutoLoot, null, unit);
				return;
			}

			var unitView = unit.View;
			var representation = Representation;

			if (unit != currentUnit)
			{
				if (unit.ClassID == UnitClassID.NPC)
				{
					PerformDialog(currentUnit, unit);
				}
				else if (unit.IsEnemy(currentUnit))
				{
					// Attacks only enemies gathered in the last UpdateView, aimed normally at the
					// body part under the cursor.
					if(representation.AttackableEnemies.Contains(unit))
					{
						var hoveredBodyPart = unit.View.HitHandler.GetHoveredBodyPart();
						PerformAttack(currentUnit, unit, AimingMode.Normal, AutoFireMode.None, hoveredBodyPart);
					}
				}
				else 
				{
					// Friendly units are selected; the extra flags are passed when
					// MultipleMovementHandler allows several selected units.
					if (MultipleMovementHandler.Instance.CanSelectMultipleUnits(unitView.Unit))
					{
						TXC.GameManager.ExecuteCommand(new SelectUnitCommand(unitView.Unit, false, true), TXI.GameModel);
					}
					else
					{
						TXC.GameManager.ExecuteCommand(new SelectUnitCommand(unitView.Unit), TXI.GameModel);
					}
				}
			}
		}

		private void PerformMovement(JAFUnit unit, JAFTileModel tile)
		{
			if (!tile.CanPlaceUnit(unit, true))
			{
				return;
			}

			var representation = Representation;

			// In combat the destination must be among the tiles reachable with the unit's current
			// AP.
			if (MissionModel.Instance.IsPhase<CombatPhase>() && !representation.MovableTiles.Contains(tile))
			{
				return;
			}

			// An idle unit starts a new move. A unit busy with anything other than a move is left
			// alone.
			var commandForUnit = unit.CurrentCommand as MoveUnitCommand;
			if (commandForUnit == null)
			{
				if (unit.CurrentCommand != null)
				{
					return;
				}

				TXC.GameManager.ExecuteCommand(new MoveUnitCommand(tile, false), unit);
			}
			else
			{
				// In combat a running move cannot be redirected.
				if (MissionModel.Instance.IsPhase<CombatPhase>())
				{
					return;
				}

				// If the move is already running or has been told to stop, a fresh move command is
				// issued. If it is still waiting, its target tile is updated by message.
				if (commandForUnit.State != Command.CommandStates.Waiting || commandForUnit.StopSignalReceived)
				{
					TXC.GameManager.ExecuteCommand(new MoveUnitCommand(tile, false), unit);
				}
				else
				{
					TXI.CommandManager.SendCommandMessage(unit, new MoveUnitCommand.UpdateTile(tile));
				}
			}
		}

		// Execution

		private void PerformAttack(JAFUnit unit, JAFUnit target, AimingMode mode, AutoFireMode autoFire, UnitBodyPart bodyPart)
		{
			var weapon = unit.GetEquippedWeapon();
			
			// Checks again before executing, because entity clicks reach this method directly.
			if(CheckAttackAvailable(unit, weapon, target, mode, autoFire) == -1)
			{
				return;
			}

			TXC.GameManager.ExecuteCommand(new AttackCommand(weapon, target, mode, autoFire, bodyPart), unit);
		}

		private void PerformChangeUnitStance(UnitStance stance)
		{
			var unit = TXC.TurnController.GetCurrentUnit();

			if(unit == null)
			{
				return;
			}

			if (unit.Stance == stance)
			{
				return;
			}

			if(TXC.GameModel.IsPhase<CombatPhase>() && unit.AP < ChangeStanceCommand.GetRequiredAP())
			{
				return;
			}

			// The queue is cleared before the busy check, so queued commands are dropped even when
			// the method then returns.
			unit.ClearCommandQueue();

			// Si tiene un comando que setee su stance, lo para.
			// Con esto, si viene de un move, se interrumpe el move, pero no se deshace la comida de AP
			if (unit.CurrentCommand != null)
			{
				var currentCommandForUnit = unit.CurrentCommand as MoveUnitCommand;
				if (currentCommandForUnit == null)
				{
					return;
				}

				// Stopping the move leaves AP already spent on it spent; the stance command then
				// runs.
				TXI.CommandManager.StopCommand(currentCommandForUnit);
			}

			TXC.GameManager.ExecuteCommand(new ChangeStanceCommand(stance), unit);
		}

		/// <summary>
		/// With no stance change this is plain movement. Otherwise the unit must be idle, and the
		/// stance command is issued before the move so it runs first.
		/// </summary>
		private void PerformChangeStanceAndMovement(JAFUnit unit, UnitStance stance, JAFTileModel tile)
		{
			if (unit.Stance == stance)
			{
				PerformMovement(unit, tile);
				return;
			}

			if (!tile.CanPlaceUnit(unit, true))
			{
				return;
			}

			if (unit.CurrentCommand != null || unit.CommandQueue.Count > 0)
			{
				return;
			}

			TXC.GameManager.ExecuteCommand(new ChangeStanceCommand(stance), unit);
			TXC.GameManager.ExecuteCommand(new MoveUnitCommand(tile, false), unit);
		}

		/// <summary>
		/// An NPC farther away than the dialog distance is first walked to, outside combat only. In
		/// combat the dialog is refused. The dialog command is issued after the move.
		/// </summary>
		private void PerformDialog(JAFUnit unit, JAFUnit npc)
		{
			if (unit.CurrentCommand != null || unit.CommandQueue.Count > 0)
			{
				return;
			}

			var distance = unit.SafeTile.Distance(npc.SafeTile);

			if (distance > TXC.GameRulesSettings.Dialog.MinimumDistanceToStartDialog)
			{
				if (MissionModel.Instance.IsPhase<CombatPhase>())
				{
					return;
				}

	        	var closestAccessibleNodes = npc.GetClosestAccessibleTileInRange(TXC.GameRulesSettings.Dialog.MinimumDistanceToStartDialog);
	        	if (closestAccessibleNodes == null)
	        	{
	        		return;
	        	}

				TXC.GameManager.ExecuteCommand(new MoveUnitCommand(closestAccessibleNodes, false), unit);
			}

			TXC.GameManager.ExecuteCommand(new StartDialogCommand(npc), unit);
		}

		/// <summary>
		/// Returns -1 for the current stance. In combat it returns the stance AP cost if the unit
		/// is idle and can pay it. Outside combat it returns 0.
		/// </summary>
		private int CheckChangeStanceAvalable(JAFUnit unit, UnitStance stance)
		{
			if(stance == unit.Stance)
			{
				return -1;
			}

            if (TXC.GameModel.IsPhase<CombatPhase>())
            {
                if (unit.CurrentCommand != null || unit.CommandQueue.Count > 0)
                {
                    return -1;
                }

                if (unit.AP < ChangeStanceCommand.GetRequiredAP())
                {
                    return -1;
                }

                return ChangeStanceCommand.GetRequiredAP();
            }

            // Outside combat a stance change may interrupt a running move but no other command.
            if (unit.CurrentCommand != null && !(unit.CurrentCommand is MoveUnitCommand))
            {
                return -1;
            }

            return 0;
        }

		private int CheckMoveAvalable(JAFUnit unit, JAFTileModel tile, UnitStance stance)
		{
			if(!tile.CanPlaceUnit(unit, true))
			{
				return -1;
			}

			// Si se mueve con cambio de stance, entonces no se puede encolar
			if (unit.Stance != stance)
			{
				if (unit.CurrentCommand != null || unit.CommandQueue.Count > 0)
				{
					return -1;
				}
			}

			if (unit.CurrentCommand != null)
			{
				if (!(unit.CurrentCommand is MoveUnitCommand))
				{
					return -1;
				}

				if (MissionModel.Instance.IsPhase<CombatPhase>())
				{
					return -1;
				}
			}

			if (TXC.GameModel.IsPhase<CombatPhase>())
			{
				var path = MoveUnitCommand.CalculatePath(unit, stance, tile);
				// A path of fewer than two nodes is rejected; the last node's AP is taken as the
				// path's total cost.
				if (path.Count < 2)
				{
					return -1;
				}

				var ap = path[path.Count - 1].AP;
				if (stance != unit.Stance)
				{
					// Example: a path ending at 6 AP plus a stance cost of 2 gives 8, so a unit
					// with 7 AP gets -1.
					ap += ChangeStanceCommand.GetRequiredAP();
				}

				if (ap > unit.AP)
				{
					return -1;
				}
				return ap;
			}
            else
            {
				return 0;
            }
		}

		/// <summary>
		/// Auto-loot dereferences otherUnit, so it needs a non-null corpse. Example with a loot
		/// range of 1 and the corpse 3 tiles away: in GamePhase this returns 0 and
		/// PerformInventoryCommand walks there; otherwise it returns -1.
		/// </summary>
		private int CheckInventoryAvailable(JAFUnit unit, InventoryManipulation manipulation, JAFUnitItem item, JAFUnit otherUnit)
		{
			if (unit.CurrentCommand != null || unit.CommandQueue.Count > 0)
			{
				return -1;
			}

			var needsToMove = manipulation == InventoryManipulation.AutoLoot && otherUnit.SafeTile.Distance(unit.SafeTile) > TXC.GameRulesSettings.Inventory.AutoLootRange;
			
			if (needsToMove)
			{
				if (unit.CurrentCommand != null || unit.CommandQueue.Count > 0 || !otherUnit.SafeTile.CanPlaceUnit(unit, true))
				{
					return -1;
				}
			}
			
			// GamePhase skips the AP cost entirely.
			if (MissionModel.Instance.IsPhase<GamePhase>())
			{
				return 0;
			}
			
			var ap = InventoryCommand.GetRequiredAP(manipulation);
			
			if (ap > unit.AP)
			{
				return -1;
			}

			if (needsToMove)
			{
				return -1;
			}

			return ap;
		}

		private void PerformInventoryCommand(JAFUnit unit, InventoryManipulation manipulation, JAFUnitItem item, JAFUnit otherUnit)
		{
			var ap = CheckInventoryAvailable(unit, manipulation, item, otherUnit);

			if (ap == -1)
			{
				return;
			}

			// An out-of-range auto-loot first moves onto the corpse's tile; the inventory command
			// is issued after the move.
			if (manipulation == InventoryManipulation.AutoLoot && otherUnit.SafeTile.Distance(unit.SafeTile) > TXC.GameRulesSettings.Inventory.AutoLootRange)
			{
				TXC.GameManager.ExecuteCommand(new MoveUnitCommand(otherUnit.SafeTile, false), unit);
			}

			TXC.GameManager.ExecuteCommand(new InventoryCommand(manipulation, item, otherUnit), unit);
		}
    }
}

/*
 * Maps unit command messages to view reactions for a JAFUnit entity. Init registers one method per
 * message type. Movement messages go to the view's movement handler, and attack messages start the
 * attack on the model and then pass to the weapon manager. Stance changes go to the actor
 * controller. Dialog and inventory messages first send a FinishMessage, then update the dialog
 * display or refresh views and GUI.
 */
using EvteLio.Tx.Commands.Messages;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Commands;
using EvteLio.Tx.View.Interaction;

namespace EvteLio.Tx.View {
	public class JAFUnitMessageHandler : ProcessMessageHandler {
		
		public JAFUnitMessageHandler() {
		}
		
		protected override void Init() {
			AddHandler<MoveUnitCommand.MovementStarted>(ProcessMovementStarted);
			AddHandler<MoveUnitCommand.MovementContinue>(ProcessMovementContinue);
			AddHandler<MoveUnitCommand.HoldMovement>(ProcessMovementOnHold);
			AddHandler<MoveUnitCommand.MovementRedirected>(ProcessMovementRedirected);
			AddHandler<MoveUnitCommand.MovementStopped>(ProcessMovementStopped);
			AddHandler<AttackCommand.AttackPerformed>(ProcessAttackPerformed);
			AddHandler<AttackCommand.AutoAttackPerformed>(ProcessAutoAttackPerformed);
			AddHandler<ChangeStanceCommand.UnitStanceChanged>(ProcessStanceChanged);
			AddHandler<StartDialogCommand.StartDialog>(ProcessDialogStart);
			AddHandler<InventoryCommand.ItemManipulated>(ProcessItemManipulated);
		}
		
		private void ProcessMovementStarted(Entity entity, MoveUnitCommand.MovementStarted message) {
			// Each handler casts with as and uses the view unchecked, relying on the entity being
			// a JAFUnit with a view.
			JAFUnit unit = entity as JAFUnit;
			unit.View.MovementHandler.MoveStarted(message);
		}
		
		private void ProcessMovementContinue(Entity entity, MoveUnitCommand.MovementContinue message) {
			JAFUnit unit = entity as JAFUnit;
			unit.View.MovementHandler.MoveContinue(message);
		}
		
		private void ProcessMovementStopped(Entity entity, MoveUnitCommand.MovementStopped message) {
			JAFUnit unit = entity as JAFUnit;
			unit.View.MovementHandler.MoveStopped(message);
		}
		
		private void ProcessMovementOnHold(Entity entity, MoveUnitCommand.HoldMovement message) {
			JAFUnit unit = entity as JAFUnit;
			unit.View.MovementHandler.MoveOnHold(message);
		}
		
		private void ProcessMovementRedirected(Entity entity, MoveUnitCommand.MovementRedirected message) {
			JAFUnit unit = entity as JAFUnit;
			unit.View.MovementHandler.MoveRedirected(message);
		}
		
		private void ProcessAttackPerformed(Entity entity, AttackCommand.AttackPerformed attackMessage) {
			JAFUnit unit = entity as JAFUnit;
			// The model's attack starts before the view's weapon manager handles the result.
			unit.StartAttack();
			unit.View.WeaponManager.HandleAttack(attackMessage.Result);
		}
		
		private void ProcessAutoAttackPerformed(Entity entity, AttackCommand.AutoAttackPerformed attackMessage) {
			JAFUnit unit = entity as JAFUnit;
			unit.StartAttack();
			unit.View.WeaponManager.HandleAutoAttack(attackMessage);
		}
		
		private void ProcessStanceChanged(Entity entity, ChangeStanceCommand.UnitStanceChanged stanceMessage) {
			var unit = entity as JAFUnit;
			unit.View.ActorController.ChangeStance(stanceMessage.Stance);
		}
		
		private void ProcessDialogStart(Entity entity, StartDialogCommand.StartDialog message) {
			// The FinishMessage is sent before either dialog path runs.
			TXI.CommandManager.SendCommandMessage(entity, new Command.FinishMessage());
			// An NPC with a NameResponse shows its Response text through its unit data panel;
			// otherwise the player and NPC are handed to the Lua handler.
			if(message.Npc.NameResponse != null) {
				TXC.GUIManager.UnitsPanel.GetUnitData(message.Npc.Id).ShowNPCDialog(message.Npc.NameResponse.Response, 4f);
			} else {
				var player = entity as JAFUnit;
				Lua.GameLuaHandler.Instance.ExecuteNpcClicked(player, message.Npc);
			}
		}
		
		private void ProcessItemManipulated(Entity entity, InventoryCommand.ItemManipulated message) {
			// unblock user input
			TXI.CommandManager.SendCommandMessage(entity, new Command.FinishMessage());
			
			// update unit model - weapon, armor etc
			JAFUnit unit = entity as JAFUnit;
			// The acting unit's view is refreshed before its GUI.
			TXC.GameManager.SoftUpdateView(entity);
			
			// update HUD
			TXC.GameManager.UpdateGUI(unit);
			
			// update other unit if present
			if(message.OtherUnit != null) {
				TXC.GameManager.SoftUpdateView(message.OtherUnit);
				TXC.GameManager.UpdateGUI(message.OtherUnit);
			}
			
			// AutoLoot removes the other unit's loot box. This expects OtherUnit to be set, since
			// it is used here without the null check above.
			if(message.Manipulation == InventoryManipulation.AutoLoot) {
				message.OtherUnit.View.RemoveLootObject();
			}
		}
	}
}

/*
 * Reacts on the view side to finished game commands and to combat phase changes. Init maps each
 * message type to one method here, and the base class routes incoming messages to them. The
 * selection, turn-end and spawn handlers first send a FinishMessage back to the entity, then
 * refresh game state, views and GUI. The combat phase handlers only switch music and sounds.
 */
using System.Runtime.Remoting.Messaging;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Combat;
using EvteLio.Tx.Entities;
using static EvteLio.Tx.TXC;
using static EvteLio.Tx.TXI;
using EvteLio.Tx.View;
using EvteLio.Tx.View.Entities;
using UnityEngine;
using Entity = EvteLio.Tx.Entities.Entity;

namespace EvteLio.Tx.View
{
	public class MissionModelMessageHandler : ProcessMessageHandler
	{
		public MissionModelMessageHandler() : base ()
		{
		}

		protected override void Init()
		{
			// Registered from the base constructor; registering the same message type again would
			// replace the earlier handler.
			AddHandler<SelectUnitCommand.UnitSelected>(ProcessUnitSelected);
			AddHandler<SelectUnitCommand.UnitMultipleSelected>(ProcessUnitMultipleSelected);
			AddHandler<EndTurnCommand.TurnEnded>(ProcessTurnEnd);
			AddHandler<CombatPhaseManager.CombatPhaseStarted>(ProcessCombatPhaseStarted);
			AddHandler<CombatPhaseManager.CombatPhaseStopped>(ProcessCombatPhaseStopped);
			AddHandler<SpawnUnitCommand.UnitSpawned>(ProcessUnitSpawned);
		}

		private void ProcessUnitSelected(Entity entity, SelectUnitCommand.UnitSelected message)
		{
			TXI.CommandManager.SendCommandMessage(entity, new Command.FinishMessage());
		    // The stats and inventory panels hear about the unit only after game state, view and
		    // GUI are refreshed; the radial menu opens last, and only when the message asks for
		    // it.
		    TXC.GameManager.ResetUnitsSelectedState();
			TXC.GameManager.SoftUpdateView(message.Unit);
			TXC.GameManager.UpdateGUI();
            GUIManager.Stats.OnUnitSelected(message.Unit);
            GUIManager.InventoryView.OnUnitSelected(message.Unit);

            if (message.ShowRadialAfter)
                GUIManager.RadialMenu.ShowMenu(message.Unit);
        }

		private void ProcessUnitMultipleSelected(Entity entity, SelectUnitCommand.UnitMultipleSelected message)
		{
			TXI.CommandManager.SendCommandMessage(entity, new Command.FinishMessage());
		    TXC.GameManager.UpdateView();
		}

		private void ProcessTurnEnd(Entity entity, EndTurnCommand.TurnEnded turnEndedMessage)
		{
		    // The sound plays only when the player returned by the turn controller at this point
		    // belongs to the Enemy faction.
		    if (TXC.TurnController.GetCurrentPlayer().Faction == EvteLio.Tx.Entities.Units.UnitFaction.Enemy)
		        AudioHandler.Instance.PlayAudio("defuse_success");

            TXI.CommandManager.SendCommandMessage(entity, new Command.FinishMessage());
            TXC.GameManager.ProcessTurnEnd();
		}

		private void ProcessCombatPhaseStarted(Entity entity, CombatPhaseManager.CombatPhaseStarted combatPhaseMessage)
		{
		    // Both phase handlers pick music from AudioHandler's AudioFiles by name and send no
		    // FinishMessage.
		    MusicHandler.Instance.PlayMusic(AudioHandler.Instance.AudioFiles["Tensor"], true);
            AudioHandler.Instance.PlayAudio("defuse_success");
        }

		private void ProcessCombatPhaseStopped(Entity entity, CombatPhaseManager.CombatPhaseStopped combatPhaseMessage)
		{
            MusicHandler.Instance.PlayMusic(AudioHandler.Instance.AudioFiles["Nothin"], true);
		}

		private void ProcessUnitSpawned(Entity entity, SpawnUnitCommand.UnitSpawned message)
		{
			TXI.CommandManager.SendCommandMessage(entity, new Command.FinishMessage());
			// The unit's view is created before UpdateView, so the refresh includes the new unit.
			TXI.EntityManager.AddEntityView(message.Unit);
			TXC.GameManager.UpdateView();
		}
	}
}

/*
 * Switches the command's unit to a new stance, charging AP only while the combat phase is active.
 * It then recomputes visibility and notifies the client, and only a MoveUnitCommand may be queued
 * behind it.
 */
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Commands.Messages;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;

namespace EvteLio.Tx.Commands
{
    public class ChangeStanceCommand : Command
    {
        private UnitStance stance;

        public ChangeStanceCommand(UnitStance stance)
        {
            this.stance = stance;
        }

        public UnitStance Stance
        {
            get { return stance; }
        }

        /// <summary>
        /// A fixed cost of 1 AP, used both for the check and for the deduction.
        /// </summary>
        public static int GetRequiredAP()
        {
            return 1;
        }

        protected override void StartCommand()
        {
            JAFUnit unit = GetEntity<JAFUnit>();
            // Outside the combat phase the AP check and the deduction are skipped, so stance
            // changes cost nothing.
            bool inCombatPhase = TXC.GameModel.IsPhase<GarroTix.NetworkedCombatSystem.Model.Phases.CombatPhase>();            
            // Asking for the stance the unit already has ends with an error before any AP is
            // spent.
            if (unit.Stance == this.stance)
            {
                Debug.LogError("Unit is already in this stance: " + stance + "; " + unit.Dump());
                ApplyTransition(CommandTransitions.ToTerminatedWithError);
                FinishCommand();
                return;
            }
            if (inCombatPhase && unit.AP < GetRequiredAP())
            {
                Debug.LogError("Not enough AP to change stance: " + unit.Dump());
                ApplyTransition(CommandTransitions.ToTerminatedWithError);
                FinishCommand();
                return;
            }
            
            if (inCombatPhase)
            {
                unit.RemoveAP(GetRequiredAP());
            }

            unit.SetStance(this.stance);

            // Runs after SetStance so that visibility is computed for the new stance.
            JAFTileModel.RecheckVisibility(unit);
            SendClientMessage(new UnitStanceChanged(this.stance));
        }

        protected override bool CanQueueNextCommand(Command nextCommand)
        {
            return nextCommand is MoveUnitCommand;
        }

        public class UnitStanceChanged : ClientMessage
        {
            private UnitStance stance;

            public UnitStanceChanged(UnitStance stance)
            {
                this.stance = stance;
            }

            public UnitStance Stance
            {
                get { return stance; }
            }
        }
    }
}

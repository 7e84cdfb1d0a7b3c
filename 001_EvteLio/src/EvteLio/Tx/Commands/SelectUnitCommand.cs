/*
 * Selects a unit for the player whose turn it is and tells the client about it. In single mode the
 * turn controller selects the unit directly. In multiple mode the unit is only flagged as
 * MultipleSelected. StartCommand first runs IsAvailable. A dead unit, or one not owned by the
 * current player, is logged together with the current player and unit, then the command exits with
 * an error and finishes.
 */
using GarroTix.NetworkedCombatSystem;
using EvteLio.Tx.Commands.Messages;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using static EvteLio.Tx.TXC;
using static EvteLio.Tx.TXI;

namespace EvteLio.Tx.Commands
{
    //
    // Server command
    //
    
    public class SelectUnitCommand : Command
    {
        // Show radial after?
        private bool showRadialAfter;

        // Multiple selection mode?
        private bool multipleMode;

        // The unit has to be alive and owned by the current player at execution time.
        private JAFUnit unit;

        /// <summary>
        /// Single selection without showing the radial afterwards.
        /// </summary>
        public SelectUnitCommand(JAFUnit unit)
            : this(unit, false, false)
        {
        }

        public SelectUnitCommand(JAFUnit unit, bool showRadialAfter, bool multipleMode)
        {
            this.unit = unit;
            this.showRadialAfter = showRadialAfter;
            this.multipleMode = multipleMode;
        }

        public JAFUnit Unit
        {
            get { return unit; }
        }

        public bool MultipleMode
        {
            get { return multipleMode; }
        }

        /// <summary>
        /// Checks the unit passed in, not the field; StartCommand passes the field. Ownership is
        /// compared with the turn controller's current player at the moment of the call, not when
        /// the command was created.
        /// </summary>
        public bool IsAvailable(JAFUnit unit)
        {
            return
                !unit.IsDead() &&                                     // unit alive
                unit.OwnerPlayer == TXC.TurnController.GetCurrentPlayer(); // unit is player one
        }

        protected override void StartCommand()
        {
            if (!IsAvailable(unit))
            {
                Debug.LogError("Cannot select unit:  " + unit.Dump());

                // The current player and current unit are logged only when they are non-null,
                // purely to help diagnose the failed selection.
                Player currentplr = TXC.TurnController.GetCurrentPlayer();
                if(currentplr != null)
                {
                    Debug.LW("Current player: " + currentplr.Name);
                }

                JAFUnit current = TXC.TurnController.GetCurrentUnit();
                if(current != null)
                {
                    Debug.LW("Current unit: " + current.Dump());
                }

                ApplyTransition(CommandTransitions.exitedWithError);
                FinishCommand();
                return;
            }
            
            // Multiple mode never calls SelectUnitDirect, so the turn controller's own selection
            // stays as it was.
            if (!multipleMode)
            {
                GarroTix.NetworkedCombatSystem.JAFTurnController.Instance.SelectUnitDirect(unit);
                SendClientMessage(new UnitSelected(unit, showRadialAfter));
            }
            else
            {
                unit.MultipleSelected = true;
                SendClientMessage(new UnitMultipleSelected(unit));
            }
        }

        //
        // Client replies
        //

        public class UnitSelected : ClientMessage
        {
            /// <summary>
            /// showRadialAfter is forwarded to the client unchanged from the command.
            /// </summary>
            private JAFUnit unit;
            private bool showRadialAfter;

            public UnitSelected(JAFUnit unit, bool showRadialAfter)
            {
                this.unit = unit;
                this.showRadialAfter = showRadialAfter;
            }

            public JAFUnit Unit
            {
                get { return unit; }
            }

            public bool ShowRadialAfter
            {
                get { return showRadialAfter; }
            }
        }

        /// <summary>
        /// Sent instead of UnitSelected when the unit was added to a multiple selection.
        /// </summary>
        public class UnitMultipleSelected : ClientMessage
        {
            private JAFUnit unit;

            public UnitMultipleSelected(JAFUnit unit)
            {
                this.unit = unit;
            }

            public JAFUnit Unit
            {
                get { return unit; }
            }
        }
    }
}

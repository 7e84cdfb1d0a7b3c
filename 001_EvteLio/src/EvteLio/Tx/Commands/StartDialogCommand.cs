/*
 * Checks that the command's unit may open a dialog with the given NPC, then sends a StartDialog
 * client message carrying that NPC. If either unit is dead or free, or their tiles are too far
 * apart, the command fails and finishes instead.
 */
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Entities;
using UnityEngine;
using static EvteLio.Tx.TXC;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Commands.Messages;
using System.Linq;

namespace EvteLio.Tx.Commands
{
    public class StartDialogCommand : Command
    {
        private JAFUnit npc;

        public StartDialogCommand(JAFUnit npc)
        {
            this.npc = npc;
        }

        public JAFUnit Npc
        {
            get
            {
                return npc;
            }
        }

        protected override void StartCommand()
        {
            JAFUnit unit = GetEntity<JAFUnit>();

            if (unit.IsDead() || npc.IsDead() ||
                unit.IsFree() || npc.IsFree())
            {
                Debug.LW("Cannot start the dialog because one of the unit is dead or exited");
                // Each failure path applies FAIL, finishes the command and returns, so no message
                // is sent.
                ApplyTransition(CommandTransitions.FAIL);
                FinishCommand();
                return;
            }

            // The limit is inclusive: with a limit of 2, a distance of 2 passes and a distance of
            // 3 fails.
            if (unit.SafeTile.Distance(npc.SafeTile) > GameRulesSettings.Dialog.MinimumDistanceToStartDialog)
            {
                Debug.LW("Cannot start dialog because unit is too afr away from NPC. Should be in range of: " + GameRulesSettings.Dialog.MinimumDistanceToStartDialog);
                ApplyTransition(CommandTransitions.FAIL);
                FinishCommand();
                return;
            }

            // On success the command is not finished here.
            SendClientMessage(new StartDialog(npc));
        }

        /// <summary>
        /// This payload holds only the NPC reference.
        /// </summary>
        public class StartDialog : ClientMessage
        {
            private JAFUnit npc;

            public StartDialog(JAFUnit npc)
            {
                this.npc = npc;
            }

            public JAFUnit Npc
            {
                get
                {
                    return npc;
                }
            }
        }

    }
}

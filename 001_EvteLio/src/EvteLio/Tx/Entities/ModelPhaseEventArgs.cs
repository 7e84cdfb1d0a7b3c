/*
 * Event arguments that pass one model phase to handlers, set in the constructor and kept as a
 * public field.
 */
using System;

using EvteLio.Tx.Commands;

using GarroTix.NetworkedCombatSystem.Model;
using GarroTix.NetworkedCombatSystem.Model.Phases;

namespace EvteLio.Tx.Entities
{
    public class ModelPhaseEventArgs : EventArgs
    {
        public IModelPhase phase;

        public ModelPhaseEventArgs(IModelPhase phase)
        {
            this.phase = phase;
        }
    }
}

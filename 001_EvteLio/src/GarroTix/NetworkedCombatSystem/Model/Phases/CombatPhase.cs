/*
 * A serializable combat phase with no members of its own; both constructors only call BasePhase.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTix.NetworkedCombatSystem.Model.Phases
{
    [Serializable]
    public class CombatPhase : BasePhase
    {
        protected CombatPhase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public CombatPhase()
        {
        }
    }
}

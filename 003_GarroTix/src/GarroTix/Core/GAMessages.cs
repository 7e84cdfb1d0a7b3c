/*
 * Names the game-specific message kinds. WeaponsSwitched is the only member.
 */
using EvteLio.Tx.Messages;

namespace GarroTix.Core
{
   public enum GAMessages { WeaponsSwitched };
}

/*
 * Gender and combat type values; Local is an alias of Mission, and Mono of Single.
 */
using System;

namespace GarroTix.NetworkedCombatSystem
{
    public enum Gender
    {
        Male,
        Female
    }

    public enum CombatTypes
    {
        Single,
        Multiplayer,
        Mission,
        Local = Mission,
        Mono = Single
    }
}

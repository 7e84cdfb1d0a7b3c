/*
 * Cheat switches for the combat model, each a public bool that starts off.
 */
using UnityEngine;

namespace GarroTix.NetworkedCombatSystem.Model
{
    public class GameCheats
    {
        public bool AlwaysHit = false;

        public bool OneShotKill = false;

        public bool EnemiesBlind = false;

        public bool Megavision = false;

        public bool DevilCommander = false;
    }
}

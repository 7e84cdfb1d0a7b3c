/*
 * Groups mercenary unit ids under a squad id, with a tile location string. The list constructor
 * keeps the caller's list itself, so later changes to that list show in the squad. The single-unit
 * and empty constructors create their own list, starting with one id or none.
 */
using System.Collections.Generic;
using GarroTix.NetworkedCombatSystem;

namespace EvteLio.Tx.Entities.Units
{
    public class Squad
    {
        public Squad(int squadId, List<UnitID> mercenaries, string tileLocation)
        {
            SquadID = squadId;
            Mercenaries = mercenaries;
            TileLocation = tileLocation;
        }

        public Squad(int squadId, UnitID mercenary, string tileLocation)
        {
            SquadID = squadId;
            Mercenaries = new List<UnitID>();
            Mercenaries.Add(mercenary);
            TileLocation = tileLocation;
        }

        public Squad(int squadId, string tileLocation)
        {
            SquadID = squadId;
            TileLocation = tileLocation;
            Mercenaries = new List<UnitID>();
        }

        public int SquadID { get; set; }

        public List<UnitID> Mercenaries { get; set; }

        public string TileLocation { get; set; }
    }
}

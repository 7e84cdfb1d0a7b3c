/*
 * Record of one mercenary: spec id, squad id, health, level, item ids and an alive flag. When
 * JAFUnit.InitContainer receives a MercData, it uses these Items in place of the spec's default
 * item list.
 */
using System.Collections.Generic;
using GarroTix.NetworkedCombatSystem;

namespace EvteLio.Tx.Entities.Units
{
    public class MercData
    {
        public MercData(UnitID unitId, int squadId, int hp, int level, List<ItemID> items, bool isAlive)
        {
            UnitId = unitId;
            SquadID = squadId;
            Hp = hp;
            Level = level;
            Items = items;
            IsAlive = isAlive;
        }

        public UnitID UnitId;

        public int SquadID { get; set; }

        public int Hp { get; set; }

        public List<ItemID> Items { get; set; }

        public int Level { get; set; }

        public bool IsAlive { get; set; }
    }
}

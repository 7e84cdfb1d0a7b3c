using EvteLio.Tx.Model;
using System;
using UnityEngine;
using EvteLio.Tx.Serialization;
using EvteLio.Lua;
using EvteLio.Tx.GameLogic;

namespace EvteLio.Tx.Entities.Units
{
    [Serializable]
    public enum UnitDirections { East = 0, NE = 1, North = 2, NW = 3, West = 4, SW = 5, South = 6, SE = 7, None = 8 }

    /// <summary>
    /// Used by Trigger's executeOnNonFaction1 setting.
    /// </summary>
    public enum UnitFaction { None, Faction1, Faction2 }
}

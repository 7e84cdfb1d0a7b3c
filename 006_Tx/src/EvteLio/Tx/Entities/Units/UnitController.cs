using System;
using UnityEngine;
using EvteLio.Tx.Serialization;
using EvteLio.Lua;
using EvteLio.Tx.GameLogic;

namespace EvteLio.Tx.Entities.Units
{
    [Serializable]
    public enum UnitDirections { East = 0, NE = 1, North = 2, NW = 3, West = 4, SW = 5, South = 6, SE = 7, None = 8,
        Up = East, TopLeft = NE, Left = North, BottomLeft = NW, Down = West, BottomRight = SW, Right = South, TopRight = SE,
        E = East, N = North, W = West, INVALID = None, Back = None, Random = None }

    /// <summary>
    /// Used by Trigger's executeOnNonFaction1 setting. Faction1 is the player's side, Faction2 the
    /// enemy side and NI the neutral NPCs; the other names are the spellings callers use for them.
    /// </summary>
    public enum UnitFaction { None, Faction1, Faction2, NI,
        Player = Faction1, BLUE = Faction1, Blue = Faction1, HERO = Faction1, Allied = Faction1, Ally = Faction1,
        Friendly = Faction1, Friendlies = Faction1, France1 = Faction1, PMC = Faction1, Terminators = Faction1, FF_Player = Faction1,
        Enemy = Faction2, ENEMY = Faction2, Enemies = Faction2, RED = Faction2, Red = Faction2, Hostile = Faction2,
        Opposition = Faction2, OPFOR = Faction2, Genestealers = Faction2, CIA = Faction2,
        NPC = NI }
}

/*
 * Represents a thing placed on a grid tile that can block movement or line of sight and that a
 * unit may try to use. The object keeps its tile only as an id, so reading Tile looks the tile up
 * through the shared game model each time. A tile id of -1 means the object is not placed, and the
 * use checks depend on that. Both serialization directions go through a shared helper, and the
 * container field is marked NonSerialized. The nested comparer orders objects by ascending
 * priority.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using UnityEngine;

using EvteLio.Tx;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Core;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Serialization;

namespace GarroTix.NetworkedCombatSystem
{
    [System.Serializable]
    public class LevelObject : ISerializable
    {
        /// <summary>
        /// Only the serialization helper or a subclass can assign this, because Id has no setter.
        /// </summary>
        protected int id = -1;
        /// <summary>
        /// -1 means the object sits on no tile; IsFree tests exactly this value, and CanBeUsed then
        /// refuses any use.
        /// </summary>
        protected int tileId = -1;
        protected bool active = true;
        protected UnitDirections direction = UnitDirections.None;
        protected string name = "";
        protected bool blockMovement = false;
        protected bool blockLOS = false;
        protected int priority = 0;
        protected string clientID = "";
        [NonSerialized]
        protected ObjectContainer container = null; // Model that handles an obj model

        /// <summary>
        /// This is the ISerializable deserialization constructor; it hands field restoration to the
        /// same helper that GetObjectData uses for writing.
        /// </summary>
        protected LevelObject(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Deserialize(this, info, context);
        }

        public LevelObject()
        {
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Serialize(this, info, context);
        }

        public int Id
        {
            get { return this.id;}
        }

        public string ClientID
        {
            get { return clientID; } 
            set { clientID = value;}
        }

        public bool BlockMovement
        {
            get { return blockMovement; }
            set { blockMovement = value; }
        }

        public bool BlockLOS
        {
            get { return blockLOS; }
            set { blockLOS = value; }
        }

        public virtual bool IsDoor
        {
            get { return false; }
        }

        public int Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        /// <summary>
        /// Nothing is cached, so after TileId changes the next read returns the new tile.
        /// </summary>
        public TileModel Tile
        {
            get
            {
                GameModel gm = TXI.GameModel;
                return gm.GetTile(tileId);
            }
        }

        public int TileId
        {
            get { return tileId; }
            set { tileId = value; }
        }

        public UnitDirections Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        public virtual bool Use(GameUnit unit)
        {
            return false;
        }

        /// <summary>
        /// Pose and Remove only change the tile's object list and leave tileId as it is; Tile and
        /// CanBeUsed read tileId, so it has to be kept in step with the tile that holds the object.
        /// </summary>
        public void Pose(TileModel tile)
        {
            tile.AddLevelObject(this); // -- places object model to tile
        }

        public void Remove(TileModel tile)
        {
            tile.RemoveLevelObject(this);
        }

        /// <summary>
        /// Each check in turn must pass: the object is active, it is placed, the unit is alive and
        /// placed, the unit stands on this tile, and the object does not block movement. The base
        /// check ignores dir, which overriding classes receive. Example: a unit on tile 7 with an
        /// object on tile 7 gives true, but false once BlockMovement is set.
        /// </summary>
        public virtual bool CanBeUsed(GameUnit unit, UnitDirections dir)
        {
            if (!active)
            {
                return false;
            }

            if (IsFree())
            {
                return false;
            }

            if (unit.IsDead() || unit.IsFree())
            {
                return false;
            }

            return unit.SafeTileId == tileId && !BlockMovement;
        }

        /// <summary>
        /// This overload passes the unit's current facing as the direction, so overrides of the
        /// virtual check still get one.
        /// </summary>
        public bool CanBeUsed(GameUnit unit)
        {
            return CanBeUsed(unit, unit.Direction);
        }

        #region Fields

        public bool IsFree()
        {
            return tileId == -1;
        }

        #endregion Fields

        #region Classes

        public class PriorityComparer : IComparer
        {
            public PriorityComparer()
            { 
            }

            /// <summary>
            /// Subtracting the priorities gives the sign, so lower priorities sort first;
            /// priorities 2 and 5 give -3.
            /// </summary>
            public int Compare(object x, object y)
            {
                LevelObject obj1 = x as LevelObject;
                LevelObject obj2 = y as LevelObject;
                return obj1.Priority - obj2.Priority;
            }
        }

        #endregion Classes
    }
}

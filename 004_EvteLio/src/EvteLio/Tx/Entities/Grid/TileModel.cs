/*
 * A grid cell with a fixed position, id, type, tag and cost. Its changeable contents (the unit id
 * and level objects) live in a `TileData` object held by `GameModel`. That object is fetched
 * lazily on first use and cached until `ClearTileData`, and every change made here is pushed back
 * with `UpdateTileData`. Placing or removing a unit updates both the unit's tile id and this
 * tile's unit id, then fires an overridable hook. Subclasses provide distance and neighbour rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvteLio.Tx.View.Entities;
using EvteLio.Tx.Entities.Units;
using GarroTix.NetworkedCombatSystem;

namespace EvteLio.Tx.Entities.Grid
{
	public abstract class TileModel : ITile
	{
		protected int id = -1;
		protected int iPos = -1;
		protected int jPos = -1;
		protected int type = 0;
		protected String tag = "";
		protected int cost = 0;
		/// <summary>
		/// Cached reference from `GameModel`. Null means it will be fetched on the next access.
		/// </summary>
		protected TileData tileData = null;

        public TileModel() {}

		public TileData TileData { get { return tileData; } }

		public void ClearTileData()
		{
			tileData = null;
		}

		/// <summary>
		/// Fetches only when nothing is cached, so a `ClearTileData` call forces a fresh lookup.
		/// </summary>
		protected void AssertTileData()
		{
			if (tileData != null)
				return;

			tileData = GameModel.Instance.GetTileData(this);
        }

		protected void SaveTileData()
		{
			GameModel.Instance.UpdateTileData(this);
        }

		/// <summary>
		/// Every read goes through the cached `TileData`, and every write is saved to `GameModel`
		/// straight away. `IsEmpty`, `Unit` and `CopyValuesFrom` all pass through here.
		/// </summary>
		protected int unitId { get { AssertTileData(); return tileData.UnitId; } set { AssertTileData(); tileData.UnitId = value; SaveTileData(); } }

		public int IPos
		{
			get { return iPos; }
			set { iPos = value; }
		}

		public int JPos
		{
			get { return jPos; }
			set { jPos = value; }
		}

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

		public int UnitId
		{
			get { return unitId; }
            set { unitId = value; }
		}

        public int Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public int Cost
        {
            get { return cost; }
            set { cost = value; }
        }

		public virtual void RecalculateObjectBlocks()
		{}

		public void PoseUnit(IUnit unit)
		{
            PoseUnit(unit, true);
        }

		/// <summary>
		/// The unit's tile id is set before this tile records the unit, and the event fires last,
		/// so hooks see both sides updated.
		/// </summary>
		public void PoseUnit(IUnit unit, bool fireEvents)
		{
			unit.SetTileId(this.id);
			this.unitId = unit.Id;

			if (fireEvents)
				OnUnitPosed(unit);
        }

		public void RemoveUnit(IUnit unit)
		{
            RemoveUnit(unit, true);
        }

		public void RemoveUnit(IUnit unit, bool fireEvents)
		{
			unit.SetTileId(-1);
            this.unitId = -1;

			if (fireEvents)
				OnUnitRemoved(unit);
		}

		protected virtual void OnUnitPosed(IUnit unit) {}
		protected virtual void OnUnitRemoved(IUnit unit) {}

        /// <summary>
        /// The object's `TileId` is set first, then the list change is saved, then block data is
        /// recalculated from the new contents.
        /// </summary>
        public void AddLevelObject(LevelObject levelObject)
        {
            levelObject.TileId = this.Id;
			AssertTileData();
			tileData.LevelObjects.Add(levelObject);
			SaveTileData();
            RecalculateObjectBlocks();
        }

        public void RemoveLevelObject(LevelObject levelObject)
        {
            levelObject.TileId = -1;
			AssertTileData();
			tileData.LevelObjects.Remove(levelObject);
			SaveTileData();
			RecalculateObjectBlocks();
        }

		/// <summary>
		/// Returns the first level object assignable to T, or null if there is none.
		/// </summary>
		public T GetLevelObject<T>() where T : LevelObject
		{
			AssertTileData();
			List<LevelObject> l = tileData.LevelObjects;
			foreach (LevelObject obj in l)
			{
				T tobj = obj as T;
				if (tobj != null)
					return tobj;
			}
			return null;
        }

		public bool IsEmpty()
		{
			return unitId == -1;
        }

		public GameUnit Unit
		{
			get
			{
				if (IsEmpty())
					return null;

				return TXI.GameModel.GetUnit(unitId);
			}
		}

		public virtual ArrayList GetNeighbours()
		{
			return null;
		}

		/// <summary>
		/// Copies the unit id (which saves through `TileData`), type and cost. Position, id, tag
		/// and level objects are not copied.
		/// </summary>
		public virtual void CopyValuesFrom(TileModel otherTile)
		{
			this.unitId = otherTile.unitId;
			this.type = otherTile.type;
			this.cost = otherTile.cost;
		}

		/// <summary>
		/// Both default to the grid step distance of the tile subclass.
		/// </summary>
		public virtual double GetRealDistance(TileModel tile)
        {
            return this.Distance(tile);
        }

		public virtual int GetBoxDistance(TileModel tile)
		{
			return this.Distance(tile);
		}

        public virtual int GetCost(TileModel tile)
        {
            return 1;
        }

        public virtual bool TestWall(int wallNum)
        {
            return false;
        }

        public abstract int Distance(TileModel tile);
        public abstract double PointDistance(TileModel tile);
	}
}

/*
 * A combat unit with health, action points, faction, controller, facing and an item container. The
 * unit tracks its current tile and remembers the last real tile, so a dead unit removed from the
 * board still has a known location. Health and action point changes go through methods that clamp
 * or refuse bad input. `ProcessDeath` ties death to tile removal and to ending the unit's turn
 * through the turn controller.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using EvteLio.Tx.Entities.Items;
using EvteLio.Tx.Serialization;
using EvteLio.Tx.Entities.Grid;

namespace EvteLio.Tx.Entities.Units
{
	[Serializable]
	public class GameUnit : Entity, IContainerHolder, IUnit, ISerializable
	{
        protected string					name = "";
        protected int						playerId = -1;
        protected int						life = 0;
        protected int						iap = 0;
        protected int						tileId = -1;
        /// <summary>
        /// Holds the last tile id other than -1 passed to `SetTileId`; `SafeTileId` reads it for
        /// dead units.
        /// </summary>
        protected int						oldTileId = -1;
        /// <summary>
        /// Stores the `UnitDirections` value as an int; the `Direction` setter also updates
        /// `angle`.
        /// </summary>
        protected int						direction = 0; // UnitDirections
        protected double					angle = 0;
        protected bool						skipped = false;
        protected bool						active = true;
        protected string					unitClass = "";
		protected GarroTix.NetworkedCombatSystem.ObjectContainer container = null;
        [NonSerialized]
        protected List<string>				prefabs = null;
        [NonSerialized]
        protected string					idleAnimation = "";
        protected string					prefab = "";

        protected UnitControllerType		controller = UnitControllerType.None;
        protected UnitFaction				faction = UnitFaction.None;

        #region Serialization

        protected GameUnit(SerializationInfo info, StreamingContext context) 
            : base()
        {
            SerializationHelper.Deserialize(this, info, context);
		}


        public GameUnit() : base() { }

		public GameUnit(string unitClass)
			: base()
		{
			this.container = new GarroTix.NetworkedCombatSystem.ObjectContainer();
			this.container.Assign(this);
			this.unitClass = unitClass;
		}

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationHelper.Serialize(this, info, context);
        }
        #endregion

        /// <summary>
        /// Full count of action points
        /// </summary>
        public virtual int TotalIAP
        {
            get { return 20; }
        }

        /// <summary>
        /// Max count of hit points
        /// </summary>
        public virtual int MaxHealth
        {
            get { return 80; }
        }

        public virtual int Initiative
        {
            get { return 2; }
        }

        /// <summary>
        /// Id of the tile where unit is currently actually standing
        /// And if the unit is dead and lying on the floor, the id of the place where it used to be will be returned.
        /// </summary>
        public int SafeTileId
        {
            // A dead unit reports its last real tile, even after `RemoveUnit` has set `tileId` to
            // -1.
            get { return IsDead() ? oldTileId : tileId; }
        }

        /// <summary>
        /// Safe tile reference
        /// </summary>
        public TileModel SafeTile
        {
            get
            {
                int id = SafeTileId; 
                return id == -1 ? null : GameModel.Instance.GetTile(id);
            }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int Life
        {
			get { return life; }
			set { life = value; }
        }

        public bool Skipped
        {
            get { return skipped; }
        }

		public virtual bool ObjectUnit
		{
			get { return false; }
		}

        public UnitFaction Faction
        {
            get { return faction; }
            set { this.faction = value; }
        }

        public UnitControllerType Controller
        {
            get { return controller; }
            // Setting the controller resets `skipped`. It becomes true only for None and false for
            // any other controller.
            set { 
                controller = value;
                // we initially want skipped to be true to skip living dude on first turn
                skipped = controller == UnitControllerType.None;
            }
        }

        public int IAP
        {
            get { return iap; }
        }

		public virtual void SetIAP(int iap)
		{
			this.iap = iap;
		}

        /// <summary>
        /// Dead units and negative values are refused with a log, zero is a no-op, and larger
        /// values are clamped. For example, with iap = 5, removing 8 leaves 0.
        /// </summary>
        public virtual void RemoveIAP(int val)
        {
            if (IsDead())
            {
                Debug.LogError("Attempt to change AP on dead unit ! " + Dump());
                return;
            }
            if (val < 0)
            {
                Debug.LogError("Cannot remove negative AP value !");
                return;
            }
            else if (val == 0)
                return;

            if (val > iap)
                val = iap;

            iap -= val;
		}

        /// <summary>
        /// Refills to `TotalIAP` before the hook runs, so `OnIAPReset` overrides see the full
        /// amount.
        /// </summary>
        public void ResetIAP(bool nextTurn)
        {
            iap = TotalIAP;
            OnIAPReset(nextTurn);
        }

		public GarroTix.NetworkedCombatSystem.Player OwnerPlayer
		{
			get { return TXI.PlayerManager.GetPlayerById(playerId); }
		}

        public int OwnerId
        {
            get { return playerId; }
            set { playerId = value; }
        }

        public string IdleAnimation
        {
            get { return idleAnimation; }
            set { idleAnimation = value; }
        }

        public string Prefab
        {
            get { return prefab; }
            set { prefab = value; }
        }

        public List<string> Prefabs
        {
            get { return prefabs; }
            set { prefabs = value; }
        }

        public GarroTix.NetworkedCombatSystem.ObjectContainer Container
        {
            get { return container; }
        }

		public UnitDirections Direction
		{
			get { return (UnitDirections) direction; }
			// Keeps `angle` in step with the direction. Setting `Angle` directly does not change
			// `Direction`.
			set { direction = (int) value; angle = DirectionHelper.GetDirectionAngle(value); }
		}

        public double Angle
        {
            get { return angle; }
            set { angle = value; }
        }

        public string Class
        {
            get { return unitClass; }
        }

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }


        #region Helpers
		/// <summary>
		/// -1 clears the current tile but leaves `oldTileId` alone, which is how a removed dead
		/// unit keeps its location.
		/// </summary>
		public void SetTileId(int tileId)
        {
            if (tileId != -1)
				oldTileId = tileId;

            this.tileId = tileId;
        }

        public void SetOldTileId(int tileId)
        {
            this.oldTileId = tileId;
        }

        public bool IsEnemy(GameUnit unit)
        {
			// Units that both have `UnitFaction.None` are not enemies.
			return faction != unit.faction;
        }

		public bool IsEnemy(GarroTix.NetworkedCombatSystem.Player player)
        {
			return faction != player.Faction;
        }

		public GarroTix.NetworkedCombatSystem.PlayerRelation GetUnitRelation()
        {
            return OwnerPlayer.GetRelation();
        }

        public float GetLifeAmount()
        {
            return GetLifeAmount(life);
        }

        public float GetLifeAmount(int customLife)
        {
            // A fraction of `MaxHealth`. For example, a life of 40 against the default 80 gives
            // 0.5.
            return Convert.ToSingle(customLife) / MaxHealth;
        }

        public float GetIAPAmount()
        {
			return Convert.ToSingle(IAP) / TotalIAP;
        }

		public bool IsWounded()
		{
			return life < MaxHealth;
		}

        public bool ProcessDeath()
        {
            return ProcessDeath(true);
        }

        /// <summary>
        /// Returns whether the unit is dead. A dead unit still on a tile is taken off it, and if it
        /// is the current turn unit and `finishTurn` is true, its AP is zeroed and a turn finish is
        /// queued.
        /// </summary>
        public virtual bool ProcessDeath(bool finishTurn)
        {
            if (IsDead())
            {
                TileModel tile = SafeTile;
                if (tile != null && !IsFree())
    		        tile.RemoveUnit(this);

                // finish turn if current unit dies during it's turn (by any reason)
                if (this == TXI.TurnController.GetCurrentUnit() && finishTurn)
                {
                    // will be true to sync units on all clients
                    // because Local IAP remains same for all living clients
                    SetIAP(0);
                    TXI.TurnController.FinishUnitTurnQueued();
                }
                return true;
            }
            return false;
        }
		#endregion

		public bool CanGo()
		{
			return TXI.TurnController.UnitCanGo(this);
		}

		/// <summary>
		/// Red and Blue map to each other; any other faction maps to None.
		/// </summary>
		public UnitFaction GetEnemyFaction()
		{
		    if (faction == UnitFaction.Red)
		        return UnitFaction.Blue;
            else if (faction == UnitFaction.Blue)
                return UnitFaction.Red;

            return UnitFaction.None;
		}

		/// <summary>
		/// Returns a copy assigned to this unit and leaves the unit's own container unchanged.
		/// </summary>
		public GarroTix.NetworkedCombatSystem.ObjectContainer CloneContainer()
        {
            GarroTix.NetworkedCombatSystem.ObjectContainer res = container.Clone();
            res.Assign(this);
            return res;
        }

        /// <summary>
        /// Stores a clone, not the passed container, so later changes to `cont` do not affect this
        /// unit.
        /// </summary>
        public void LoadContainer(GarroTix.NetworkedCombatSystem.ObjectContainer cont)
        {
            container = cont.Clone();
            container.Assign(this);
        }

        public string Dump()
        {
            string
                dump = String.Format(
"Id: {0}; Class: {1}; Name: {2}; Tile: {3}; IsDead: {4}; Life: {5}; SafeTileId: {6}", 
                    Id, Class, Name, tileId, IsDead(), life, SafeTileId);

            return dump;
        }

        public virtual void RandomizePrefab()
        {
        }

        #region IUnit implementation

		public bool IsDead()
		{
			return life <= 0;
		}

        public bool IsFree()
        {
            return tileId == -1;
        }

		public void KillUnit()
		{
			life = 0;
		}

		/// <summary>
		/// Registration starts the unit at full health.
		/// </summary>
		protected override void OnRegister()
		{
			life = MaxHealth;
		}

        public virtual void OnIAPReset(bool nextTurn)
        {
        }

		public virtual void OnTurnStarted()
		{
		}

		/// <summary>
		/// Damage is not clamped, so life can fall below zero. `IsDead` treats anything at or below
		/// zero as dead.
		/// </summary>
		public virtual int Hit(int hp, GameUnit attacker)
		{
			int dmg = hp;
			life = life - dmg;

			return dmg;
		}

		public virtual int Heal(int hp, GameUnit healer)
		{
			int healedAmount = 0;

			if (!IsDead())
			{
				// Healing is capped at the missing health. For example, at 70 of 80 a 20-point
				// heal restores 10. Dead units heal 0.
				healedAmount = Math.Min(MaxHealth - life, hp);
            	life = life + healedAmount;
			}

			return healedAmount;
		}

		public virtual bool IsInvisibleForPath()
        {
			return false;
        }

		int IUnit.Id
		{
			get { return Id; }
			set { Id = value; }
		}
		#endregion
	}
}

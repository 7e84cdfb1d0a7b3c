/*
 * Holds the state of one combat: its units, level objects, per-tile data, combat state and level
 * names. It answers queries over that state, such as alive units per player or faction, enemies
 * and friends around a unit, and tiles in a range. Tile data is kept sparse: only non-default
 * entries are stored, and a missing one is created on demand. Custom serialization writes the
 * scalar fields through SerializationHelper and the unit list and both dictionaries under fixed
 * keys; the grid is never serialized. After each action, LateAfterAction runs the game-over check
 * and then broadcasts a model update, and the other virtual hooks are left empty for subclasses.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Messages;
using EvteLio.Tx.Serialization;
using EvteLio.Tx.View.Entities;

using GarroTix.NetworkedCombatSystem;

namespace EvteLio.Tx.Entities {
    [Serializable]
    public class GameModel : Entity, ISerializable {
        #region Fields

        [NonSerialized]
        protected GridModel grid;
        protected CombatState combatState = CombatState.Challenge;
        protected CombatTypes combatType = CombatTypes.Single;
        protected string campaignName = "";
        protected string levelName = "";

        [CustomSerialized]
        protected List<GameUnit> units = new List<GameUnit>();
        [CustomSerialized]
        protected Dictionary<int, LevelObject> levelObjects = new Dictionary<int, LevelObject>();

        // Save only non-default tile datas.
        [CustomSerialized]
        protected Dictionary<int, TileData> tilesData = new Dictionary<int, TileData>();

        #endregion

        /// <summary>
        /// Reads the collections back under the same keys GetObjectData writes. The grid is marked
        /// NonSerialized, so it stays null after this and must be set through Grid before any tile
        /// query runs.
        /// </summary>
        protected GameModel(SerializationInfo info, StreamingContext context) {
            SerializationHelper.Deserialize(this, info, context);
            this.units = SerializationHelper.DeserializeList<GameUnit>(info, "units");
            this.levelObjects = SerializationHelper.DeserializeDictionary<int, GarroTix.NetworkedCombatSystem.LevelObject>(info, "levelObjects");
            this.tilesData = SerializationHelper.DeserializeDictionary<int, TileData>(info, "tilesData");
        }

        public GameModel() {

        }

        /// <summary>
        /// Writes the three collections explicitly under "units", "levelObjects" and "tilesData".
        /// The names must stay in step with the deserialization constructor.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
            SerializationHelper.Serialize(this, info, context);
            SerializationHelper.SerializeList<GameUnit>(info, "units", this.units);
            SerializationHelper.SerializeDictionary<int, GarroTix.NetworkedCombatSystem.LevelObject>(info, "levelObjects", this.levelObjects);
            SerializationHelper.SerializeDictionary<int, TileData>(info, "tilesData", this.tilesData);
        }

        /// <summary>
        /// A tile with no stored entry gets a fresh TileData from NewTileData. That object is not
        /// added to tilesData, so it is kept only if it is later passed back through
        /// UpdateTileData.
        /// </summary>
        public TileData GetTileData(TileModel tileModel) {
            TileData result;
            if (tilesData.TryGetValue(tileModel.Id, out result)) {
                return result;
            }
            return this.NewTileData(tileModel.Id);
        }


        /// <summary>
        /// Logs an error and returns if the tile's TileData is null or its Id differs from the
        /// tile's Id. Otherwise the old entry is removed first and the data is stored again only
        /// when it is non-default. A tile reset to default therefore leaves no entry, and
        /// GetTileData rebuilds a fresh one on the next read.
        /// </summary>
        public void UpdateTileData(TileModel tileModel) {
            TileData tileData = tileModel.TileData;
            if (tileData == null) {
                Debug.LogError("Tile data is null for tile: "+tileModel.Id);
                return;
            }
            if (tileData.Id != tileModel.Id) {
                Debug.LogError("Tile data id " + tileData.Id + " is not matching tile id " + tileModel.Id);
                return;
            }
            tilesData.Remove(tileData.Id);
            if (!tileData.IsDefault()) {
                tilesData[tileData.Id] = tileData;
            }
        }

        /// <summary>
        /// Factory that GetTileData uses for tiles without stored data; an override lets a subclass
        /// produce its own TileData type.
        /// </summary>
        protected virtual TileData NewTileData(int tileId) {
            return new TileData(tileId);
        }

        #region Properties
        public CombatState State {
            get { return this.combatState; }
            set { this.combatState = value; }
        }

        public CombatTypes CombatType {
            get { return this.combatType; }
        }

        /// <summary>
        /// Static shortcut that returns whatever model TXI holds, which is not necessarily the
        /// instance it is called on.
        /// </summary>
        public static GameModel Instance {
            get {
                return TXI.GameModel;
            }
        }

        public GridModel Grid {
            get { return this.grid; }
            set { this.grid = value; }
        }

        public List<GameUnit> Units {
            get { return this.units; }
            set { this.units = value; }
        }

        public Dictionary<int, GarroTix.NetworkedCombatSystem.LevelObject> LevelObjects {
            get { return this.levelObjects; }
        }

        public string CampaignName {
            get { return campaignName; }
            set { campaignName = value; }
        }

        public string LevelName {
            get { return levelName; }
            set { levelName = value; }
        }
        #endregion
        #region Methods

        public Boolean IsLayerActive(string layer) { //判断有没有这层？
            return true;
        }

        //获取属于某个玩家控制的单位
        public ArrayList GetUnitsByPlayer(Player pl) {
            ArrayList pls = new ArrayList();
            foreach (GameUnit unit in  units)
            {
                if (unit.OwnerId == pl.Id)
                {
                    pls.Add(unit);
                }
            }
            return pls;
        }

        /// <summary>
        /// Same as the two-argument form with no controller filter.
        /// </summary>
        public ArrayList GetAliveUnitsByPlayer(Player pl) {
            return GetAliveUnitsByPlayer(pl, null);
        }

        /// <summary>
        /// Gets the alive units of the player, optionally only those with the given controller.
        /// </summary>
        /// <param name="pl">The player.</param>
        /// <param name="controller">The controller type, or null for any.</param>
        /// <returns>a list of units</returns>
        public ArrayList GetAliveUnitsByPlayer(Player pl, UnitControllerType? controller) {
            ArrayList result = new ArrayList();
            foreach (GameUnit unit in this.units) {
                if (!unit.IsDead() && unit.OwnerId == pl.Id) {
                    // With a controller given, units whose Controller differs are skipped. With
                    // null, every alive unit of the player is kept, including System-controlled
                    // ones, which GetAliveUnits would leave out.
                    if (controller != null) {
                        if (unit.Controller != (UnitControllerType)controller || controller == null) continue;
                    }
                    result.Add(unit);
                }
            }

            return result;
        }

        //获取属于某个阵营的活人物体
        public ArrayList GetAliveUnitsForFaction(UnitFaction faction) {
            ArrayList units = new ArrayList();
            foreach (GameUnit unit in this.units)
            {
                // System-controlled units are dropped before the dead and faction checks, so they
                // never count as members of a faction here.
                if (unit.Controller == UnitControllerType.System)   continue;
                if (unit.IsDead())
                {
                    continue;
                }
                if (unit.Faction == faction)
                {
                    units.Add(unit);
                }
            }
            return units;
        }

        public ArrayList GetAliveUnits() {
            ArrayList result = new ArrayList();
            foreach (GameUnit unit in this.units) {
                if (unit.Controller == UnitControllerType.System) continue;
                if (unit.IsDead()) {
                    continue;
                }
                result.Add(unit);
            }
            return result;
        }


        /// <summary>
        /// Looks the unit up in TXI's entity registry by id rather than in the units list, so only
        /// registered units are found.
        /// </summary>
        public GameUnit GetUnit(int id) {
            return TXI.GetEntity<GameUnit>(id);
        }

        //获取敌对玩家
        public Player GetOppositePlayer(Player pl) { //因为这是一对一游戏，也不玩什么人工智能，就这么写了
            // Reads only the first two players of TXI.PlayerManager. Any argument other than the
            // first player, including a player outside those two, gets the first player back.
            Player player1st = TXI.PlayerManager.Players[0];
            Player player2nd = TXI.PlayerManager.Players[1];
            if (player1st == pl)
                return player2nd;
            else
                return player1st;
        }

        #region private World Pos provider

        //更新某个磁块的ID，
        private bool UpdateTileId(int m, int n, int oldId, out int newId) {
            // Maps a tile id onto a grid of m rows and n columns using a row-major index. For
            // example, a tile at IPos 2 and JPos 3 with n = 5 gets 5*2+3 = 13. An oldId of -1
            // passes through as success with newId -1, and a tile outside the new bounds returns
            // false with newId -1.
            newId = -1;
            if (oldId == -1) {
                return true;
            }
            TileModel oldTile = this.Grid.GetTile(oldId);
            if (oldTile.IPos < m && oldTile.JPos < n) {
                newId = n * oldTile.IPos + oldTile.JPos;
                return true;
            }
            return false; //意味着该磁块已经不存在？
        }

        #endregion

        public void AddUnit(string unitKey, GameUnit unit) {

            // The unit is registered with TXI under unitKey before it joins Units, so GetUnit can
            // find it as soon as it is in the list.
            TXI.RegisterEntity(unitKey, unit);
            Units.Add(unit);
        }

        /// <summary>
        /// Collects units on the tiles that Grid.FindTilesInRange returns around the unit's
        /// SafeTile. Empty tiles are skipped before tile.Unit is read, and IsEnemy decides which
        /// units are included.
        /// </summary>
        public ArrayList FindEnemiesInRange(GameUnit unit, int range) {
            GridModel grid = this.Grid;
            TileModel[] tiles = grid.FindTilesInRange(unit.SafeTile, range);
            ArrayList foundUnits = new ArrayList();
            foreach (TileModel tile in tiles) {
                if (tile.IsEmpty()) continue;
                if (tile.Unit.IsEnemy(unit)) {
                    foundUnits.Add(tile.Unit);
                }
            }
            return foundUnits;
        }

        /// <summary>
        /// Mirrors FindEnemiesInRange with the test inverted: every unit on a non-empty tile in
        /// range for which IsEnemy returns false is included.
        /// </summary>
        public ArrayList FindFriendsInRange(GameUnit unit, int range) { //找寻一定范围内 的 友方unit
            GridModel grid = this.Grid;
            TileModel[] tiles = grid.FindTilesInRange(unit.SafeTile, range);
            ArrayList foundUnits = new ArrayList();
            foreach (TileModel tile in tiles) {
                if (tile.IsEmpty()) continue;
                if (!tile.Unit.IsEnemy(unit)) {
                    foundUnits.Add(tile.Unit);
                }
            }
            return foundUnits;
        }

        public void AddLevelObject(LevelObject obj) {
            // Assigning through the indexer replaces any earlier object with the same Id instead
            // of throwing.
            this.levelObjects[obj.Id] = obj;
        }

        public LevelObject GetLevelObject(int id) {
            LevelObject obj = null;
            // Returns null for an unknown id.
            if (!this.levelObjects.TryGetValue(id, out obj)) {
                return null;
            }
            return obj;
        }

        /// <summary>
        /// Gets the level objects that the unit can use in specific direction. Directions
        /// are relative to unit direction.
        /// </summary>
        /// <param name="unit">The unit than can use an object.</param>
        /// <param name="dir">The direction.</param>
        /// <returns></returns>
        public virtual List<LevelObject> GetUsableLevelObjects(GameUnit unit, UnitDirections dir) {
            List<LevelObject> result = new List<LevelObject>();
            // A unit that IsFree or is dead gets an empty list without any scan. Otherwise each
            // level object must be active, not free, and accept the unit in the given direction.
            if (unit.IsFree() || unit.IsDead()) {
                return result;
            }
            foreach (LevelObject obj in this.levelObjects.Values) {
                if (obj.Active && !obj.IsFree() && obj.CanBeUsed(unit, dir)) // 意思是，这位置有玩家，也有机关，能不能用该机关，注意差别是unit怎么参与进来 
                    result.Add(obj);
            }
            return result;
        }

        /// <summary>
        /// Gets the usable level objects that the unit can use.
        /// Uses unit direction.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <returns></returns>
        public virtual List<LevelObject> GetUsableLevelObjects(GameUnit unit) {
            // Uses the unit's current facing as the direction.
            return this.GetUsableLevelObjects(unit, unit.Direction);
        }

        /// <summary>
        /// Determines whether the specified tile has level object.
        /// </summary>
        /// <param name="tile">The tile.</param>
        /// <returns>
        /// 	<c>true</c> if the specified tile has level object; otherwise, <c>false</c>.
        /// </returns>
        public bool TileHasLevelObject(TileModel tile) {        //这个地砖上是否有机关
            // Goes through GetTileData, so a tile without stored data is judged on a freshly
            // created TileData.
            TileData tileData = this.GetTileData(tile);
            if (tileData.LevelObjects.Count > 0) {
                return true;
            }
            return false;
        }

        #region Tiles

        public TileModel GetTile(int i, int j) {
            return this.Grid.GetTile(i, j);
        }

        public TileModel GetTile(int id) {
            return this.Grid.GetTile(id);
        }

        public ArrayList GetTilesInRange(TileModel tile, int range) {
            // Copies the grid's array into an ArrayList, so callers get the same collection type
            // as from the other range queries.
            return new ArrayList(this.Grid.FindTilesInRange(tile, range));
        }

        // 圆形范围搜索
        public ArrayList GetTilesInRealRange(TileModel tile, double range) {
            ArrayList result = new ArrayList();
            // Scans every tile of the grid, so the cost grows with grid size. The bound is
            // inclusive, so a tile exactly at range distance counts.
            foreach (TileModel currTile in Grid.Tiles) {
                if (currTile.GetRealDistance(tile) <= range) {
                    result.Add(currTile);
                }
            }
            return result;
        }

        public ArrayList GetTilesInBoxRange(TileModel tile, int range) { //矩形范围搜索
            ArrayList result = new ArrayList();
            // Uses the same full scan as GetTilesInRealRange but with GetBoxDistance, which gives
            // a square area instead of a circle.
            foreach (TileModel currTile in Grid.Tiles) {
                if (currTile.GetBoxDistance(tile) <= range) {
                    result.Add(currTile);
                }
            }
            return result;
        }

        #endregion

        public Boolean FreeSelectionMode {
            get {
                return false;
            }
        }

        #region Delegates & events

        /// <summary>
        /// 在发布者（攻击、上buff等操作）完成之后
        /// </summary>
        public void LateAfterAction() {
            //check if game is over
            this.CheckGameOver(); //先只检查人物个数
            SendUpdate();
        }

        /// <summary>
        /// Sends update message after each game action 
        /// </summary>
        public void SendUpdate() {
            // Posts ModelUpdated on the CombatMessages queue with a null argument and this model
            // as the payload.
            MessageBroker.Instance.Send(SystemQueues.CombatMessages, CombatMessages.ModelUpdated, null, this);
        }

        /// <summary>
        /// Called when unit commits an action but before the command was executed.
        /// </summary>
        public virtual void BeforeCommand(Command command, Entity entity) {
        }

        /// <summary>
        /// Called when unit commited an action and after the command was executed
        /// and command queue is empty.
        /// </summary>
        public virtual void AfterCommand() {
        }

        protected virtual void CheckGameOver() {
            // Hands the end-of-game decision to TXI.TurnController; an override replaces this
            // rule.
            TXI.TurnController.CheckGameOverByPlayersDeadState();
        }

        public virtual void OnNextPlayerTurn(Player oldPlayer, Player newPlayer, bool forced) {
        }

        public virtual void OnLevelObjectUsed(GameUnit unit, LevelObject obj) {
        }

        #endregion

        #endregion
    }
}

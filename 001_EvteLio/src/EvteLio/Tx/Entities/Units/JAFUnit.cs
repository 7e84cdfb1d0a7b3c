/*
 * Holds the combat state of one unit built from a player-unit spec: action points, health,
 * consciousness and dormancy flags, stance, equipment, and which enemies it sees or is seen by.
 * The spec is looked up in UnitsLoader by UnitSpecID and cached in a non-serialized field. Maximum
 * health and total IAP are read from the spec's stats once and then cached. Carried items sit in
 * the inherited container, and EquipItem moves an item out of it into a per-slot dictionary while
 * UnequipItem moves it back. Visibility is stored as mirrored dictionaries on pairs of units,
 * updated through SetEnemySpotState, and several checks let MissionModel cheats override the
 * result for one faction.
 */
using System;
using System.Collections.Generic;
using EvteLio.Tx.Entities.Grid;
using System.Runtime.Serialization;
using Evtelio.JAF.Items;
using EvteLio.Tx;
using static EvteLio.Tx.Commands.Command;
using EvteLio.Tx.Commands.Messages;
using EvteLio.Tx.Entities;
using EvteLio.Tx.GameLogic;
using EvteLio.Tx.LOS;
using EvteLio.Tx.Pathfinding;
using static EvteLio.Tx.TXC;
using static EvteLio.Tx.TXI;
using EvteLio.Tx.View.Entities;
using GarroTix.NetworkedCombatSystem;
using UnityEngine;

namespace EvteLio.Tx.Entities.Units
{
    [Serializable]
    public class JAFUnit : GameUnit, ISerializable
    {
        private double attackAngle;
        private bool attackWake;
        /// <summary>
        /// Fraction of the base damage used as the Gaussian spread in GetAppliedDamage.
        /// </summary>
        private readonly float damageDispersion = 0.3f;
        private bool dormant;
        private int placeTurn;
        private bool exitedMap;
        private bool frozen;
        private int blipCapacity = 1;
        private bool guardMode;
        /// <summary>
        /// Extra IAP cost that OnIAPReset deducts once at the next turn reset and then clears.
        /// </summary>
        private int iapPenaltyForTurn;
        private bool mustLurk;
        private RandomNameResponse nameResponse;
        private bool multipleSelected;
        private bool overwatchMode;
        private bool pickable = true;
        private bool revived;
        /// <summary>
        /// Not serialized, so it is null after deserialization; GetPlayerUnit fetches it again from
        /// UnitsLoader on first use.
        /// </summary>
        [NonSerialized] private PlayerUnit playerUnit;
        private bool selectedOnTurn;
        private bool skipTurn;
        private string startWithObject = string.Empty;
        private UnitStance stance = UnitStance.Standing;
        private JAFUnit sustainedEnemy;
        /// <summary>
        /// The deploy tile is kept as a tile id, with -1 meaning none; TileToDeploy converts
        /// between the id and the tile model.
        /// </summary>
        private int tileToDeployId = -1;
        private bool unconscious;
        private string uniqueId = string.Empty;
        /// <summary>
        /// Both dictionaries are used as sets keyed by unit Id, and their values are always true.
        /// seenEnemies holds the enemies this unit sees, and visibleByEnemies holds the enemies
        /// that see it.
        /// </summary>
        private Dictionary<int, bool> seenEnemies = new Dictionary<int, bool>();
        private Dictionary<int, bool> visibleByEnemies = new Dictionary<int, bool>();
        /// <summary>
        /// -1 means not yet computed. MaxHealth and GetTotalIAP fill these from stats on first
        /// read, and nothing in this class resets them afterwards.
        /// </summary>
        private int _hp = -1;
        private int _totalIAP = -1;

        /// <summary>
        /// Ratio of internal IAP to displayed AP. With the value 1 the two are equal, so 4 IAP
        /// shows as AP 4.
        /// </summary>
        public static readonly int iapFactor = 1;

        /// <summary>
        /// Equipped item per slot. UnequipItem stores null rather than removing the key, and
        /// GetEquippedItem treats a null and a missing key the same way.
        /// </summary>
        private Dictionary<global::EquipmentClass, Evtelio.JAF.Items.JAFUnitItem> equipedItems = new Dictionary<global::EquipmentClass, Evtelio.JAF.Items.JAFUnitItem>();

        protected JAFUnit(SerializationInfo info, StreamingContext context) : base(info, context) {}

        /// <summary>
        /// The base constructor receives the spec's class id as a string. UnitSpecID must be set
        /// before GetPlayerUnit runs, because that lookup indexes PlayerUnits by it.
        /// </summary>
        public JAFUnit(UnitID shid): base(UnitsLoader.Instance.PlayerUnits[shid].ClassID.ToString())
        {
            UnitSpecID = shid;
            playerUnit = GetPlayerUnit();
            ClassID = playerUnit.ClassID;
        }

        public UnitID UnitSpecID { get; private set; }
        public UnitClassID ClassID { get; private set; }

        public int BlipId { get; set; }
        public JAFUnit Killer { get; set; }

        public JAFTileModel TileToDeploy
        {
            get
            {
                // -1 is the no-tile marker; any other id is resolved through MissionModel on every
                // read.
                if (tileToDeployId == -1)
                {
                    return null;
                }

                return MissionModel.Instance.GetTile(tileToDeployId);
            }
            // Assigning null resets the stored id to -1.
            set
            {
                if (value == null)
                {
                    tileToDeployId = -1;
                }
                else
                {
                    tileToDeployId = value.Id;
                }
            }
        }

        public string UniqueId
        {
            get { return uniqueId; }
            set { uniqueId = value; }
        }

        public int BlipCapacity
        {
            get { return blipCapacity; }
            set { blipCapacity = value; }
        }

        public bool MustLurk
        {
            get { return mustLurk; }
            set { mustLurk = value; }
        }

        public bool ExitedMap
        {
            get { return exitedMap; }
        }
        public Trigger[] OnClickTriggers { get; set; }

        public int GetCloseAttackBonus()
        {
            return 0;
        }

        public bool SelectedOnTurn
        {
            get { return selectedOnTurn; }
            set { selectedOnTurn = value; }
        }

        public JAFUnit SustainedEnemy
        {
            get { return sustainedEnemy; }
            set { sustainedEnemy = value; }
        }

        public int IapPenaltyForTurn
        {
            get { return iapPenaltyForTurn; }
            set { iapPenaltyForTurn = value; }
        }

        public UnitStance Stance
        {
            get { return stance; }
        }

        public string StartWithObject
        {
            get { return startWithObject; }
            set { startWithObject = value; }
        }

        /// <summary>
        /// Hides the base SafeTile and returns null when the base tile is not a JAFTileModel.
        /// </summary>
        public new JAFTileModel SafeTile
        {
            get { return base.SafeTile as JAFTileModel; }
        }

        public RandomNameResponse NameResponse
        {
            get { return nameResponse; }
            set { nameResponse = value; }
        }

        public double AttackAngle
        {
            get { return attackAngle; }
            set { attackAngle = value; }
        }

        public bool Unconscious
        {
            get { return unconscious; }
            set { unconscious = value; }
        }

        /// <summary>
        /// Inverse of Unconscious; setting it writes the negated value through Unconscious.
        /// </summary>
        public bool Conscious
        {
            get { return !Unconscious; }
            set { Unconscious = !value; }
        }

        public bool MultipleSelected
        {
            get { return multipleSelected; }
            set { multipleSelected = value; }
        }

        public bool Dormant
        {
            get { return dormant; }
            set { dormant = value; }
        }

        public bool AttackWake
        {
            get { return attackWake; }
        }

        public bool Frozen
        {
            get { return frozen; }
        }

        public int PlaceTurn
        {
            get { return placeTurn; }
            set { placeTurn = value; }
        }

        public bool Revived
        {
            get { return revived; }
        }

        public bool SkipTurn
        {
            get { return skipTurn; }
            set { skipTurn = value; }
        }
    
         public override int TotalIAP
         {
             get
             {
                 // With the DevilCommander cheat on, Terminators report a fixed total IAP and skip
                 // the stat calculation.
                 if (MissionModel.Instance.Cheats.DevilCommander && Faction == UnitFaction.Terminators)
                 {
                     return 666;
                 }
     
                 return GetTotalIAP();
             }
         }
    
         public override int MaxHealth
         {
             get
             {
                 // Health is read from the HP stat only the first time, so later stat changes do
                 // not show here.
                 if (_hp == -1)
                 {
                     _hp = GetModifiedStatValue(global::UnitStatsBase.HP);
                 }
     
                 return _hp;
             }
         }
    
         public override int Initiative
         {
             get { return 0; }
         }
    
         public float TotalAPFloat
         {
             // All four AP properties divide IAP by iapFactor; the int versions truncate and the
             // float versions keep the fraction.
             get { return GetTotalIAP() / (float) iapFactor; }
         }
    
         public int TotalAP
         {
             get { return GetTotalIAP() / iapFactor; }
         }
    
         public float APFloat
         {
             get { return iap / (float) iapFactor; }
         }
    
         public int AP
         {
             get { return iap / iapFactor; }
         }
    
         public bool HasNothingToDo()
         {
             return false;
         }
    
         public void RemoveAP(int ap)
         {
             // Converts AP to IAP before removal, so 2 AP removes 2 * iapFactor IAP.
             RemoveIAP(ap * iapFactor);
         }
    
         public int GetModifiedStatValue(string statName)
         {
             // Takes the value straight from the spec's modified stat, with no unit-level
             // modifiers added here.
             var sht = GetPlayerUnit();
             var values = sht.GetModifiedStatValue(statName);
             return values;
         }
    
         public void Revive(bool byPlayer)
         {
             Unconscious = false;
             // Only a revive by the player marks the unit as revived and makes it skip a turn;
             // SetWake passes false.
             if (byPlayer)
             {
                 revived = true;
                 SkipTurn = true;
             }
         }
    
         public void Hibernate()
         {
             Unconscious = true;
         }
    
         public void SetDormant()
         {
             // Repeated calls do nothing, so an attackWake set while dormant survives a second
             // SetDormant.
             if (dormant) return;
    
             dormant = true;
             attackWake = false;
             Hibernate();
         }
    
         public void SetWake()
         {
             // Only a dormant unit wakes. Waking clears attackWake and restores consciousness
             // without the player-revive side effects.
             if (!dormant) return;
    
             dormant = false;
             attackWake = false;
             Revive(false);
         }
    
         public void SetAttackWake()
         {
             // The attack-wake flag is only set on dormant units and does not end their dormancy.
             if (!dormant) return;
             attackWake = true;
         }
    
         public void SetFrozen()
         {
             // Writes the fields directly instead of calling SetDormant, so attackWake is left as
             // it was.
             unconscious = true;
             frozen = true;
             dormant = true;
         }
    
         public void SetUnfrozen()
         {
             // Clears all three flags together, including dormancy that SetDormant may have set.
             unconscious = false;
             frozen = false;
             dormant = false;
         }
    
         public int GetTotalIAP()
         {
             if (_totalIAP == -1)
             {
                 // Negative AP stats are clamped to zero before scaling: a stat of -2 gives 0, and
                 // a stat of 4 gives 4 * iapFactor.
                 _totalIAP = iapFactor * Math.Max(0, GetModifiedStatValue(UnitStatsBase.AP));
             }
             return _totalIAP;
         }
    
         public override bool ObjectUnit
         {
             get { return false; }
         }
    
         public bool Pickable
         {
             get { return pickable; }
             set { pickable = value; }
         }
    
         public void DumpStats()
         {
             Debug.LogError("Stats DUMP is not implemented");
         }
    
         public string GetStatsText()
         {
             return "NOT IMPLEMENTED";
         }
    
         public bool OverwatchMode
         {
             get { return overwatchMode; }
         }
    
         public bool GuardMode
         {
             get { return guardMode; }
         }
    
         public void SetOverwatch(bool guard)
         {
         }
    
         public void ResetOverwatch()
         {
         }

        public void InitContainer(MercData mercData)
        {
            var shunit = GetPlayerUnit();
            // Starts from a new ObjectContainer; the equipped slots in equipedItems are not
            // cleared here.
            LoadContainer(new ObjectContainer());

            List<ItemID> items = null;
            // Merc data items take priority; without merc data, the spec's default item list is
            // used.
            if (mercData != null)
            {
                items = mercData.Items;
            } else
            {
                items = shunit.GetItems();
            }

            foreach (ItemID itemID in items)
            {
                ItemKit kit = ItemsLoader.Instance.GetItemKit( itemID );
                // Item ids with no kit are logged and skipped, and loading continues with the
                // rest.
                if (kit == null)
                {
                    Debug.LogError("Cannot find item kit for item with id: " + itemID);
                    continue;
                }
    
                var item = kit.CreateItem();
                // The item is added to the container before EquipItem, which removes it from the
                // container once equipped. Items that stay unequipped remain carried, either
                // because they are Pocket class or because their slot is already filled and
                // replace is false. For example, with two Hands weapons the first is equipped and
                // the second stays in the container.
                Container.Add(item);
    
                item.InitValues();
    
                EquipItem(item, false);
            }
        }

        public void EquipItem(Evtelio.JAF.Items.JAFUnitItem item, bool replace)
        {
            // Pocket items are never equipped and are left where they are.
            if (item.Kit.EquipmentClass == global::EquipmentClass.Pocket)
            {
                return;
            }

            var equippedItem = GetEquippedItem<Evtelio.JAF.Items.JAFUnitItem>(item.Kit.EquipmentClass);

            // An occupied slot is either emptied back into the container when replace is true, or
            // the call returns and the new item stays unequipped.
            if (equippedItem != null)
            {
                if (replace)
                {
                    UnequipItem(item.Kit.EquipmentClass);
                }
                else
                {
                    return;
                }
            }

            SetEquippedItem(item.Kit.EquipmentClass, item);
            Container.Remove(item);
        }

        public void UnequipItem(global::EquipmentClass itemClass)
        {
            // An empty slot means nothing to do; otherwise the item goes back to the container and
            // the slot is set to null.
            JAFUnitItem item = GetEquippedItem<Evtelio.JAF.Items.JAFUnitItem>(itemClass);
            if (item == null)
            {
                return;
            }

            Container.Add(item);
            SetEquippedItem(itemClass, null);
        }

        public void UnequipAllItems()
        {
            // Empties every non-Pocket slot back into the container; ProcessDeath calls this on
            // death.
            foreach (var itemClass in GetEquipmentClasses())
            {
                if (itemClass == global::EquipmentClass.Pocket)
                {
                    continue;
                }

                UnequipItem(itemClass);
            }
        }

        public static List<global::EquipmentClass> GetEquipmentClasses()
        {
            var itemClasses = new List<global::EquipmentClass>();

            // Builds a new list on each call with every EquipmentClass value except Pocket, in
            // Enum.GetValues order.
            foreach (EquipmentClass itemClass in Enum.GetValues(typeof(EquipmentClass)))
            {
                if (itemClass == global::EquipmentClass.Pocket)
                {
                    continue;
                }

                itemClasses.Add(itemClass);
            }

            return itemClasses;
        }

        public JAFWeapon GetEquippedWeapon()
        {
            // Null when the Hands slot is empty or holds an item that is not a JAFWeapon.
            return GetEquippedItem<JAFWeapon>(EquipmentClass.Hands);
        }

        public T GetEquippedItem<T>(global::EquipmentClass equipmentClass) where T : JAFUnitItem
        {
            JAFUnitItem item;

            // A missing key and a stored null both give null, and an item of another type also
            // gives null through the as cast.
            if (!equipedItems.TryGetValue(equipmentClass, out item))
            {
                return null;
            }

            return item as T;
        }

        public List<JAFUnitItem> GetEquipedItems()
        {
            var items = new List<JAFUnitItem>();
            // Collects the non-empty slots in GetEquipmentClasses order.
            foreach (var itemClass in GetEquipmentClasses())
            {
                var item = GetEquippedItem<JAFUnitItem>(itemClass);
                if (item == null)
                {
                    continue;
                }

                items.Add(item);
            }

            return items;
        }

        public T GetItem<T>() where T : JAFUnitItem
        {
            // Searches carried items only, since equipped items have left the container, and
            // returns the first item of type T in container order.
            foreach (JAFUnitItem item in container.Objects)
            {
                T result = item as T;
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        public JAFUnitItem GetItem(string id)
        {
            return Container.GetObject(id) as JAFUnitItem;
        }

        public List<T> GetItems<T>() where T : JAFUnitItem
        {
            var items = new List<T>();

            // Uses the same carried-items filter as GetItem<T> but collects every match.
            foreach (JAFUnitItem item in container.Objects)
            {
                T result = item as T;
                if (result != null)
                {
                    items.Add(result);
                }
            }

            return items;
        }

        private void SetEquippedItem(global::EquipmentClass itemClass, JAFUnitItem item)
        {
            equipedItems[itemClass] = item;
        }

        public override void OnTurnStarted()
        {
        }

        public PlayerUnit GetPlayerUnit()
        {
            // Lazy lookup keyed by UnitSpecID, which also restores the reference after
            // deserialization.
            if (playerUnit == null)
            {
                playerUnit = UnitsLoader.Instance.PlayerUnits[UnitSpecID];
            }

            return playerUnit;
        }

        public bool HasItem(Evtelio.JAF.Items.JAFUnitItem item)
        {
           // Checks by id in the carried container only, so an equipped item reports false.
           return Container.GetObject(item.Id) != null;
        }

        public bool IsOutOfPlay()
        {
            return false;
        }

        public override int Heal(int hp, GameUnit healer)
        {
            var result = base.Heal(hp, healer);
            
            return result;
        }

        public bool HasSpottedEnemyInLoS()
        {
            // Considers only enemies that some unit of this side has spotted, then requires line
            // of sight from this unit, and stops at the first match.
            foreach (JAFUnit enemy in MissionModel.Instance.GetAliveUnitsForFaction(GetEnemyFaction()))
            {
                if (!enemy.IsVisibleByEnemy())
                {
                    continue;
                }

                if (LOSHelper.Instance.CheckLOS(this, enemy))
                {
                    return true;
                }
            }

            return false;
        }

        public List<JAFUnit> GetSpottedEnemiesInLoS()
        {
            var enemies = new List<JAFUnit>();

            // Same filter as HasSpottedEnemyInLoS, but gathers every matching enemy.
            foreach (JAFUnit enemy in MissionModel.Instance.GetAliveUnitsForFaction(GetEnemyFaction()))
            {
                if (!enemy.IsVisibleByEnemy())
                {
                    continue;
                }

                if (LOSHelper.Instance.CheckLOS(this, enemy))
                {
                    enemies.Add(enemy);
                }
            }

            return enemies;
        }

        public void SetStance(UnitStance stance)
        {
            this.stance = stance;
        }

        public int GetAppliedDamage(int baseDamage)
        {
            // Example: a base of 10 gives a gap of 3. A deviation of 0.5 gives 11.5, which
            // RoundToInt turns into 12; a deviation of -1.2 gives 6.4, which rounds to 6.
            float damageGap = baseDamage*damageDispersion;
            float deviation = (float) (TXI.Random.NextGaussian());
            float resultDamage = baseDamage + damageGap*deviation;
            return Mathf.RoundToInt(resultDamage);
        }

        public bool CanSeeEnemy(JAFUnit unit)
        {
            // With Megavision on, Terminators see every enemy; otherwise only enemies recorded by
            // SetEnemySpotState count.
            if (MissionModel.Instance.Cheats.Megavision && Faction == UnitFaction.Terminators)
            {
                return true;
            }

            return seenEnemies.ContainsKey(unit.Id);
        }

        public bool CanSeeEnemy()
        {
            if (MissionModel.Instance.Cheats.Megavision && Faction == UnitFaction.Terminators)
            {
                return true;
            }

            return seenEnemies.Count > 0;
        }

        public bool IsVisibleByEnemy(JAFUnit unit)
        {
            // With Megavision on, every Genestealer counts as visible to its enemies.
            if (MissionModel.Instance.Cheats.Megavision && Faction == UnitFaction.Genestealers)
            {
                return true;
            }

            return visibleByEnemies.ContainsKey(unit.Id);
        }
        
        public bool IsVisibleByEnemy()
        {
            if (MissionModel.Instance.Cheats.Megavision && Faction == UnitFaction.Genestealers)
            {
                return true;
            }

            return visibleByEnemies.Count > 0;
        }
        
        public void SetEnemySpotState(JAFUnit enemy, bool spotted)
        {
            // Both units are updated together, so this unit's seen set and the enemy's visible-by
            // set stay mirrored. Removing an id that is absent changes nothing.
            if (spotted)
            {
                seenEnemies[enemy.Id] = true;
                enemy.visibleByEnemies[Id] = true;
            } else
            {
                seenEnemies.Remove(enemy.Id);
                enemy.visibleByEnemies.Remove(Id);
            }
        }

        public JAFTileModel GetClosestAccessibleTileInRange(int range)
        {
            var thisTile = SafeTile;

            Dictionary<int, WavePathNode> nodes;
            // Runs a wave search from the current tile and fills nodes with the visited tiles. The
            // first predicate blocks any step into a tile where this unit cannot be placed or that
            // is not reachable through a quarter connection.
            PathHelper.Instance.Search(this, thisTile, -1, (unit, tile1, tile2) => { return !tile2.CanPlaceUnit(this, true) || !tile1.IsAccessible(tile2, SquareConnection.QUARTER, TileAccessFlags.None); }, (unit, tile) => { return tile != thisTile; }, out nodes);

            // Returns the first visited tile other than the start, in the dictionary's enumeration
            // order, or null when the search reached no other tile.
            foreach (WavePathNode node in nodes.Values)
            {
                if (node.Tile != thisTile)
                {
                    return node.Tile;
                }
            }
            return null;
        }

        public void Exit()
        {
            // An exit is handled as a death with exitedMap set, so items are unequipped and
            // visibility is rechecked as for a kill.
            exitedMap = true;
            KillUnit();
            ProcessDeath(false);
        }

        public void StartAttack()
        {
            // Input stays suspended until FinishAttack restores it, so each StartAttack needs a
            // matching FinishAttack.
            TXC.GameManager.SuspendPlayerInput();
            ViewManager.Instance.ClearBattleTiles();
        }

        public void FinishAttack()
        {
            TXC.GameManager.ResetPlayerInput();
            // The FinishMessage is sent after input is restored and before the view refresh.
            CommandManager.SendCommandMessage(this, new FinishMessage());
            TXC.GameManager.UpdateView();
        }

        public override int Hit(int hp, GameUnit attacker)
        {
            int result = base.Hit(hp, attacker);
            if (life <= 0)
            {
                // Life is clamped to zero before death processing, so overkill never leaves
                // negative life.
                life = 0;
                ProcessDeath();
            }
            return result;
        }

        public override bool ProcessDeath(bool finishTurn)
        {
            // The base death handling always runs with false, whatever finishTurn is passed in.
            bool result = base.ProcessDeath(false);

            // A dead unit moves its equipped items back into its container before visibility is
            // recalculated.
            UnequipAllItems();

            JAFTileModel.RecheckVisibility(this);

            if (Faction == UnitFaction.Genestealers)
            {
                // Every Genestealer death triggers a sector-clear check.
                MissionModel.Instance.CheckSectorClear();
            }

            return result;
        }

        public string GetPlacementText()
        {
            // A unit that is not free gets no placement text; otherwise MustLurk chooses between
            // the two lurking texts.
            if (!IsFree())
            {
                return string.Empty;
            }

            if (MustLurk)
            {
                return Localizer.GetText("GAME_TEXT_SHUNIT_PLACEMENT_MUSTLURK");
            }

            return Localizer.GetText("GAME_TEXT_SHUNIT_PLACEMENT_LURKING");
        }

        public static string GetFactionName(UnitFaction faction)
        {   
            if (faction == UnitFaction.Terminators)
            {
                return Localizer.GetText("GAME_TEXT_SHUNIT_FACTION_TERMINATORS");
            } else if (faction == UnitFaction.Genestealers)
            {
                return Localizer.GetText("GAME_TEXT_SHUNIT_FACTION_GENESTEALERS");
            }

            // Any faction other than the two named ones falls back to the random-faction text.
            return Localizer.GetText("GAME_TEXT_SHUNIT_FACTION_RANDOM");
        }

        public string LocalizedName
        {
            // Name is used as the localization key.
            get { return Localizer.GetText(Name); }
        }

        public UnitEntityView View
        {
            get { return UnitEntityView.GetInstance(this); }
        }

        protected override void ProcessMessage(ClientMessage message)
        {
            EventManager.ProcessMessage(this, message);
        }

        public override void OnIAPReset(bool nextTurn)
        {
            if (nextTurn)
            {
                // Applies only on a new-turn reset. The penalty is subtracted once, clamped at
                // zero and then cleared: IAP 4 with a penalty of 6 gives -2, which is stored as 0.
                if (iapPenaltyForTurn > 0)
                {
                    var newIAP = IAP - iapPenaltyForTurn;
                    if (newIAP < 0)
                    {
                        newIAP = 0;
                    }

                    SetIAP(newIAP);
                    iapPenaltyForTurn = 0;
                }
            }
        }
    }
}

/*
 * Keeps one lazily created TXI behind static properties, giving game code one place to reach the
 * game model, turn controller, view factory, command, player and Lua managers, and an entity
 * registry. Init fills these once and registers the game model as an entity. Later Init calls do
 * nothing until Reset clears the registry and drops the model, turn controller and player manager.
 * EntityManager and InputManager are assigned only through their setters. Reset calls
 * InputManager.Reset, so an input manager must be assigned before Reset runs on an initialized
 * instance.
 */
#region using

using System;
using System.Collections.Generic;
using EvteLio.Tx.View.Entities;
using GarroTix.NetworkedCombatSystem;
using EvteLio.Tx.Commands;
using EvteLio.Lua;
using EvteLio.Tx.Entities;
using EvteLio.Tx.View.InputSystem;

#endregion

namespace EvteLio.Tx
{
    public class TXI
    {
        #region fields

        protected PlayerManager playerManager;

        protected TurnController turnController;

        protected EntityViewFactory entityViewFactory;

        protected CommandManager commandManager;

        protected GameModel gameModel;

        protected LuaManager luaManager;

        protected EntityManager entityManager;

        protected InputManager inputManager;

        /// <summary>
        /// True from a completed Init until the next Reset; Init, Reset, CombatState and CombatType
        /// all branch on it.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// Last id handed out. GenerateId pre-increments it, so the first id after start or Reset
        /// is 1 and 0 is never issued.
        /// </summary>
        private int lastId = 0;

        /// <summary>
        /// Kept in step with entitiesByKey: each registered entity sits in both maps, under its Id
        /// here and under its Key there.
        /// </summary>
        private Dictionary<int, Entity> entitiesById = new Dictionary<int, Entity>();

        private Dictionary<string, Entity> entitiesByKey = new Dictionary<string, Entity>();

        #endregion fields

        #region constructor

        /// <summary>
        /// Protected, so only TXI and subclasses can construct it; the Instance getter is where the
        /// shared one is created.
        /// </summary>
        protected TXI()
        {
        }

        #endregion constructor

        #region singleton

        private static TXI instance = null;

        protected static TXI Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TXI();
                }
                return instance;
            }
        }

        #endregion singleton

        #region random

        /// <summary>
        /// One shared generator for game code; NameGenerator draws its name indices from it.
        /// </summary>
        public static readonly Random Random = new Random();

        #endregion

        #region init

        /// <summary>
        /// While initialized, repeat calls return at once and their arguments are discarded until
        /// Reset. The game model is registered under the key "GameModel"; on an empty registry it
        /// receives id 1. Each successful Init creates a new PlayerManager and CommandManager.
        /// </summary>
        private void _init(GameModel gameModel, TurnController turnController, EntityViewFactory entityViewFactory)
        {
            if (initialized)
            {
                return;
            }

            this.gameModel = gameModel;
            this._registerEntity("GameModel", gameModel);

            this.turnController = turnController;
            this.entityViewFactory = entityViewFactory;

            this.playerManager = new PlayerManager();

            commandManager = new CommandManager();
            luaManager = LuaManager.Instance;

            initialized = true;
        }

        /// <summary>
        /// Does nothing if Init has not run. Unregisters the game model before nulling it, then
        /// clears both maps and the id counter, so other entities are dropped without their
        /// Unregister call. The view factory, command, Lua, entity and input managers keep their
        /// references.
        /// </summary>
        private void _reset()
        {
            if (!initialized)
            {
                return;
            }

            this.inputManager.Reset();

            this._unregisterEntity(this.gameModel);

            this.gameModel = null;
            this.turnController = null;
            this.playerManager = null;

            this.entitiesById.Clear();
            this.entitiesByKey.Clear();
            this.lastId = 0;

            this.initialized = false;
        }

        #endregion

        #region entity helper functions

        /// <summary>
        /// A key already in use is logged and rejected before an id is assigned, leaving the entity
        /// unchanged. A null or empty key is replaced by one built from the new id, e.g. id 7 gives
        /// "entity_7". Id and Key are written to the entity before it is stored, and
        /// TXInterface.Register runs last, once the entity is findable both ways.
        /// </summary>
        private void _registerEntity(string entityKey, Entity entity)
        {
            if (!String.IsNullOrEmpty(entityKey) && entitiesByKey.ContainsKey(entityKey))
            {
                Debug.LogError("The entity with key " + entityKey + " is already registered !");
                return;
            }

            entity.Id = GenerateId();

            if(String.IsNullOrEmpty(entityKey))
            {
                entityKey = "entity_" + entity.Id.ToString();
            }
            
            entity.Key = entityKey;

            entitiesById[entity.Id] = entity;
            entitiesByKey[entity.Key] = entity;

            entity.TXInterface.Register();
        }

        /// <summary>
        /// Checks membership by Id only. If found, it removes the entity from both maps under its
        /// current Id and Key, then calls TXInterface.Unregister. An unknown id is logged and
        /// nothing is removed.
        /// </summary>
        private void _unregisterEntity(Entity entity)
        {
            if (!entitiesById.ContainsKey(entity.Id))
            {
                Debug.LogError("The entity with key " + entity.Key + "; id: " + entity.Id + " is not registered");
                return;
            }

            entitiesById.Remove(entity.Id);
            entitiesByKey.Remove(entity.Key);

            entity.TXInterface.Unregister();
        }

        /// <summary>
        /// Returns null with a logged error when no entity has this id, and null without logging
        /// when the entity exists but is not a T, because of the as cast.
        /// </summary>
        private T _getEntity<T>(int id) where T : Entity
        {
            Entity entity = null;

            if (!entitiesById.TryGetValue(id, out entity))
            {
                Debug.LogError("Entity not found by id: " + id);
                return null;
            }
            return entity as T;
        }

        /// <summary>
        /// Same two null cases as the id overload; a null key makes TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        private T _getEntity<T>(string key) where T : Entity
        {
            Entity entity = null;

            if (!entitiesByKey.TryGetValue(key, out entity))
            {
                Debug.LogError("Entity not found by key: " + key);
                return null;
            }
            return entity as T;
        }

        /// <summary>
        /// Builds a new list each call and sorts it with Entity's priority comparer, so callers can
        /// reorder or change it without touching the registry.
        /// </summary>
        private List<Entity> _getAllEntities()
        {
            List<Entity> res = new List<Entity>(entitiesById.Values);
            res.Sort(Entity.GetPriorityComparer());
            return res;
        }

        private int GenerateId()
        {
            return ++lastId;
        }

        #endregion

        #region public world API

        public static PlayerManager PlayerManager
        {
            get
            {
                return Instance.playerManager;
            }
        }

        public static TurnController TurnController
        {
            get
            {
                return Instance.turnController;
            }
        }

        public static EntityViewFactory EntityViewFactory
        {
            get
            {
                return Instance.entityViewFactory;
            }
        }

        public static CommandManager CommandManager
        {
            get
            {
                return Instance.commandManager;
            }
        }

        public static LuaManager LuaManager
        {
            get
            {
                return Instance.luaManager;
            }
        }

        /// <summary>
        /// Exposes the same command manager object through ITXCommandManager, visible only inside
        /// this assembly.
        /// </summary>
        internal static ITXCommandManager CommandManagerTX
        {
            get
            {
                return Instance.commandManager;
            }
        }

        #endregion public world API

        #region custom XML API

        public static GameModel GameModel
        {
            get
            {
                return Instance.gameModel;
            }
        }

        /// <summary>
        /// Before Init or after Reset the game model is null, so this returns Challenge instead of
        /// reading it.
        /// </summary>
        public static CombatState CombatState
        {
            get
            {
                if (!Instance.initialized)
                {
                    return CombatState.Challenge;
                }
                return Instance.gameModel.State;
            }
        }

        /// <summary>
        /// Falls back to Single under the same uninitialized condition as CombatState.
        /// </summary>
        public static CombatTypes CombatType
        {
            get
            {
                if (!Instance.initialized)
                {
                    return CombatTypes.Single;
                }
                return Instance.gameModel.CombatType;
            }
        }

        /// <summary>
        /// Set from outside; neither Init nor Reset assigns or clears it.
        /// </summary>
        public static EntityManager EntityManager
        {
            get
            {
                return Instance.entityManager;
            }
            set
            {
                Instance.entityManager = value;
            }
        }

        public static InputManager InputManager
        {
            get
            {
                return Instance.inputManager;
            }
            set
            {
                Instance.inputManager = value;
            }
        }

        #endregion custom XML API

        #region public init API

        public static void Init(GameModel gameModel, TurnController turnController, EntityViewFactory entityViewFactory)
        {
            Instance._init(gameModel, turnController, entityViewFactory);
        }

        public static void Reset()
        {
            Instance._reset();
        }

        #endregion public init API

        #region public entity interface

        public static void RegisterEntity(string entityKey, Entity entity)
        {
            Instance._registerEntity(entityKey, entity);
        }

        public static void UnregisterEntity(Entity entity)
        {
            Instance._unregisterEntity(entity);
        }

        public static T GetEntity<T>(int id) where T : Entity
        {
            return Instance._getEntity<T>(id);
        }

        public static T GetEntity<T>(string key) where T : Entity
        {
            return Instance._getEntity<T>(key);
        }

        public static List<Entity> GetAllEntities()
        {
            return Instance._getAllEntities();
        }

        #endregion public entity interface
    }
}

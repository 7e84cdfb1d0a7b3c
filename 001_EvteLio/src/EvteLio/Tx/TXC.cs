/*
 * Acts as a static hub that holds the game's managers, controllers and settings, and extends TXI
 * by casting its base accessors to mission-specific types. InitGlobal runs once per process: it
 * builds the managers, registers message queues, initialises the world and quest state, then loads
 * JSON data, settings and persisted save data in that order. Grid and InputController are looked
 * up on first access and cached in static fields. SavePersistedData and LoadPersistedData handle
 * the same four stores (memory, quests, world, game logic) in their own orders.
 */
using EvteLio.JAF.UI;
using EvteLio.Tx;
using EvteLio.Tx.Controller;
using EvteLio.Tx.Dialog;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.GameLogic;
using EvteLio.Tx.GameMemory;
using EvteLio.Tx.Messages;
using EvteLio.Tx.Notification;
using EvteLio.Tx.Quest;
using EvteLio.Tx.Story;
using EvteLio.Tx.View;
using EvteLio.Tx.View.Entities;
using EvteLio.Tx.View.Interaction;
using System;
using System.Reflection;
using GarroTix.Core;
using GarroTix.NetworkedCombatSystem;
using UnityEngine;

namespace EvteLio.Tx
{
    public class TXC : TXI
    {
        /// <summary>
        /// Set only on the last line of InitGlobal, so an exception partway through leaves it false
        /// and a later call starts over from the beginning.
        /// </summary>
        private static bool globalInit = false;

        private static GridView grid;
        
        private static GameController controller = new GameController();
        
        public static GridView Grid
        {
            get
            {
                // Once a view is cached, later reads return it without a new lookup, and nothing
                // in this class clears the field.
                if (grid == null)
                {
                    grid = EntityManager.GetView<GridView>(MissionModel.Instance.Grid);
                }
                return grid;
            }
        }

        public static GameController Controller
        {
            get
            {
                return controller;
            }
        }

        public static MissionModel GameModel
        {
            get
            {
                // The "as" cast returns null when the base model is not a MissionModel, rather
                // than throwing.
                return TXI.GameModel as MissionModel;
            }
        }

        public static JAFTurnController TurnController
        {
            get
            {
                return TXI.TurnController as JAFTurnController;
            }
        }

        private static InteractionManager interactionManager = new InteractionManager();
        public static InteractionManager InteractionManager
        {
            get
            {
                return interactionManager;
            }
        }
        
        private static EventManager eventManager = new EventManager();
        public static EventManager EventManager
        {
            get
            {
                return eventManager;
            }
        }

        public static LevelLoader LevelLoader { get; set; }

        public static AssetManager AssetManager { get; set; }

        public static CameraController CameraController { get; set; }

        private static TempInputController _inputController = null;
        public static TempInputController InputController
        {
            get
            {
                // A null cast result is not kept, so the lookup is tried again on the next access
                // until it succeeds.
                if (_inputController == null)
                {
                    _inputController = TXI.InputManager as TempInputController;
                }
                return _inputController;
            }
        }
        
        public static GameManager GameManager { get; set; }

        public static GUIManager GUIManager { get; set; }

        public static GameLogicManager GameLogicManager { get; set; }

        public static QuestManager QuestManager { get; set; }

        public static DialogManager DialogManager { get; set; }

        public static NotificationManager NotificationManager { get; set; }

        public static StoryManager StoryManager { get; set; }

        public static RandomNameResponseManager RandomNameResponseManager { get; set; }

        /// <summary>
        /// Within this class, these settings are assigned only by LoadData, after the JSON item and
        /// unit data is loaded.
        /// </summary>
        public static GameSettings GameSettings { get; protected set; }

        public static GameRulesSettings GameRulesSettings { get; protected set; }

        public static WorldModel WorldModel { get; private set; }

        public static GameMemoryManager GameMemoryManager { get; private set; }

        /// <summary>
        /// Holds the result of WorldModel.LoadData, refreshed on each LoadPersistedData call.
        /// </summary>
        public static bool isSaveGame = false;

        private static void InitMessages()
        {
            MessageBroker.Instance.Init(typeof(SystemQueues), typeof(CombatViewQueues));
        }

        public static void InitGlobal()
        {
            if (globalInit)
            {
                return;
            }
            // Process-wide flags are set before any manager is constructed.
            Debug.Log(4, "InitGlobal");
            Application.runInBackground = true;
            Configuration.GameAssembly = Assembly.GetExecutingAssembly();
            Debug.DiscardUncategorisedMessages = true;

            GameLogicManager = new GameLogicManager();

            QuestManager = new QuestManager();

            RandomNameResponseManager = new RandomNameResponseManager();
            
            NotificationManager = new NotificationManager();

            QuestManager = new QuestManager();

            DialogManager = new DialogManager();

            StoryManager = new StoryManager();

            WorldModel = new WorldModel();

            GameMemoryManager = new GameMemoryManager();

            // Runs only after every manager is constructed, because WorldModel.Init,
            // QuestManager.Init and LoadData call into those instances.
            InitMessages();
            WorldModel.Init();
            QuestManager.Init();
            LoadData();

            globalInit = true;
        }

        private static void LoadData()
        {
            UnitsLoader.Instance.LoadJSON();
            ItemsLoader.Instance.LoadJSON();

            RandomNameResponseManager.Init();
            
            Tx.AnimationSystem.RootMotionData.Init(new Vector3(0.96f, 0.0f, 0.96f));

            // Both settings files are resolved through FileManager.GetModFile and loaded before
            // LoadPersistedData.
            GameSettings = GameSettings.Load(FileManager.GetModFile("Data/GameSettings.json"));
            GameRulesSettings = GameRulesSettings.Load(FileManager.GetModFile("Data/GameRulesSettings.json"));

            LoadPersistedData();
        }

        public static void SavePersistedData()
        {
            Debug.Log(4, "SavePersistedData: ");

            // Assumes InitGlobal has already run, since every manager used here is created there.
            GameMemoryManager.SaveMemory();

            QuestManager.SaveData();

            WorldModel.SaveData();

            GameLogicManager.SaveData();
        }

        public static void LoadPersistedData()
        {
            // Must run after the managers and settings exist; LoadData calls it last.
            isSaveGame = WorldModel.LoadData();
            
            QuestManager.LoadDefault();
        
            GameMemoryManager.LoadStoredMemory();
            
            GameLogicManager.LoadData();
        }

        public static void ClearMemory()
        {
            // Collecting and then waiting for finalizers releases managed references first, so
            // UnloadUnusedAssets can free assets that were held only by those objects.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Resources.UnloadUnusedAssets();
        }
        
        public static UnitEntityView GetUnitView(JAFUnit unit)
        {
            // Gets the view that EntityManager has registered for this unit model.
            return EntityManager.GetView<UnitEntityView>(unit);
        }
    }
}

using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using EvteLio.Tx;
using EvteLio.Tx.JObjectSerialization;
using EvteLio.Lua;
using Newtonsoft.Json;
using UniLua;

/*  QuestManager is the central class for the entire quest system.  It contains the List of quests
    loaded from json, as well as the state of each quest and each quest goal.
 */

namespace EvteLio.Tx.Quest
{
    /// <summary>
    /// Quest.  The main instance of an in-game quest.  Quests are loaded as part of the Quest
    /// Manager class.  Quests contain a list of goals, which the character must complete in order
    /// to finish the quest.  They contain scripts that can run based on different character actions.
    /// New quests only become available by running a script that makes the quest active.
    /// </summary>
    public class Quest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EvteLio.Tx.Quest.Quest"/> class.
        /// </summary>
        /// <param name="questID">The quest ID.  This should be unique among all quests.</param>
        /// <param name="title">Title of the quest.  Used to refer to this quest in UI elements.</param>
        /// <param name="description">Description of the quest. Used to describe the quest in the UI.</param>
        /// <param name="rewardText">Text which can be used to describe the reward for completing this
        /// quest.</param>
        /// <param name="questType">The quest type.</param>
        /// <param name="goals">The list of quest goals making up the objectives of the quest.</param>
        /// <param name="activationScript">A script to run when this quest becomes active.</param>
        /// <param name="completionScript">A script to run when this quest completes.</param>
        /// <param name="failScript">A script to run when the character fails this quest.</param>
        /// <param name="abandonScript">A script to run when this quest is abandoned.</param>
        public Quest(string questID, string title, string description, string rewardText, QuestType questType, List<QuestGoal> goals, string activationScript, string completionScript, string failScript, string abandonScript)
        {
            // The constructor keeps the goal list it is given rather than a copy, so later changes
            // to that list show up in the quest.
            QuestID = questID;
            Title = title;
            Description = description;
            RewardText = rewardText;
            QType = questType;
            Goals = goals;
            ActivationScript = activationScript;
            CompletionScript = completionScript;
            FailScript = failScript;
            AbandonScript = abandonScript;
        }

        /// <summary>
        /// Loading and lookups treat this as unique: the loader drops any quest whose ID is already
        /// loaded or already in the batch.
        /// </summary>
        public String QuestID { get; set; } // Unique ID for quest, all goals must be grouped under the quest
        public String Title { get; set; } // Title of quest (to be displayed in UI)
        public String Description { get; set; } // Description of quest (to be displayed in UI)
        public String RewardText { get; set; } // Text description of reward for quest (to be displayed in UI)

        public QuestType QType { get; set; } // Distinguishes between quests that are optional and those which are required
        public List<QuestGoal> Goals { get; set; }  // List of goals that make up a quest

        public String ActivationScript { get; set; } // Script to be run when quest activated
        public String CompletionScript { get; set; } // Script to be run when quest is completed
        public String FailScript { get; set; } // Script to be run when quest fails
        public String AbandonScript { get; set; } // Script to be run when quest is abandoned

        /// <summary>
        /// Converts the json dictionary containing a json array to a List of QuestGoals
        /// </summary>
        /// <returns>The to goal list.</returns>
        /// <param name="questGoalArray">Quest goal array.</param>
        private static List<QuestGoal> ConvertToGoalList(JArray questGoalArray)
        {
            List<QuestGoal> goals = new List<QuestGoal>();
            // Only the parsed array entries are walked here, so an empty "Goals" array gives a
            // quest with no goals.
            List<JObject> questGoals = questGoalArray.arrayValues;

            foreach (JObject obj in questGoals)
            {
                QuestGoal goal = QuestGoal.FromJSON( obj );
                // A goal that fails validation is left out and the quest is still built, so a
                // quest can load with fewer goals than its file lists.
                if (goal != null)
                    goals.Add ( goal );
            }

            return goals;
        }

        /// <summary>
        /// Validate the specified JSON loaded data.
        /// </summary>
        /// <param name="quest">Quest.</param>
        private static bool Validate(JObject quest)
        {
            bool valid = true;
            // Every missing key is appended with no separator, so one log line can hold several
            // names run together, such as "Missing titleMissing rewardText".
            string missedFields = string.Empty;
            // Only the presence of each key is checked, not its type or whether it is empty, so
            // FromJSON can still throw on a value of the wrong kind.
            if (!quest.values.ContainsKey("questID"))
            {
                valid = false;
                missedFields += "Missing questID";
            }
            if (!quest.values.ContainsKey("title"))
            {
                valid = false;
                missedFields += "Missing title";
            }
            if (!quest.values.ContainsKey("description"))
            {
                valid = false;
                missedFields += "Missing description";
            }
            if (!quest.values.ContainsKey("rewardText"))
            {
                valid = false;
                missedFields += "Missing rewardText";
            }
            if (!quest.values.ContainsKey("questType"))
            {
                valid = false;
                missedFields += "Missing questType";
            }
            if (!quest.values.ContainsKey("Goals"))
            {
                valid = false;
                missedFields += "Missing Goals";
            }
            if (!quest.values.ContainsKey("activationScript"))
            {
                valid = false;
                missedFields += "Missing activationScript";
            }
            if (!quest.values.ContainsKey("completionScript"))
            {
                valid = false;
                missedFields += "Missing completionScript";
            }
            if (!quest.values.ContainsKey("failScript"))
            {
                valid = false;
                missedFields += "Missing failScript";
            }
            if (!quest.values.ContainsKey("abandonScript"))
            {
                valid = false;
                missedFields += "Missing abandonScript";
            }

            if (!valid)
            {
                Debug.LogError("Quest failed validating JSON data structure");
                Debug.LogError("Errors:" + missedFields);
            }

            return valid;
        }

        /// <summary>
        /// Converts a Quest JObject loaded from JSON into a Quest.
        /// </summary>
        /// <returns>The quest.</returns>
        /// <param name="quest">Quest loaded as a JObject.</param>
        public static Quest FromJSON(JObject quest)
        {
            // A quest that fails validation yields null, and the loader skips it without stopping
            // the load.
            if (Validate( quest ))
            {
                // Convert Goal objects that loaded as a JSON array from our naive converter
                // to a list of QuestGoal objects
                return new Quest(
                    quest.GetValue("questID").AsString(),
                    quest.GetValue("title").AsString(),
                    quest.GetValue("description").AsString(),
                    quest.GetValue("rewardText").AsString(),
                    (QuestType) Enum.Parse(typeof(QuestType), quest.GetValue("questType").AsString()),
                    ConvertToGoalList(quest.GetArray("Goals")),
                    quest.GetValue("activationScript").AsString(),
                    quest.GetValue("completionScript").AsString(),
                    quest.GetValue("failScript").AsString(),
                    quest.GetValue("abandonScript").AsString()
                );            
            }
            return null;
        }      


        /// <summary>
        /// Dumps information about the quest to the console. Used for debugging purposes.
        /// </summary>
        public void Dump()
        {
            // This is logged at error level, so it shows even where only errors are printed.
            Debug.LogError( QuestID + ", " + Title + ", " + Description + ", " + Goals.Count );
        }


    }

    /// <summary>
    /// Quest goal. Objectives in a quest.  The properties of a quest goal are similar to those of
    /// an overall Quest.  However quest goals have scripts to run just when completed, and their
    /// states are 'New', 'Active' or 'Completed'.
    /// </summary>
    public class QuestGoal
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EvteLio.Tx.Quest.QuestGoal"/> class.
        /// </summary>
        /// <param name="questGoalID">Quest goal ID.</param>
        /// <param name="title">Text describing the goal for UI purposes.</param>
        /// <param name="sector">Sector associated with this goal, if any.</param>
        /// <param name="completionScript">A script which runs when this quest goal is completed.</param>
        public QuestGoal(string questGoalID, string title, string sector, string completionScript)
        {
            QuestGoalID = questGoalID;
            Title = title;
            Sector = sector;
            CompletionScript = completionScript;
        }

        public String QuestGoalID { get; set; } // Unique goal ID
        public String Title { get; set; } // Title, describes this goal to player for UI
        public String Sector { get; set; } // What sector if any is associated with this goal
        public String CompletionScript { get; set; } // Script to run when this goal is completed

        /// <summary>
        /// Converts a QuestGoal JObject loaded from JSON into a QuestGoal.
        /// </summary>
        /// <returns>The goal.</returns>
        /// <param name="questGoal">Quest goal loaded from JSON as a JObject.</param>
        public static QuestGoal FromJSON(JObject questGoal)
        {
            // All four keys must be present, including "sector" and "completionScript", so a goal
            // with no sector or script needs those keys set to empty strings.
            if (Validate( questGoal ))
            {
                return new QuestGoal(
                    questGoal.GetValue("goalID").AsString(),
                    questGoal.GetValue("title").AsString(),
                    questGoal.GetValue("sector").AsString(),
                    questGoal.GetValue("completionScript").AsString()
                );
            }

            return null;
        }

        /// <summary>
        /// Validate that the data naively loaded from the JSON file contains what the QuestGoal class
        /// requires.
        /// </summary>
        /// <returns><c>true</c>, if validate was successful, <c>false</c> otherwise.</returns>
        /// <param name="questGoal">Quest goal loaded from JSON as a JObject.</param>
        private static bool Validate(JObject questGoal)
        {
            bool valid = true;
            string missedFields = string.Empty;
            // The goal's file key is "goalID" while the quest's is "questID", so the two names
            // must not be swapped in data files.
            if (!questGoal.values.ContainsKey("goalID"))
            {
                valid = false;
                missedFields += "Missing goalID";
            }
            if (!questGoal.values.ContainsKey("title"))
            {
                valid = false;
                missedFields += "Missing title";
            }
            if (!questGoal.values.ContainsKey("sector"))
            {
                valid = false;
                missedFields += "Missing sector";
            }
            if (!questGoal.values.ContainsKey("completionScript"))
            {
                valid = false;
                missedFields += "Missing completionScript";
            }

            if (!valid)
            {
                Debug.LogError("QuestGoal failed validating JSON data structure");
                Debug.LogError("Errors:" + missedFields);
            }

            return valid;
        }

        /// <summary>
        /// Dumps information about the quest goal to the console. For debugging purposes.
        /// </summary>
        public void Dump()
        {
            Debug.LogError(QuestGoalID + ", " + Title);
        }
    }
            

    /// <summary>
    /// Quest GUI.
    /// Generate a GUI encapsulating the current quests, which ones are new, which ones are active,
    /// which ones are completed and what their goals are.
    /// </summary>
    public class QuestGUI : MonoBehaviour
    {
        /// <summary>
        /// The list opens on the Active tab and keeps the last tab chosen between frames.
        /// </summary>
        private QuestState selectedState = QuestState.Active;

        #region Private Methods

        /// <summary>
        /// Displays the quest details for the passed in quest.
        /// </summary>
        private void DisplayQuest(Quest quest)
        {
            GUILayout.BeginVertical();
            GUILayout.Label (quest.Title);
            GUILayout.Label (quest.Description);

            foreach (QuestGoal goal in quest.Goals)
            {
                // Don't render NEW quest goals
                if (TXC.QuestManager.GetGoalState(quest.QuestID, goal.QuestGoalID) == QuestState.New)
                    continue;

                if (TXC.QuestManager.GetGoalState(quest.QuestID, goal.QuestGoalID) == QuestState.Active)
                    GUILayout.Label ("- " + goal.Title);
                if (TXC.QuestManager.GetGoalState(quest.QuestID, goal.QuestGoalID) == QuestState.Completed)
                    GUILayout.Label ("+ " + goal.Title);
            }

            // Only optional quests get an Abandon button, the same rule AbandonQuest enforces.
            if (quest.QType == QuestType.Optional && GUILayout.Button("Abandon"))
                TXC.QuestManager.AbandonQuest( quest.QuestID );           

            GUILayout.EndVertical();    
        }

        #endregion

        #region MonoBehaviors

        /// <summary>
        /// Renders all quests for the player based on the tab selected - new, active, completed.
        /// At this time there is no option to show the failed quests in the UI.
        /// </summary>
        private void OnGUI()
        {
            GUILayout.BeginVertical();
            GUILayout.Label("Quests");
            GUILayout.BeginHorizontal();

            if (GUILayout.Button ("New"))
                selectedState = QuestState.New;
            if (GUILayout.Button ("Active"))
                selectedState = QuestState.Active;
            if (GUILayout.Button ("Completed"))
                selectedState = QuestState.Completed;
            
            GUILayout.EndHorizontal();

            List<Quest> quests;
            // Failed and Removed are never picked by the buttons, so those quests are never listed
            // here.
            switch (selectedState)
            {
                case QuestState.New:
                    quests = TXC.QuestManager.ListOfNewQuests();
                    break;
                case QuestState.Active:
                    quests = TXC.QuestManager.ListOfActiveQuests();
                    break;
                case QuestState.Completed:
                    quests = TXC.QuestManager.ListOfCompletedQuests();
                    break;
                default:
                    quests = new List<Quest>();
                    break;
            }

            // An empty list draws nothing inside the frame, only the tabs.
            if ( quests.Count == 0)
            {
            } 
            else
            {
                foreach (Quest quest in quests)
                    {
                        DisplayQuest (quest);
                        GUILayout.Space(10);
                    }
            }

            GUILayout.EndVertical();
        }

        #endregion
    }

    /// <summary>
    /// Quest loader - Iterates through all folders within the Data Folder under mod folder, specifically looking for *.json.  Loads any of these,
    /// deserializes them to Quests, and returns a list of Quests that may or may not include all goals specified in all Quest files.
    /// NOTE: This class is intentionally monolithic.  It is designed to only be run once per load.
    /// </summary>
    public class QuestLoader
    {


        public QuestLoader()
        {
        }


        /// <summary>
        /// Loads all quests from the JSON files in the mod's quest folder.
        /// </summary>
        public List<Quest> LoadQuests()
        {
            // Every .json file under this folder and its subfolders is read, so any JSON file
            // placed there must hold a "Quests" array.
            string modDataFolder = FileManager.GetModDirectory("/Data/Quests");

            List<Quest> quests = new List<Quest> ();

            // Find all JSON data files in the quest folder
            string[] files = Directory.GetFiles(modDataFolder, "*.json", System.IO.SearchOption.AllDirectories);
            foreach (string jsonFile in files)
            {
                JObject doc;
                using (StreamReader sr = File.OpenText(jsonFile))
                {
                    JsonReader jr = new JsonTextReader(sr);
                    // The first Read moves the reader onto the opening token before
                    // JObject.Deserialize consumes the object.
                    jr.Read();
                    doc = JObject.Deserialize(jr);
                }

                // Use the naive converter to walk the graph bottom up and return a strongly typed object
                List<JObject> questArray = doc.GetArray("Quests").arrayValues;
                foreach(JObject objs in questArray) 
                {
                    Quest quest = Quest.FromJSON( objs );                    
                    if (quest != null)
                    {
                        // Duplicates are checked against quests already held by the manager and
                        // against this batch; the first one found is kept and later ones are
                        // logged and dropped.
                        if (TXC.QuestManager.FindQuestByID( quest.QuestID ) != null || quests.Exists(q => q.QuestID == quest.QuestID))
                            Debug.LogError("Error loading quests - duplicate quest id found loading file: " + jsonFile );
                        else
                            quests.Add( quest );
                    }
                }
            }

            return quests;
        }

    }

    /// <summary>
    /// Integrates the quest manager with LUA scripting. This allows Quest Scripts (e.g. Activation, Completion,
    /// Fail, Abandon scripts) to call methods on the Quest Manager and make Quests or QuestGoals active, completed,
    /// or failed.
    /// Note that these scripts can be called from other places as well, not just as part of a Quest or QuestGoal,
    /// e.g. from NPC character or any other object using the Lua system to execute script.
    /// </summary>
    public class QuestLuaWrapper : MonoBehaviour
    {
        /// <summary>
        /// Lua scripts reach these functions through this library name, such as
        /// quest.UpdateQuest(id, "Active").
        /// </summary>
        public const string LibName = "quest";

        /// <summary>
        /// Abandon the quest specified.
        /// </summary>
        /// <param name="state">State.</param>
        public static int AbandonQuest(ILuaState state)
        {
            // L_CheckString raises a Lua error when the argument is not a string, so a bad call
            // ends the script.
            string questID = state.L_CheckString(1);
            TXC.QuestManager.AbandonQuest( questID );
            return 0;
        }

        /// <summary>
        /// Update a quest's state given its quest ID.
        /// </summary>
        /// <param name="state">Lua State</param>
        public static int UpdateQuestState(ILuaState state)
        {
            string questID = state.L_CheckString(1);
            string newState = state.L_CheckString(2);

            try
            {
                // The state text must match a QuestState name exactly and with the same case; a
                // bad name is logged rather than raised into Lua.
                TXC.QuestManager.UpdateQuestState(questID, (QuestState)Enum.Parse(typeof(QuestState), newState));
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to execute UpdateQuest " + e.ToString());
            }

            return 0;
        }

        /// <summary>
        /// Update a quest's goal's state given its quest ID and its quest goal's ID.
        /// </summary>
        /// <param name="state">Lua State</param>
        public static int UpdateGoalState(ILuaState state)
        {
            string questID = state.L_CheckString(1);
            string goalID = state.L_CheckString(2);
            string newState = state.L_CheckString(3);

            // Unlike UpdateQuestState, a bad state name is not caught here, so Enum.Parse throws
            // back into the calling script.
            TXC.QuestManager.UpdateGoalState( questID, goalID, (QuestState)Enum.Parse(typeof(QuestState), newState));
            return 0;
        }

        /// <summary>
        /// Get the quest's state given its questID.
        /// </summary>
        /// <returns>The quest's state.</returns>
        /// <param name="state">Lua State</param>
        public static int GetQuestState(ILuaState state)
        {
            string questID = state.L_CheckString(1);

            // States cross into Lua as their enum names, the same strings UpdateQuest and
            // UpdateGoal accept.
            state.PushString(TXC.QuestManager.GetQuestState(questID).ToString());
            return 1;
        }

        /// <summary>
        /// Get a quest goal's state given its questID and its quest goal's ID.
        /// </summary>
        /// <returns>The quest goal's state.</returns>
        /// <param name="state">Lua State</param>
        public static int GetGoalState(ILuaState state)
        {
            string questID = state.L_CheckString(1);
            string goalID = state.L_CheckString(2);

            state.PushString( TXC.QuestManager.GetGoalState( questID, goalID ).ToString() );
            return 1;
        }

        // Map all of the functions available in this LUA wrapper to Named Pair methods
        public static int Map(ILuaState lua)
        {
            // These names are the Lua-side names and differ from the C# method names, such as
            // "UpdateQuest" for UpdateQuestState.
            NameFuncPair[] lib = {
                new NameFuncPair("Abandon", AbandonQuest),
                new NameFuncPair("UpdateQuest", UpdateQuestState),
                new NameFuncPair("UpdateGoal", UpdateGoalState),
                new NameFuncPair("GetQuestState", GetQuestState),
                new NameFuncPair("GetGoalState", GetGoalState)
            };
            
            lua.L_NewLib(lib);
            return 1;
        }
    }

    /*  Quest Manager controls the management of Quest and Goal Objectives.
    */
    public class QuestManager
    {
        private List<Quest> quests;
        private Dictionary<string, QuestState> questStates;   // Map from quest ID to current state
        /// <summary>
        /// Goal keys join the quest ID and goal ID with "##", such as "Q1##G2", so the same goal ID
        /// can sit under different quests.
        /// </summary>
        private Dictionary<string, QuestState> goalStates;    // Map from quest ID and goal ID to current state

        /// <summary>
        /// Registers this instance as the active quest manager and initializes it.
        /// </summary>
        public QuestManager()
        {
            // Building a manager makes it the global one at once, so a second instance replaces
            // the first for every TXC.QuestManager caller.
            TXC.QuestManager = this;

            Init();
        }

        /// <summary>
        /// Called once to Init the class only.  Afterwards LoadDefault should be called to load the quests.
        /// </summary>
        public void Init()
        {
            quests = new List<Quest>();
            questStates = new Dictionary<string, QuestState>();
            goalStates = new Dictionary<string, QuestState>();
        }

        /// <summary>
        /// Reset & reload the quest data to the defaults.
        /// </summary>
        public void LoadDefault()
        {
            // Clearing first lets LoadDefault run again without hitting duplicate keys in the Add
            // calls below.
            Init();
           
            QuestLoader loader = new QuestLoader();
            // The loader checks IDs against the manager's quest list, which Init has just emptied,
            // so only duplicates in the files themselves are caught.
            quests = loader.LoadQuests();

            // Populate the dictionary for quest states and goal states.  We use a single dictionary to make for
            // easier lookup and saving of quest states in the save file.
            foreach(Quest quest in quests)
            {
                // A duplicate goal ID within one quest makes this Add throw, since the loader only
                // checks quest IDs.
                questStates.Add(quest.QuestID, QuestState.New);

                foreach(QuestGoal goal in quest.Goals)
                {
                    goalStates.Add(quest.QuestID + "##" + goal.QuestGoalID, QuestState.New);
                }
            }
          
            // Load the json file that persists quest state and apply it
            LoadData();
        }

        /// <summary>
        /// Loads the saved quest and goal states from the JSON data file into memory. If the JSON file is not found,
        /// all states stay at their defaults.
        /// </summary>
        private void LoadData()
        {
            string saveStatePath = FileManager.GetPlatformPath(UnityEngine.Application.persistentDataPath + "/Quests.json");

            if (!File.Exists(saveStatePath))
            {
                Debug.Log(4, "Trying to load file, but none was found");
                return;
            }

            // Load the JSON saved states
            JObject doc;
            using (StreamReader sr = File.OpenText(saveStatePath))
            {
                JsonReader jr = new JsonTextReader(sr);
                jr.Read();
                doc = JObject.Deserialize(jr);
            }

            // Deserialize the quests
            JObject questStatesJson = doc.GetObject("QuestStates");
            foreach (KeyValuePair<String, JObject> obj in questStatesJson.values)
            {
                string questID = obj.Key;
                JValue questStateJValue = obj.Value as JValue;
                // Saved keys are written even when no loaded quest has that ID, so stale entries
                // from an old save stay in the dictionaries and are saved again.
                questStates[questID] = questStateJValue.As<QuestState>();
            }


            // Deserialize the goals
            JObject goalStatesJson = doc.GetObject("GoalStates");
            foreach (KeyValuePair<String, JObject> obj in goalStatesJson.values)
            {
                string goalID = obj.Key;
                JValue goalStateJValue = obj.Value as JValue;
               goalStates[goalID] = goalStateJValue.As<QuestState>();
            }
        }

        /// <summary>
        /// Persist the current state of the quests down to disk as JSON spec.
        /// </summary>
        public void SaveData()
        {
            Dictionary<string, System.Object> json = new Dictionary<string, System.Object>();

            json.Add("QuestStates", questStates);
            json.Add("GoalStates", goalStates);

            // The whole state file is rewritten each time, and enums are written as numbers by
            // default, which is what As<QuestState> must read back.
            File.WriteAllText(FileManager.GetPlatformPath(UnityEngine.Application.persistentDataPath + "/Quests.json"), JsonConvert.SerializeObject(json, Formatting.Indented));
        }


        /// <summary>
        /// Find the goal of the specified quest by their IDs.
        /// </summary>
        /// <returns>The quest goal.</returns>
        /// <param name="questID">Quest ID.</param>
        /// <param name="goalID">Goal ID.</param>
        private QuestGoal FindQuestGoalByID(string questID, string goalID)
        {
            foreach (Quest quest in quests)
            {
                if (quest.QuestID.Equals( questID ))
                {
                    foreach (QuestGoal goal in quest.Goals)
                    {
                        if (goal.QuestGoalID.Equals( goalID ))
                            return goal;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the quest by quest ID.
        /// </summary>
        /// <returns>The quest by ID.</returns>
        /// <param name="questID">Quest ID.</param>
        public Quest FindQuestByID(string questID)
        {
            foreach (Quest quest in quests)
            {
                if (quest.QuestID.Equals( questID ))
                {
                    return quest;
                }
            }
            return null;
        }

        /// <summary>
        /// Lists the quests in the New state.
        /// </summary>
        /// <returns>The of new quests.</returns>
        public List<Quest> ListOfNewQuests()
        {
            List<Quest> retList = new List<Quest>();

            foreach (Quest quest in quests)
            {
                // Every loaded quest has a state entry after LoadDefault, so this check only
                // matters for quests added some other way.
                if (questStates.ContainsKey( quest.QuestID ))
                if (questStates[ quest.QuestID ] == QuestState.New)
                retList.Add( quest );
            }

            return retList;
        }

        /// <summary>
        /// Lists the quests are in the Active state (not completed, but accessible).
        /// </summary>
        /// <returns>The of active quests.</returns>
        public List<Quest> ListOfActiveQuests()
        {
            List<Quest> retList = new List<Quest>();

            foreach (Quest quest in quests)
            {
                if (questStates.ContainsKey( quest.QuestID ))
                if (questStates[ quest.QuestID ] == QuestState.Active)
                    retList.Add( quest );
            }

            return retList;
        }

        /// <summary>
        /// Lists the quests in the completed state.
        /// </summary>
        /// <returns>The of completed quests.</returns>
        public List<Quest> ListOfCompletedQuests()
        {
            List<Quest> retList = new List<Quest>();

            foreach (Quest quest in quests)
            {
                if (questStates.ContainsKey(quest.QuestID))
                if (questStates[ quest.QuestID ] == QuestState.Completed)
                    retList.Add( quest );
            }

            return retList;
        }

        /// <summary>
        /// Abandons the optional quest with the specified quest ID.
        /// </summary>
        /// <param name="questID">Quest ID.</param>
        public void AbandonQuest(string questID)
        {
            Quest quest = FindQuestByID(questID);

            if (quest == null)
                return;

            // Check that this is an optional quest
            if (quest.QType == QuestType.Optional)
            {
                if (questStates.ContainsKey( quest.QuestID ))
                if (questStates[ quest.QuestID ] != QuestState.Removed && questStates[ quest.QuestID ] != QuestState.Completed)
                {
                    questStates[ quest.QuestID ] = QuestState.Removed;
                    // An empty script string means no script; a null script is not checked against
                    // and would be passed to RunScript.
                    if (quest.AbandonScript != string.Empty)
                        LuaManager.Instance.RunScript(quest.AbandonScript);

                    // Update the GUI
                    TXC.GUIManager.QuestView.UpdateGui(ListOfActiveQuests());
                    TXC.GUIManager.StrategicLayer.panes.objectives.UpdateGui( ListOfActiveQuests() );
                }
            }
        }


        /// <summary>
        /// Updates quest state to make a quest active, completed or failed, running the quest's script for the
        /// new state.
        /// </summary>
        /// <param name="questID">Quest ID.</param>
        /// <param name="newState">New state.</param>
        public void UpdateQuestState(string questID, QuestState newState)
        {
            Quest quest = FindQuestByID( questID );

            if (quest == null)
            {
                Debug.LogError("Trying to update unknown Objective: " + questID);
                return;
            }

            // Get the old state
            if (questStates.ContainsKey(quest.QuestID) && (questStates[quest.QuestID] != newState))
            {
                Debug.L("Objective state for " + questID + " going from " + 
                questStates[quest.QuestID].ToString() + " to " + newState.ToString());

                // Special readonly handling only, unable to be overridden via script
                // Once the quest is complete or removed it stays that way
                if (questStates[quest.QuestID] != QuestState.Completed && questStates[quest.QuestID] != QuestState.Removed)
                {
                    // The state is set before the script runs, so a script that reads this quest's
                    // state sees the new one.
                    questStates[quest.QuestID] = newState;

                    // Execute the quest scripts
                    switch (newState)
                    {
                        case QuestState.Active:
                            if (quest.ActivationScript != string.Empty)
                            LuaManager.Instance.RunScript(quest.ActivationScript);

                            TXC.NotificationManager.Display("New Objective", quest.Title);
                        break;

                        case QuestState.Completed:
                            if (quest.CompletionScript != string.Empty)
                            LuaManager.Instance.RunScript(quest.CompletionScript);

                            TXC.NotificationManager.Display("Objective Completed", quest.Title);
                        break;

                        case QuestState.Failed:
                            if (quest.FailScript != string.Empty)
                            LuaManager.Instance.RunScript(quest.FailScript);

                            TXC.NotificationManager.Display("Objective Failed", quest.Title);
                        break;
                    }
                }

                // Update the GUI
                TXC.GUIManager.QuestView.UpdateGui(ListOfActiveQuests());
                TXC.GUIManager.StrategicLayer.panes.objectives.UpdateGui(ListOfActiveQuests());
            }
        }

        /// <summary>
        /// Updates state for a quest goal, given a quest id and a quest goal id.  Runs the goal's completion
        /// script when it is completed.
        /// </summary>
        /// <param name="questID">Quest ID.</param>
        /// <param name="goalID">Goal ID.</param>
        /// <param name="newState">New state.</param>
        public void UpdateGoalState(string questID, string goalID, QuestState newState)
        {
            QuestGoal goal = FindQuestGoalByID( questID, goalID );
            if (goal == null)
                return;

            // Goal / Quest status updates can only happen if the overall quest is active
            Quest quest = FindQuestByID( questID );
            if (quest == null)
                return;

            // Can't work on goals of quests that are not active
            if (questStates.ContainsKey(quest.QuestID) && (questStates[quest.QuestID] != QuestState.Active))
                return;

            if (goalStates.ContainsKey( questID + "##" + goalID ) && (goalStates[questID + "##" + goalID] != newState))
            {
                Debug.L("Objective goal state for " + questID + " " + goalID + " going from " + 
                goalStates[questID + "##" + goalID].ToString() + " to " + newState.ToString());

                // Special readonly handling only, unable to be overridden via script
                // Once the goal is complete it stays complete
                if (goalStates[questID + "##" + goalID] != QuestState.Completed)
                {
                    // Execute the quest goal script
                    switch (newState)
                    {
                        case QuestState.Active:
                        // Goal states are stored inside each case, so an unhandled state such as
                        // Failed changes nothing yet still refreshes the GUI.
                        goalStates[questID + "##" + goalID] = newState;

                        TXC.NotificationManager.Display("New Objective Goal", goal.Title);
                            // Is there a Sector special associated with this goal?  If so, light it up on the map
                            if (goal.Sector != string.Empty)
                                TXC.GUIManager.StrategicLayer.AddQuestIconToSector(goal.Sector);
                        break;

                        case QuestState.Completed:
                        goalStates[questID + "##" + goalID] = newState;

                        if (goal.CompletionScript != string.Empty)
                            LuaManager.Instance.RunScript(goal.CompletionScript);

                        TXC.NotificationManager.Display("Objective Goal Completed", goal.Title);
                            // Is there a Sector special associated with this goal?  If so, turn off the special on the map
                            if (goal.Sector != string.Empty)
                                TXC.GUIManager.StrategicLayer.RemoveQuestIconToSector(goal.Sector);
                        break;
                    }
                }

                // Update the GUI
                TXC.GUIManager.QuestView.UpdateGui(ListOfActiveQuests());
                TXC.GUIManager.StrategicLayer.panes.objectives.UpdateGui(ListOfActiveQuests());
            }
        }

        /// <summary>
        /// Gets the quest state for the specified quest ID.
        /// </summary>
        /// <returns>The quest state.</returns>
        /// <param name="questID">Quest ID.</param>
        public QuestState GetQuestState(string questID)
        {
            if (questStates.ContainsKey(questID))
                return questStates[questID];
            // An unknown quest ID reads as New rather than failing, so a typo in a script looks
            // like an unstarted quest.
            return QuestState.New;
        }

        /// <summary>
        /// Gets the quest goal state for the specified quest ID and goal ID pair.
        /// </summary>
        /// <returns>The goal state.</returns>
        /// <param name="questID">Quest ID.</param>
        /// <param name="goalID">Goal ID.</param>
        public QuestState GetGoalState(string questID, string goalID)
        {
            if (goalStates.ContainsKey( questID + "##" + goalID ))
                return goalStates[questID + "##" + goalID];

            // An unknown quest or goal ID reads as New, which the quest list treats as hidden.
            return QuestState.New;
        }

        /// <summary>
        /// Updates the TXE GUI quest related elements to the current state.
        /// </summary>
        public void UpdateView()
        {
            TXC.GUIManager.QuestView.UpdateGui( ListOfActiveQuests() );
            TXC.GUIManager.StrategicLayer.panes.objectives.UpdateGui( ListOfActiveQuests() );
        }
        
    }
}

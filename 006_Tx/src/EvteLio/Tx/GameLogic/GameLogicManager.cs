using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace EvteLio.Tx.GameLogic
{
    /// <summary>
    /// Holds the triggers of the loaded level, runs the event triggers of a game event and keeps their run
    /// state (enabled, hasRun) by uniqueID in GameLogic.json. Created in TXC.InitGlobal; Instance is that object.
    /// </summary>
    public class GameLogicManager
    {
        private List<Trigger> triggers = new List<Trigger>();
        private Dictionary<string, Dictionary<string, object>> savedStates = new Dictionary<string, Dictionary<string, object>>();

        public static GameLogicManager Instance
        {
            get
            {
                return TXC.GameLogicManager;
            }
        }

        public void RegisterTrigger(Trigger trigger)
        {
            triggers.Add(trigger);

            // A trigger saved before gets back its run state.
            Dictionary<string, object> state;
            if (savedStates.TryGetValue(trigger.uniqueID, out state))
            {
                trigger.Load(state);
            }
        }

        public void UnregisterTrigger(Trigger trigger)
        {
            triggers.Remove(trigger);
        }

        public void ClearAllTriggers()
        {
            triggers.Clear();
        }

        public void ExecuteTriggers(EventType eventType)
        {
            // A copy, since an effect may load another level and so clear the list.
            foreach (var trigger in triggers.ToArray())
            {
                var eventTrigger = trigger as EventTrigger;
                if (eventTrigger != null && eventTrigger.eventType == eventType)
                {
                    eventTrigger.Activate(string.Empty);
                }
            }
        }

        public void SaveData()
        {
            foreach (var trigger in triggers)
            {
                var state = new Dictionary<string, object>();
                trigger.Save(state);
                savedStates[trigger.uniqueID] = state;
            }

            File.WriteAllText(FileManager.GetPlatformPath(Application.persistentDataPath + "/GameLogic.json"), JsonConvert.SerializeObject(savedStates, Formatting.Indented));
        }

        public void LoadData()
        {
            savedStates = new Dictionary<string, Dictionary<string, object>>();

            string path = FileManager.GetPlatformPath(Application.persistentDataPath + "/GameLogic.json");
            if (!File.Exists(path))
            {
                return;
            }

            savedStates = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(File.ReadAllText(path));
        }
    }
}

/*
 * Holds one game-logic trigger: a Lua condition script, a Lua effect script, and flags for
 * enabling and one-shot use. Activate runs the effect through LuaManager when the trigger is
 * enabled, not spent and its condition passes. Serialize and Deserialize carry the design settings
 * and a uniqueID, and Deserialize registers the trigger with GameLogicManager. Save and Load carry
 * only the runtime enabled and hasRun values.
 */
using EvteLio.Tx.JObjectSerialization;
using EvteLio.Tx.View;
using System.Collections.Generic;
using EvteLio.Lua;

namespace EvteLio.Tx.GameLogic
{


    [System.Serializable]
    public class Trigger
    {

        public string conditionScript;
        public string effectScript;

        public bool runOnlyOnce = false;
        public bool enabled = true;
        public bool executeOnNonFaction1 = false;

        public string uniqueID = "";

        /// <summary>
        /// Every successful Activate sets this, but it blocks later runs only when runOnlyOnce is
        /// true.
        /// </summary>
        public bool hasRun { get; private set; }

        public Trigger()
        {
            enabled = true;
        }

        public bool CheckFilterConditionIsMet(string locals)
        {
            if (HasRun()) return false;

            // An empty condition always passes; any other text is run by LuaManager with the same
            // locals the effect will get.
            if (conditionScript == "") return true;
            else
            {
                return LuaManager.Instance.RunCondition(locals, conditionScript);
            }
        }

        bool HasRun()
        {
            if (runOnlyOnce && hasRun) return true;

            return false;
        }

        public void Activate(string locals)
        {
            if (!enabled) return;
            if (HasRun()) return;
            // Check filter first.
            if (CheckFilterConditionIsMet(locals))
            {
                // The locals text goes on its own line ahead of the effect, so both run as one
                // script.
                LuaManager.Instance.RunScript(locals + "\n" + effectScript);
                hasRun = true;
            }
        }


		public virtual void Serialize(Dictionary<string, object> data)
		{
			data.Add("runOnlyOnce", runOnlyOnce);
			data.Add("conditionScript", conditionScript);
			data.Add("effectScript", effectScript);
			data.Add("enabled", enabled);

			if (string.IsNullOrEmpty(uniqueID))
			{
				// The ID joins the level name and a new GUID. Because it is kept in the field,
				// later calls reuse it.
				uniqueID = Tx.View.LevelSetup.instance.levelName + "_" + System.Guid.NewGuid();
				UnityEngine.Debug.LogWarning("Trigger did not have a uniqueID - one was automatically generated. Please make sure to save the scene!!");
			}
			data.Add("uniqueID", uniqueID);
		}

		public virtual void Deserialize(JObject data)
		{

			runOnlyOnce = data.GetValue("runOnlyOnce").As<bool>();
			conditionScript = data.GetValue("conditionScript").AsString();
			effectScript = data.GetValue("effectScript").AsString();
			enabled = data.GetValue("enabled").As<bool>();
			uniqueID = data.ReadValue("uniqueID", "");

			// Register to gameloginc manager

			if (uniqueID == "")
			{
				UnityEngine.Debug.LogWarning("Trigger had no uniqueID. Please reexport the scene from the editor!");
			}
			else
			{
				// Only triggers with an ID are registered; the others load but GameLogicManager
				// does not know them.
				GameLogicManager.Instance.RegisterTrigger(this);
			}

		}

		public virtual void Save(Dictionary<string, object> data)
		{
			data.Add("enabled", enabled);
			data.Add("hasRun", hasRun);
		}

		public virtual void Load(Dictionary<string, object> data)
		{
			// Uses direct indexing and casts, so a missing key or a non-bool value throws instead
			// of keeping the current value.
			enabled = (bool)data["enabled"];
			hasRun = (bool)data["hasRun"];
		}

        /// <summary>
        /// Lets a runOnlyOnce trigger fire again.
        /// </summary>
        public void ResetHasRun()
        {
            hasRun = false;
        }
    }
}

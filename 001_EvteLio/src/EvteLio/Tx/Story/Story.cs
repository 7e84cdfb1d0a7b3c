/*
 * Builds a Story from a parsed JSON object. FromJSON checks that a non-empty StoryID is present,
 * then reads the root panel ID, the completion script and the Panel array, turning each entry into
 * a StoryPanel. Input that fails the check is logged and gives null, which callers must check for.
 */
using System.Collections.Generic;

using UnityEngine;

using EvteLio.Lua;

using EvteLio.Tx;
using EvteLio.Tx.Entities;
using EvteLio.Tx.JObjectSerialization;

namespace EvteLio.Tx.Story
{
    public class Story
    {
        public static Story FromJSON(JObject story)
        {
            if(Validate(story))
            {
                // StoryID is read twice: once for the story itself, and once to stamp every panel
                // with the ID of its owner.
                return new Story(story.GetValue("StoryID").AsString(),
                                 story.GetValue("RootPanelID").AsInt(),
                                 story.GetValue("CompletionScript").AsString(),
                                 ConvertToPanelList(story.GetValue("StoryID").AsString(), story.GetArray("Panel")));
            }
            return null;
        }

        private static List<StoryPanel> ConvertToPanelList(string storyID, JArray panelArray)
        {
            List<StoryPanel> panels = new List<StoryPanel>();
            // Panels that fail their own check come back as null and are dropped, so Panels may be
            // shorter than the JSON array, or even empty.
            foreach (JObject o in panelArray.arrayValues)
            {
                StoryPanel panel = StoryPanel.FromJSON(storyID, o);
                if (panel != null)
                {
                    panels.Add(panel);
                }
            }
            return panels;
        }
        private static bool Validate(JObject story)
        {
            bool ok = true;
            string errors = string.Empty;
            // Only StoryID is required here; a key that is present but holds an empty string also
            // fails.
            if (!(story.values.ContainsKey("StoryID") && story.GetValue("StoryID").AsString() != string.Empty))
            {
                ok = false;
                errors += "Missing StoryID";
            }
            if (!ok)
            {
                Debug.LogError("Story failed validating JSON data structure");
                Debug.LogError("Errors:" + errors);
            }
            return ok;
        }

        public Story(string storyID, int rootPanelID, string completionScript, List<StoryPanel> panels)
        {
            StoryID = storyID;
            RootPanelID = rootPanelID;
            CompletionScript = completionScript;
            Panels = panels;
        }
        public string StoryID { get; set; }
        public int RootPanelID { get; set; }
        public string CompletionScript { get; set; }
        public List<StoryPanel> Panels { get; set; }
    }
}

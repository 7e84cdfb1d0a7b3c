/*
 * Describes one page of a story: its own ID, the ID of its story, an effect script, a heading,
 * text, an image file name, an audio file, whether it is the last page, and which panel follows.
 * FromJSON checks only that PanelID is present before reading the other fields. Input that fails
 * is logged and returns null, and Story drops it from its list.
 */
using UnityEngine;

using EvteLio.Tx.JObjectSerialization;

namespace EvteLio.Tx.Story
{
    public class StoryPanel
    {
        public static StoryPanel FromJSON(string storyID, JObject panel)
        {
            if (Validate(panel))
            {
                return new StoryPanel(storyID,
                                      panel.GetValue("PanelID").AsInt(),
                                      panel.GetValue("EffectScript").AsString(),
                                      panel.GetValue("Heading").AsString(),
                                      panel.GetValue("Text").AsString(),
                                      panel.GetValue("Image").AsString(),
                                      panel.GetValue("AudioFile").AsString(),
                                      panel.GetValue("IsLast").As<bool>(),
                                      panel.GetValue("NextPanelID").AsInt());
            }
            // This is logged in addition to Validate's own messages.
            Debug.LogError("Creating story panel from JSON failed!");
            return null;
        }

        private static bool Validate(JObject panel)
        {
            bool ok = true;
            string errors = string.Empty;
            if (!panel.values.ContainsKey("PanelID"))
            {
                ok = false;
                errors += "Missing PanelID";
            }
            if (!ok)
            {
                Debug.LogError("StoryPanel failed validating JSON data structure");
                Debug.LogError("Errors:" + errors);
            }
            return ok;
        }

        public StoryPanel(string storyID, int panelID, string effectScript, string heading, string text, string image, string audioFile, bool isLast, int nextPanelID)
        {
            StoryID = storyID;
            PanelID = panelID;
            EffectScript = effectScript;
            Heading = heading;
            Text = text;
            Image = image;
            AudioFile = audioFile;
            IsLast = isLast;
            NextPanelID = nextPanelID;
        }
        public string StoryID { get; set; }
        public int PanelID { get; set; }
        public string EffectScript { get; set; }
        public string Heading { get; set; }
        public string Text { get; set; }
        public string Image { get; set; }
        public string AudioFile { get; set; }
        public bool IsLast { get; set; }
        /// <summary>
        /// A NextPanelID of -1 ends the story when it is passed to StoryManager.SetCurrent.
        /// </summary>
        public int NextPanelID { get; set; }
    }
}

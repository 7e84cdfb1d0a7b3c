/*
 * Owns every loaded story and the current position within one, given as a story ID and a panel ID,
 * where -1 means no panel. StartStory pauses game time and shows the root panel. SetCurrent moves
 * to another panel, runs its effect script, and ends the story when the panel ID is -1. EndStory
 * runs the completion script, restores time scale 1 and clears the position. Panels reach the
 * story view through a coroutine on the game manager, which loads any panel image first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using EvteLio.Lua;

using EvteLio.Tx;
using EvteLio.Tx.Entities;

namespace EvteLio.Tx.Story
{
    public class StoryManager
    {
        public StoryManager()
        {
            // Registering before Init means TXC.StoryManager already points at this instance while
            // StoryLoader runs.
            TXC.StoryManager = this;
            Init();
        }
        private void Init()
        {
            stories = new List<Story>();
            StoryLoader loader = new StoryLoader();
            stories = loader.LoadStories();
        }
        public List<Story> ListOfStories()
        {
            return stories;
        }
        public Story FindStoryByID(string storyID)
        {
            foreach (Story story in stories)
            {
                if (story.StoryID == storyID)
                {
                    return story;
                }
            }
            return null;
        }

        IEnumerator ShowGui(Story story, StoryPanel panel)
        {
            string url = string.Empty;
            // A panel without an image is shown at once with a null texture; otherwise the image
            // file is read through WWW and the panel is shown once it arrives.
            if (panel.Image != string.Empty)
            {
                url = "file:///" + FileManager.GetModFile("/Data/Stories/" + panel.Image);
            }
            else
            {
                TXC.GUIManager.StoryView.ShowStory(story, panel, null);
                yield break;
            }
               
            WWW www = new WWW(url);

            yield return www;

            Texture2D image = www.texture;
            TXC.GUIManager.StoryView.ShowStory(story, panel, image);

        }

        public StoryPanel FindPanelByID(string storyID, int panelID)
        {
            foreach (Story story in stories)
            {
                if (story.StoryID == storyID)
                {
                    foreach (StoryPanel panel in story.Panels)
                    {
                        if (panel.PanelID == panelID)
                        {
                            return panel;
                        }
                    }
                }
            }
            // No error is logged for the cleared state of an empty ID and -1, which
            // GetCurrentPanel meets whenever no story is running.
            if (storyID != string.Empty && panelID != -1)
                Debug.LogError("FindPanelByID fail trying to find " + storyID + " " + panelID);
            return null;
        }
        public StoryPanel GetCurrentPanel()
        {
            return FindPanelByID(currentStoryID, currentPanelID);
        }
        public void SetCurrent(string storyID, int panelID)
        {
            currentStoryID = storyID;
            currentPanelID = panelID;
            StoryPanel panel = GetCurrentPanel();
            // The panel's effect script runs before the panel is shown or the story is ended.
            if(panel != null && panel.EffectScript != string.Empty)
            {
                EvteLio.Lua.LuaManager.Instance.RunScript(GetCurrentPanel().EffectScript);
            }
            // A panel ID of -1 hides the view, and EndStory then runs the completion script and
            // resets the time scale.
            if (panelID == -1)
            {
                TXC.GUIManager.StoryView.HideStory();
                EndStory();
            }
            else
            {
                // Runs on TXC.GameManager because this class is not a MonoBehaviour and cannot
                // start coroutines itself.
                TXC.GameManager.StartCoroutine(ShowGui(FindStoryByID(currentStoryID), panel));
            }
        }
        public void StartStory(string storyID)
        {
            currentStoryID = storyID;
            Story story = FindStoryByID(storyID);
            // A missing story, an empty panel list, or a root ID with no matching panel each set
            // the panel ID to -1 and hide the view, without pausing time.
            if (story == null || story.Panels.Count < 1)
            {
                currentPanelID = -1;
                TXC.GUIManager.StoryView.HideStory();
                return;
            }
            currentPanelID = story.RootPanelID;
            StoryPanel rootPanel = GetCurrentPanel();
            if (rootPanel == null)
            {
                currentPanelID = -1;
                TXC.GUIManager.StoryView.HideStory();
                return;
            }
            // A time scale of 0 stops time-scaled gameplay until EndStory sets it back to 1.
            Time.timeScale = 0;
            TXC.GameManager.StartCoroutine(ShowGui(story, rootPanel));
        }
        public void EndStory()
        {
            Story story = FindStoryByID(currentStoryID);
            if (story != null)
            {
                if (story.CompletionScript != string.Empty)
                {
                    EvteLio.Lua.LuaManager.Instance.RunScript(story.CompletionScript);
                }
            }
            Time.timeScale = 1;
            currentStoryID = string.Empty;
            currentPanelID = -1;
        }
        /// <summary>
        /// An empty currentStoryID together with a currentPanelID of -1 means no story is running.
        /// </summary>
        private List<Story> stories;
        private string currentStoryID = string.Empty;
        private int currentPanelID = -1;
    }
}

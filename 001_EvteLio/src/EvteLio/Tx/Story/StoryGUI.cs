/*
 * Draws story content with Unity's immediate-mode GUI on each OnGUI pass. If the story manager
 * reports a current panel, it shows that panel's text, its image, and a Next or Close button.
 * Otherwise it shows a menu listing every loaded story with a start button. A panel image is
 * loaded from the mod's Stories folder by a coroutine and cached in one field, which is cleared
 * whenever the player moves on so the next panel loads its own image.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvteLio.Tx.Story
{
    public class StoryGUI : MonoBehaviour
    {
        /// <summary>
        /// Cached image for the panel on screen; null means it has not loaded yet or has been reset
        /// for the next panel.
        /// </summary>
        Texture2D image;

        /// <summary>
        /// Set while a download coroutine runs, so that OnGUI, which can run several times a frame,
        /// starts only one download.
        /// </summary>
        bool downloading;
        IEnumerator DownloadImage(string url)
        {
            downloading = true;
            WWW www = new WWW(url);
            yield return www;
            image = www.texture;
            downloading = false;
        }
        private void DisplayPanel(StoryPanel panel)
        {
            if (panel.Text != string.Empty)
            {
                GUILayout.Label(panel.Text);
            }
            if (panel.Image != string.Empty)
            {
                if (image == null && downloading == false)
                {
                    string url = "file:///" + FileManager.GetModFile("/Data/Stories/" + panel.Image);
                    StartCoroutine(DownloadImage(url));
                }
                if (image != null)
                {
                    GUILayout.Label(image, GUILayout.Height(150), GUILayout.Width(200));
                }
                else
                {
                    GUILayout.Label("Loading....");
                }
            }
            if (panel.IsLast)
            {
                if (GUILayout.Button("Close"))
                {
                    image = null;
                    TXC.StoryManager.EndStory();
                }
            }
            else
            {
                // Next passes the panel's NextPanelID to the manager, and SetCurrent treats -1 as
                // the end of the story.
                if (GUILayout.Button("Next"))
                {
                    image = null;
                    TXC.StoryManager.SetCurrent(panel.StoryID, panel.NextPanelID);
                }
            }

        }
        private void DisplayStoryMenu()
        {
            List<Story> stories = TXC.StoryManager.ListOfStories();
            GUILayout.Label("Stories");
            if (stories.Count == 0)
            {
                GUILayout.Label("None");
            }
            else
            {
                foreach (Story story in stories)
                {
                    GUILayout.Label(story.StoryID.ToString() + " " + story.Panels.Count);
                    if (GUILayout.Button("Start Story " + story.StoryID))
                    {
                        TXC.StoryManager.SetCurrent(story.StoryID, story.RootPanelID);
                    }
                }
            }

        }
        private void OnGUI()
        {


            // All output goes into a fixed 300 by 800 pixel area that starts 200 pixels from the
            // left edge.
            GUILayout.BeginArea(new Rect(200, 0, 300, 800));
            GUILayout.BeginVertical();
            // default menu panel.

            StoryPanel panel = TXC.StoryManager.GetCurrentPanel();
            if (panel != null)
            {
                DisplayPanel(panel);
            }
            else
            {
                DisplayStoryMenu();
            }



            GUILayout.EndVertical();
            GUILayout.EndArea();
        }
    }
}

/*
 * Shows one panel of a story at a time: picture, heading, text, a page counter, and one button
 * whose label and target come from the panel's NextPanelID. Clicking the button sends the stored
 * story ID and that next panel ID to the story manager, which decides what is shown next.
 */
using EvteLio.Tx;
using EvteLio.Tx.Story;
using UnityEngine;

namespace EvteLio.JAF.UI
{
    public class StoryView : MonoBehaviour
    {
        [SerializeField]
        private UIWidget container;

        [SerializeField]
        private UIWidget sceneBlocker;

        [SerializeField]
        private UITexture picture;

        [SerializeField]
        private UILabel storyText;

        [SerializeField]
        private Button button;

        [SerializeField]
        private UILabel buttonText;

        [SerializeField]
        private UILabel heading;

        [SerializeField]
        private UILabel pageNumber;

        private string currentStoryId;

        private void Clear()
        {
            this.picture.mainTexture = null;
            this.storyText.text = string.Empty;
            this.heading.text = string.Empty;
            this.pageNumber.text = string.Empty;
        }
        public void HideStory()
        {
            container.gameObject.SetActive(false);
        }
        /// <summary>
        /// Clear runs first, so a null texture leaves the picture empty instead of keeping the
        /// previous panel's image.
        /// </summary>
        public void ShowStory(Story story, StoryPanel panel, Texture2D texture)
        {
            if(!this.container.gameObject.activeInHierarchy)
            {
                this.container.gameObject.SetActive(true);
            }
            this.Clear();
            this.currentStoryId = story.StoryID;
            if(texture != null)
            this.picture.mainTexture = texture;
            this.heading.text = panel.Heading.ToUpper();
            this.storyText.text = panel.Text.ToUpper();
            // A NextPanelID of -1 marks the last panel; the button then reads CLOSE, and -1 is
            // still forwarded as its parameter.
            if(panel.NextPanelID == -1)
            {
                this.buttonText.text = "CLOSE";
               
            }
            else
            {
                this.buttonText.text = "NEXT";
            }
            // The next panel ID travels as a string in the event parameter and is turned back into
            // an int in OnButtonClicked.
            this.button.onButtonUp = new ForwardEvent() { target = gameObject, functionName = "OnButtonClicked", parameter = panel.NextPanelID + string.Empty };
            // A story with five panels shows its second panel as "2/5".
            this.pageNumber.text = panel.PanelID + "/" + story.Panels.Count;
        }
        private void OnButtonClicked(ForwardEvent e)
        {
            TXC.StoryManager.SetCurrent(this.currentStoryId, System.Convert.ToInt32(e.parameter));
        }

    }
}

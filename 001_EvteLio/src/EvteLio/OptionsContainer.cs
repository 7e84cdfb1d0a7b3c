/*
 * Groups the strategic-layer control buttons and switches them together. ToggleOptionsContainer
 * enables or disables play, pause, advance and menu, along with the deploy button.
 * ToggleTimeOptions and ToggleSectorButton each touch a smaller subset. HighlightActiveTime marks
 * either pause or advance as active based on the strategic layer's time speed; the exclusive lists
 * on those ButtonEnablers decide which other buttons are cleared.
 */
using UnityEngine;
using EvteLio.Tx;
using EvteLio.Lua;
using EvteLio.JAF.UI;

namespace EvteLio
{
    public class OptionsContainer : MonoBehaviour
    {

        [SerializeField]
        ButtonEnabler goToSectorButton;
        [SerializeField]
        ButtonEnabler playButton;
        [SerializeField]
        ButtonEnabler pauseButton;
        [SerializeField]
        ButtonEnabler advanceButton;
        [SerializeField]
        ButtonEnabler menuButton;

        [SerializeField]
        StrategicLayer strategicLayer;

        [SerializeField]
        EvteLio.JAF.UI.Button deployButton;

        public ButtonEnabler GoToSectorButton { get { return goToSectorButton; } }
        public ButtonEnabler PlayButton { get { return playButton; } }
        public ButtonEnabler PauseButton { get { return pauseButton; } }
        public ButtonEnabler AdvanceButton { get { return advanceButton; } }

        public void ToggleOptionsContainer(bool on)
        {
            if (on)
            {
                deployButton.Inactive = false;
                playButton.Enable();
                pauseButton.Enable();
                AdvanceButton.Enable();
                menuButton.Enable();
            }
            else
            {
                deployButton.Inactive = true;
                playButton.Disable();
                pauseButton.Disable();
                AdvanceButton.Disable();
                menuButton.Disable();
            }
        }
        /// <summary>
        /// Turning this off disables only the advance button; play and pause stay enabled.
        /// </summary>
        public void ToggleTimeOptions(bool on)
        {
            if (on)
            {
                playButton.Enable();
                pauseButton.Enable();
                AdvanceButton.Enable();

            }
            else
            {

                AdvanceButton.Disable();
            }
        }
        public void ToggleSectorButton(bool on)
        {
            deployButton.Inactive = !on;
        }

        public void HighlightActiveTime()
        {
            // Any speed other than paused highlights the advance button, not the play button.
            if (strategicLayer.timeSpeed == StrategicLayer.TimeSpeed.paused)
            {
                pauseButton.Activate();
            }
            else
            {
                advanceButton.Activate();
            }
        }
    }
}

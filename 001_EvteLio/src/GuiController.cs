/*
 * Draws a test panel that sends button presses, a volume slider and a text trigger to the first
 * Radio found in the scene when Start runs, and shows a label whose text other code sets through
 * SetLabelText.
 */
using UnityEngine;

public class GuiController : MonoBehaviour {

    // Private variables
    Radio RadioEmitter;
    // Public variables
    public AudioClip PASound;

    /// <summary>
    /// Last volume sent to the radio; tempSliderVal holds the slider's live position so
    /// ChangeVolume fires only on movement.
    /// </summary>
    float sliderVal = 0.5f;
    float tempSliderVal = 0.5f;
    string labelText = "Radio is off";
    string trigger = string.Empty;

    // Use this for initialization
    void Start () {
        // Find the radio object by looking it up
        RadioEmitter = FindObjectOfType<Radio>();
    }

    public void SetLabelText(string text)
    {
        labelText = text;
    }
	
    // Draws the radio test controls
    void OnGUI()
    {
        GUI.Label(new Rect(500, 250, 200, 50), labelText);
        if(GUI.Button(new Rect(500, 300, 200, 50), "Power On/Off"))
        {
            RadioEmitter.PowerSwitch();
        }
        if(GUI.Button(new Rect(600, 350, 200, 50), "Next track >>"))
        {
            RadioEmitter.ChangeForward();
        }
        if(GUI.Button(new Rect(400, 350, 200, 50), "<< Previous track"))
        {
            RadioEmitter.ChangeBackwards();
        }
        if(GUI.Button(new Rect(500, 400, 200, 50), "Change genre"))
        {
            RadioEmitter.ChangeGenre();
        }

        tempSliderVal = GUI.HorizontalSlider(new Rect(500, 450, 300, 50), tempSliderVal, 0.0f, 1.0f);
        // Dragging from 0.5 to 0.7 calls ChangeVolume(0.7) once; later frames with equal values
        // send nothing.
        if(tempSliderVal != sliderVal)
        {
            sliderVal = tempSliderVal;
            RadioEmitter.ChangeVolume(sliderVal);
        }
        trigger = GUI.TextField(new Rect(500,500,200,50), trigger);
        // The button call comes before the length check so it is still drawn when the text is
        // empty; an empty trigger queues nothing.
        if(GUI.Button(new Rect(600, 550, 200, 50), "Add immediate event") && trigger.Length > 0)
        {
            RadioEmitter.QueueEvent(trigger, true);
        }
        if(GUI.Button(new Rect(400, 550, 200, 50), "Add queued event") && trigger.Length > 0)
        {
            RadioEmitter.QueueEvent(trigger, false);
        }
    }
}

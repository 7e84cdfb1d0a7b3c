/*
 * Runs an in-game pause menu. Update reads Escape each frame and calls Toggle. Toggle closes the
 * controls and credits sub-screens, then shows or hides the anchors object, stops or restarts user
 * input when an input manager exists, and calls the strategic-layer toggle on the GUI manager. The
 * anchors object's own active state decides which way the parameterless Toggle goes, and isActive
 * mirrors it for callers. While a sub-screen is open, Update takes every key for that screen.
 */
using EvteLio.Tx;
using UnityEngine;
using EvteLio.Tx.View;


namespace EvteLio
{

public class ESCMenu : MonoBehaviour
{

    [SerializeField]
	GameObject controlsScreen;
    [SerializeField]
    GameObject creditsScreen;
	[SerializeField]
	GameObject anchors;

    [SerializeField]
    UILabel versionlabel;
    
    bool isActive;
    public bool IsActive { get { return isActive; } }

    void DisableButtons()
    {
        // GetComponentsInChildren without arguments skips inactive children, so colliders under
        // hidden objects keep their current enabled state.
        BoxCollider[] colliders = this.gameObject.GetComponentsInChildren<BoxCollider>();
        foreach (BoxCollider collider in colliders)
	        collider.enabled = false;
    }

    void EnableButtons()
    {
        BoxCollider[] colliders = this.gameObject.GetComponentsInChildren<BoxCollider>();
        foreach (BoxCollider collider in colliders)
	        collider.enabled = true;
    }

    public void Resume()
    {
		Toggle();
    }

    public void ExitToWindows()
    {
        Application.Quit();
    }

    public void Controls()
    {
	    controlsScreen.SetActive(true);
    }

    public void Credits()
    {
        creditsScreen.SetActive(true);
    }

    public void Toggle()
    {
		controlsScreen.SetActive(false);
	    creditsScreen.SetActive(false);

	    // The check reads anchors rather than isActive, so it still picks the right direction
	    // after Toggle(bool) has set the state.
	    if (anchors.activeSelf)
		{
			isActive = false;

			if (TXI.InputManager != null)
			{
				TXI.InputManager.StartUserInput();
			}

		    anchors.SetActive(false);

		    TXC.GUIManager.ToggleStrategicLayerNoHide();
	    } else
		{
			isActive = true;

			if (TXI.InputManager != null)
			{
				TXI.InputManager.StopUserInput();
			}

		    anchors.SetActive(true);

		    TXC.GUIManager.ToggleStrategicLayerNoHide();
	    }
    }

    /// <summary>
    /// Unlike the parameterless Toggle, this leaves the controls and credits screens as they are,
    /// and it acts even if the menu is already in the requested state.
    /// </summary>
    public void Toggle(bool on)
    {
        if (on)
        {
            isActive = true;

            if (TXI.InputManager != null)
            {
                TXI.InputManager.StopUserInput();
            }

            anchors.SetActive(true);
            TXC.GUIManager.ToggleStrategicLayerNoHide();
        }
        else
        {
            isActive = false;

            if (TXI.InputManager != null)
            {
                TXI.InputManager.StartUserInput();
            }

            anchors.SetActive(false);
            TXC.GUIManager.ToggleStrategicLayerNoHide();
        }
    }

    void Update()
    {
	    if (controlsScreen.activeInHierarchy)
	    {
			if (Input.anyKey)
			{
				controlsScreen.SetActive(false);
			}
			
		    // Returning here means the key that closes a sub-screen cannot also reach the Escape
		    // check in the same frame.
		    return;
	    }

	    if (creditsScreen.activeInHierarchy)
	    {
		    if (Input.anyKey)
		    {
			    creditsScreen.SetActive(false);
		    }

		    return;
	    }
	    

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Toggle();
        }
    }

	void Start()
	{
		versionlabel.text = "version " + GameVersion.GetVersionString();
	}
}

}

/*
 * Drives a slide-out feedback panel. TogglePopout flips visibility and stops or restarts all
 * input. Each frame, Update eases a progress value toward 1 or 0, and Popout turns it into the
 * container's x position between its resting spot and 450 units to the left. Submit builds a
 * plain-text report with category, UTC time, platform, scene, camera pose, a user ID when the
 * platform interface exists, and the comment, then posts it as a form field in a coroutine. After
 * a short thanks message, Clear resets the form and slides the panel back.
 */
using System;
using System.Collections;
using EvteLio.Tx;
using EvteLio.Tx.View;
using UnityEngine;

public class Feedback : MonoBehaviour
{
    string formSubmitURL = "http://feedback.example/feedbackmailer.php";

    [SerializeField] UIToggle bugCheckbox;
    [SerializeField] UIToggle feedbackCheckbox;

    [SerializeField] UIInput comment;

    [SerializeField] UIToggle iAccept;
    [SerializeField] EvteLio.JAF.UI.Button submitButton;
    UISprite submitButtonSprite;

    [SerializeField] UIWidget container;
    [SerializeField] UIWidget thanks;

    DateTime timestamp;

    bool isBug = true;

    bool visible;
    /// <summary>
    /// Each frame covers deltaTime × 4 of the remaining distance; at 60 frames per second that is
    /// about 6.7%.
    /// </summary>
    float foldSpeed = 4.0f;
    float progress;

    int notVisiblePosX;
    int visiblePosX;

    void Awake()
    {
        submitButtonSprite = submitButton.transform.FindChild("Background").GetComponent<UISprite>();

        container = transform.FindChild("Container").GetComponent<UIWidget>();
    }

    void Start()
    {
        // The resting x is read once at Start. Clearing the left and right anchor targets leaves
        // the position to Popout alone.
        notVisiblePosX = Mathf.RoundToInt(container.transform.localPosition.x); 	
        visiblePosX = notVisiblePosX;

        // Example: a resting x of 800 gives a shown x of 350.
        visiblePosX -= 450;

        container.leftAnchor.target = null;
        container.rightAnchor.target = null;
    }

    void Popout(float progress)
    {
        // The y coordinate is fixed at 108. With the example positions, a progress of 0.5 gives x
        // = 575.
        container.transform.localPosition = new Vector2(Mathf.Lerp(notVisiblePosX, visiblePosX, progress), 108);

        if (progress >= 0.98f)
            progress = 1.0f;
        if (progress <= 0.02f)
            progress = 0.0f;
    }

    IEnumerator ShowThanks(float time)
    {
        thanks.gameObject.SetActive(true);

        yield return new WaitForSeconds(time);

        thanks.gameObject.SetActive(false);
        Clear();
    }

    IEnumerator WWWSubmit(string txtToSubmit)
    {
        // Create a form object for sending feedback to the server
        WWWForm form = new WWWForm();

        form.AddField("body", txtToSubmit);

        // Create a download object
        WWW wwwRequest = new WWW(formSubmitURL, form);

        // Yielding the request keeps the coroutine alive until the upload completes.
        yield return wwwRequest;
    }

    void Clear()
    {
        comment.value = string.Empty;
        bugCheckbox.value = true;
        // The submit button goes back to inactive and grey, so accept must be ticked again before
        // the next submission.
        submitButton.Inactive = true;
        iAccept.value = false;
        submitButtonSprite.color = Color.gray;
        visible = false;

        if (TXI.InputManager != null)
        {
            TXI.InputManager.StartAllInput();
        }
    }

    public void CategoryUpdate()
    {
        isBug = bugCheckbox.value;
    }

    public void Accept()
    {
        // Submit is reachable only while accept is on: the button is made active and green here
        // and inactive and grey otherwise.
        if (iAccept.value)
        {
            submitButton.Inactive = false;
            submitButtonSprite.color = Color.green;
        }
        else
        {
            submitButton.Inactive = true;
            submitButtonSprite.color = Color.gray;
        }
    }

    public void Submit(EvteLio.JAF.UI.ForwardEvent e)
    {
        string category;
        if (isBug)
        {
            category = "Bug";
        }
        else
        {
            category = "Feedback";
        }

        // UtcNow is already UTC, so the ToUniversalTime call in the report leaves the value
        // unchanged.
        timestamp = DateTime.UtcNow;

        string steamID = "No Steam_ID";

        // Without the platform interface, the placeholder text is sent in place of the ID.
        if (Steamworks.SteamInterface != null)
        {
            steamID = Steamworks.SteamInterface.User.GetSteamID().ToString();
        }

        string body = "Category: " + category +
            "\nTime: " + timestamp.ToUniversalTime() +
            "\nPlatform: " + Application.platform +
            "\nScene: " + LevelSetup.instance.levelName +
            "\nCamera position: " + Camera.main.transform.position +
            "\nCamera rotation: " + Camera.main.transform.rotation +
            "\nSteam id: " + steamID +
            "\n\nText:\n------\n" +
             comment.value;

        // Both coroutines start together, so the thanks message shows and the form clears after
        // 0.75 seconds, whether or not the request has finished.
        StartCoroutine(WWWSubmit(body));
        StartCoroutine(ShowThanks(0.75f));
    }

    public void Cancel(EvteLio.JAF.UI.ForwardEvent e)
    {
        // Cancel clears only the comment and hides the panel; the checkboxes, accept state and
        // button colour are kept.
        comment.value = string.Empty;
        visible = false;

        if (TXI.InputManager != null)
        {
            TXI.InputManager.StartAllInput();
        }
    }

    public void TogglePopout()
    {
        visible = !visible;

        // Input is stopped only while the panel is shown and restarted when it hides.
        if (visible)
        {
            if (TXI.InputManager != null)
            {
                TXI.InputManager.StopAllInput();
            }
        }
        else
        {
            if (TXI.InputManager != null)
            {
                TXI.InputManager.StartAllInput();
            }
        }
    }

    void Update()
    {
        if (visible)
        {
            // Easing toward the target with Lerp only approaches 0 or 1 and never lands exactly on
            // either.
            progress = Mathf.Lerp(progress, 1.0f, Time.deltaTime * foldSpeed);
        }
        else
        {
            progress = Mathf.Lerp(progress, 0.0f, Time.deltaTime * foldSpeed);
        }

        Popout(progress);
    }
}

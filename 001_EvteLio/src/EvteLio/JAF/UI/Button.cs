/*
 * Draws an NGUI button's look and turns NGUI hover and press callbacks, a keyboard hotkey and a
 * gamepad button into ForwardEvent notifications. The ViewState setter is the only place the look
 * is applied. Its first call captures the default colours, and the Selected, Inactive and
 * IsToggleButton setters re-run it with the current state. A selected button that is not a toggle
 * ignores hover, press and hotkey input. An inactive button ignores press and hotkeys, and only
 * reacts to hover when hoverableWhileInactive is set.
 */
using UnityEngine;
using EvteLio.Tx;
using EvteLio.Tx.Entities.Units;


namespace EvteLio.JAF.UI
{
    public class Button : MonoBehaviour
    {
        /// <summary>
        /// The state passed to ViewState. Hover highlights the button, but a selected button is
        /// highlighted in every state.
        /// </summary>
        public enum ButtonState
        {
            Normal,
            Hover,
            Pressed
        };

        /// <summary>
        /// Moved to selectedOffset while the button is highlighted and put back at the origin
        /// otherwise.
        /// </summary>
        [SerializeField] private GameObject iconContainer;
        [SerializeField] protected UISprite icon;
        [SerializeField] protected UISprite frame;
        [SerializeField] protected Color frameHoverColor = Color.yellow;
        [SerializeField] protected Color disabledFrameColor;
        [SerializeField] protected UISprite hoverFrame;
        [SerializeField] protected bool useFrameHoverColor;
        [SerializeField] protected bool hoverableWhileInactive;
        [SerializeField] protected UISprite background;
        [SerializeField] protected bool backgroundHoverHighlight;
        [SerializeField] protected Color backgroundHoverColor;
        [SerializeField] protected Color disabledBackgroundColor;
        [SerializeField] protected UILabel label;
        [SerializeField] protected Color disabledLabelColor;
        [SerializeField] protected UILabel hintLabel;
        [SerializeField] protected UISprite hintBack;
        /// <summary>
        /// Local position of iconContainer while hovered or selected. By default it is 5 units up.
        /// </summary>
        [SerializeField] protected Vector3 selectedOffset = new Vector3(0, 5, 0);
        public Transform HintContainer;
        [SerializeField] protected string TooltipText;
        public KeyCombination HotkeyCombo;
        public GamePadKey HotkeyGamePad;
        /// <summary>
        /// Raised for a click released within one second, for a matching hotkey key-up and for the
        /// gamepad button.
        /// </summary>
        public ForwardEvent onReleased;
        public ForwardEvent onRollIn;
        public ForwardEvent onRollOut;
        public ForwardEvent onButtonDown;
        public ForwardEvent onButtonUp;
        [SerializeField] protected bool alwaysShowHints;
        [SerializeField] protected bool isToggleButton;
        [SerializeField] protected bool selected;
        [SerializeField] protected bool inactive;

        /// <summary>
        /// The last value passed to ViewState. The look is worked out from it together with the
        /// selected and inactive flags.
        /// </summary>
        private ButtonState _viewState;
        private bool isOver;
        /// <summary>
        /// Set to one second after a press. A release before this time counts as a click.
        /// </summary>
        private float showToolTipFromTime;
        [SerializeField] private string helpTextKey;

        private Color defaultLabelColor;
        private Color defaultFrameColor;
        private Color defaultBackgroundColor;
        public int ListPriority;
        /// <summary>
        /// Stays true until the first ViewState assignment. That call captures the default colours
        /// before any state colour overwrites them.
        /// </summary>
        private bool first = true;

        UISpriteAnimation spriteAnim;

        /// <summary>
        /// Static, so it is shared by every button. It cancels the next OnPress that gets past the
        /// inactive and selected checks, on whichever button that is, and then clears itself.
        /// </summary>
        public static bool skipNextEvent = false;

        /// <summary>
        /// Records the colours that the normal and enabled look restores. Requires background,
        /// frame and icon to be assigned; label is optional.
        /// </summary>
        void InitDefaultValues()
        {
            defaultBackgroundColor = background.color;
            defaultFrameColor = frame.color;
            if (label != null)
            {
                defaultLabelColor = label.color;
            }

            // A button that is inactive but hoverable gets a transparent default frame, so its
            // frame is invisible when not highlighted.
            if (hoverableWhileInactive && Inactive)
            {
                defaultFrameColor.a = 0;
            }

            // Optional icon animation. It is paused while the button is highlighted and resumed
            // otherwise.
            spriteAnim = icon.gameObject.GetComponent<UISpriteAnimation>();
        }

        protected virtual void Start()
        {
            // Hints are shown only when alwaysShowHints is on and a hotkey is set. In every other
            // case the hint container is hidden.
            if (!alwaysShowHints || HotkeyCombo.Key == KeyCode.None)
            {
                if (HintContainer != null)
                {
                    HintContainer.gameObject.SetActive(false);
                }
            }
            else
            {
                hintLabel.text = HotkeyCombo.HotKeyString();
            }


            // Assigning the current state runs the setter, so the default colours are captured and
            // the first look is applied at start-up.
            ViewState = ViewState;
        }

        protected void OnDestroy()
        {
        }

        protected void OnDisable()
        {
        }

        public virtual string ToolTipText
        {
            get
            {
                return TooltipText;
            }
            set
            {
                TooltipText = value;
            }
        }

        public bool IsToggleButton
        {
            get
            {
                return isToggleButton;
            }

            set
            {
                isToggleButton = value;
                // Re-applying the current state updates the highlight for the new toggle setting.
                ViewState = ViewState;
            }
        }

        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
                // Selected highlights the button on its own, so the look is rebuilt right away.
                ViewState = ViewState;
            }
        }

        public bool ButtonActive
        {
            get
            {
                return !inactive;
            }
            set
            {
                Inactive = !value;
            }
        }

        public bool Inactive
        {
            get
            {
                return inactive;
            }

            set
            {
                inactive = value;
                // Rebuilds the look so the enabled or greyed appearance follows the new flag.
                ViewState = _viewState;
            }
        }

        public virtual string Icon
        {
            get
            {
                return icon.spriteName;
            }

            set
            {
                icon.spriteName = value;
            }
        }

        public virtual ButtonState ViewState
        {
            get
            {
                return _viewState;
            }
            set
            {
                if (first)
                {
                    InitDefaultValues();
                    first = false;
                }

                ButtonState setView = value;
                // Highlight logic runs for active buttons and for inactive buttons that are
                // hoverable.
                if (hoverableWhileInactive || !Inactive)
                {
                    // Being selected highlights the button even when the requested state is Normal
                    // or Pressed.
                    if ((selected || setView == ButtonState.Hover))
                    {
                        // Without a hoverFrame, a highlight only recolours the frame, and only
                        // when useFrameHoverColor is set. The background hover colour is applied
                        // only when a hoverFrame exists.
                        if (hoverFrame == null)
                        {
                            if (useFrameHoverColor)
                            {
                                frame.color = frameHoverColor;
                            }
                        }
                        else
                        {
                            frame.enabled = false;
                            hoverFrame.enabled = true;
                            if (useFrameHoverColor)
                            {
                                hoverFrame.color = frameHoverColor;
                            }

                            if (backgroundHoverHighlight)
                            {
                                background.color = backgroundHoverColor;
                            }
                        }
                        iconContainer.transform.localPosition = selectedOffset;

                        if (spriteAnim != null)
                        {
                            spriteAnim.enabled = false;
                        }
                    }
                    else
                    {
                        // Restores the normal look: the plain frame in its default colour, no
                        // hover frame, the default background and the icon at the origin.
                        frame.enabled = true;
                        frame.color = defaultFrameColor;
                        if (hoverFrame != null)
                        {
                            hoverFrame.enabled = false;
                        }

                        background.color = defaultBackgroundColor;
                        iconContainer.transform.localPosition = new Vector3(0, 0, 0);

                        if (spriteAnim != null)
                        {
                            spriteAnim.enabled = true;
                        }
                    }
                }
                else
                {
                    // An inactive button that is not hoverable only gets the disabled frame colour
                    // here. The greyed look is finished by the block below.
                    frame.color = disabledFrameColor;
                    iconContainer.transform.localPosition = new Vector3(0, 0, 0);
                }
                // The second pass chooses the enabled or disabled appearance. A button that is
                // inactive but selected keeps full icon alpha and the normal label colour.
                if (!Inactive || Selected)
                {
                    if (frame != null)
                    {
                        // The frame shows only when the button is active and no hover frame is
                        // visible. For example, a hovered active button that has a hoverFrame
                        // hides its plain frame.
                        frame.enabled = !Inactive && (hoverFrame == null || !hoverFrame.enabled);
                    }
                    icon.alpha = 1;
                    if (label != null)
                    {
                        if (!label.enabled)
                        {
                            label.enabled = true;
                        }
                        label.color = defaultLabelColor;
                    }
                }
                else
                {
                    // Greyed look: half icon alpha plus the disabled background and label colours.
                    // These override the default background set above.
                    if (frame != null)
                    {
                        frame.enabled = true;
                    }
                    icon.alpha = 0.5f;
                    background.color = disabledBackgroundColor;
                    if (label != null)
                    {
                        label.color = disabledLabelColor;
                    }
                }
                // Stores the requested state, not the highlight that selection may have forced.
                _viewState = value;
            }
        }

        public bool Visible
        {
            get
            {
                return gameObject.activeSelf;
            }

            set
            {
                NGUITools.SetActive(gameObject, value);
            }
        }

        public string HelpTextKey
        {
            get
            {
                return helpTextKey;
            }
        }

        public bool AlwaysShowHint
        {
            get
            {
                return alwaysShowHints;
            }
        }

        /// <summary>
        /// NGUI delivers hover by message. This forwards to the public handler so other code can
        /// trigger the same logic.
        /// </summary>
        public void OnHover(bool isOver)
        {
            OnHoverHandler(isOver);
        }

        public void OnHoverHandler (bool isOver)
        {
            // Remembered so OnPress can tell whether the pointer is still over the button when it
            // is released.
            this.isOver = isOver;

            if (IsToggleButton == false && Selected == true)
            {
                return;
            }

            if (isOver)
            {
                ViewState = ButtonState.Hover;
                // Roll-in and roll-out events fire only while the button is interactive, but the
                // look changes either way.
                if (hoverableWhileInactive || !Inactive)
                {
                    onRollIn.Execute(this);
                }
            }
            else
            {
                ViewState = ButtonState.Normal;
                if (hoverableWhileInactive || !Inactive)
                {
                   onRollOut.Execute(this);
                }
            }
        }

        public void OnPress(bool isDown)
        {
            if (Inactive)
            {
                return;
            }

            if (IsToggleButton == false && Selected == true)
            {
                return;
            }

            if (skipNextEvent)
            {
                skipNextEvent = false;
                return;
            }

            // These two checks keep down and up paired. A second down while already Pressed, or an
            // up with no earlier down, is dropped.
            if (ViewState == ButtonState.Pressed && isDown)
            {
                return;
            }

            if (ViewState != ButtonState.Pressed && !isDown)
            {
                return;
            }

            if (isDown)
            {
                // Opens the one-second click window.
                showToolTipFromTime = Time.realtimeSinceStartup + 1f;
                ViewState = ButtonState.Pressed;
                 onButtonDown.Execute(this);
            }
            else
            {
                // onButtonUp fires on every accepted release, before the state is reset and
                // whether or not it counts as a click.
                onButtonUp.Execute(this);
                ViewState = ButtonState.Normal;
                // A click needs the pointer to still be over the button, or touch input, which has
                // no hover state.
                if (isOver || (UICamera.current != null && UICamera.current.useTouch))
                {
                    // For example, a press at t=10.0 sets the deadline to 11.0. A release at 10.6
                    // fires onReleased, while a release at 11.2 fires only onButtonUp.
                    if (showToolTipFromTime > Time.realtimeSinceStartup && showToolTipFromTime < float.MaxValue)
                    {
                        onReleased.Execute(this);
                    }
                }
            }
        }

        void OnGUI()
        {
            if (Inactive)
            {
                return;
            }

            if (IsToggleButton == false && Selected == true)
            {
                return;
            }

            // Only key-up events trigger the hotkey, so holding a key down does not repeat the
            // click.
            if (Event.current.type != EventType.KeyUp)
            {
                return;
            }

            if (!HotkeyCombo.Check())
            {
                return;
            }

            // Using the event stops later OnGUI handlers from reacting to the same key in this
            // pass.
            Event.current.Use();
            ViewState = ButtonState.Normal;
            // A hotkey skips onButtonDown and onButtonUp and goes straight to onReleased.
            onReleased.Execute(this);
        }

        public void OnTooltip(bool show)
        {
            onTooltip(show);
        }

        /// <summary>
        /// A hook for subclasses. The base button does nothing when a tooltip is shown or hidden.
        /// </summary>
        protected virtual void onTooltip(bool show)
        {
        }

        /// <summary>
        /// True only when this component is enabled and its object is active in the hierarchy.
        /// </summary>
        public bool ShouldShowHotKey()
        {
            if (enabled == false)
            {
                return false;
            }

            if (gameObject.activeInHierarchy == false)
            {
                return false;
            }

            return true;
        }

        public void SetText(string text)
        {
            if (label != null)
            {
                label.text = text;
            }
        }

        /// <summary>
        /// Polls the gamepad button each frame, with the same inactive and selected guards as the
        /// keyboard hotkey.
        /// </summary>
        private void Update()
        {
            if (Inactive)
            {
                return;
            }

            if (IsToggleButton == false && Selected == true)
            {
                return;
            }

            if (HotkeyGamePad.Check())
            {
                ViewState = ButtonState.Normal;
                onReleased.Execute(this);
            }
        }

        protected virtual void LateUpdate()
        {
        }
    }
}

/*
 * Matches one key together with an exact set of modifiers and formats the combination as hint
 * text. Check works inside OnGUI by reading Event.current, and outside it by polling Input for
 * key-up. On a match it uses up the current GUI event.
 */
using System;
using UnityEngine;
using EvteLio.Tx;

namespace EvteLio.JAF.UI
{
    [Serializable]
    public class KeyCombination
    {
        public bool AltDown = false;
        public bool CtrlDown = false;
        public bool ShiftDown = false;
        public KeyCode Key;

        public bool Check()
        {
            // Inside a keyboard event, either KeyDown or KeyUp of Key matches, so callers filter
            // the event type themselves.
            if (Event.current != null && (Event.current.type == EventType.KeyDown || Event.current.type == EventType.KeyUp))
            {
                if (Event.current.keyCode != Key)
                {
                    return false;
                }
            }
            else if (!Input.GetKeyUp(Key))
            {
                return false;
            }

            // Modifiers are read from Event.current when present, otherwise from Input.
            bool alt = Event.current != null ? Event.current.alt : (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt));
            bool control = Event.current != null ? Event.current.control : (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl));
            bool shift = Event.current != null ? Event.current.shift : (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));

            // Modifiers must match exactly. Ctrl+S does not trigger a plain S combination, and a
            // plain S does not trigger Ctrl+S.
            if (alt != AltDown)
            {
                return false;
            }

            if (control != CtrlDown)
            {
                return false;
            }

            if (shift != ShiftDown)
            {
                return false;
            }

            // Nothing matches while the user is typing in an NGUI input field.
            if (UICamera.inputHasFocus)
            {
                return false;
            }

            if (Event.current != null)
            {
                Event.current.Use();
            }
            return true;
        }

        /// <summary>
        /// Builds the hint text. For example, ShiftDown and CtrlDown with Key Alpha3 give
        /// "Shift+Ctrl+3". The modifier order is always Shift, Alt, Ctrl.
        /// </summary>
        public string HotKeyString()
        {
            string modString = string.Empty;

            if (ShiftDown)
            {
                modString += "Shift+";
            }

            if (AltDown)
            {
                modString += "Alt+";
            }

            if (CtrlDown)
            {
                modString += "Ctrl+";
            }

            string key = Key.ToString();

            // Top-row digit keys are named with an "Alpha" prefix, which is removed so only the
            // digit is shown.
            if (key.StartsWith("Alpha"))
            {
                key = key.Substring(5);
            }

            return modString + key;
        }
    }
}

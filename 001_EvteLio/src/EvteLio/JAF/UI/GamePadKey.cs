/*
 * Polls a named Unity input button. It returns true only on the frame the button goes down, and
 * only when a name is set and no NGUI input field has focus.
 */
using System;
using UnityEngine;

namespace EvteLio.JAF.UI
{
    [Serializable]
    public class GamePadKey
    {
        public string keyName = string.Empty;

        public bool Check()
        {
            if (keyName == string.Empty || !Input.GetButtonDown(keyName))
            {
                return false;
            }

			if (UICamera.inputHasFocus)
            {
                return false;
            }

            return true;
        }
    }
}

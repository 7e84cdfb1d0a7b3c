/*
 * Drives one NGUI button. Enable and Disable switch its collider, its UIButton and an optional
 * grey-out sprite. Activate and Deactivate swap the UITexture between textures[0] (off) and
 * textures[1] (on), and Activate first deactivates every listed exclusive button, so a group acts
 * like radio buttons. Awake must run first, because every texture swap uses the cached UITexture.
 */
using UnityEngine;

namespace EvteLio
{
    public class ButtonEnabler : MonoBehaviour
    {
        [SerializeField]
        UIButton button;
        [SerializeField]
        BoxCollider coll;
        [SerializeField]
        UISprite greyout;
        [SerializeField]
        ButtonEnabler[] exclusiveButtons;

        [SerializeField]
        Texture[] textures; // 0 - off, 1 - on


        UITexture texture;
        bool buttonActive;

        void Awake()
        {
            texture = GetComponent<UITexture>();
        }

        public void Disable()
        {
            if (greyout != null)
                greyout.enabled = true;
            coll.enabled = false;
            button.enabled = false;

        }

        public void Activate()
        {
            // exclusiveButtons must not be null. If the list contains this button, it is
            // deactivated and then set active again, so it still ends up active.
            if (exclusiveButtons.Length > 0)
            {
                foreach (ButtonEnabler btn in exclusiveButtons)
                {
                    btn.Deactivate();
                }
            }
            buttonActive = true;
            texture.mainTexture = textures[1];
        }

        public void Deactivate()
        {
            buttonActive = false;
            texture.mainTexture = textures[0];
        }

        /// <summary>
        /// NGUI sends this with isOver true when the pointer enters and false when it leaves. An
        /// active button keeps its on texture either way.
        /// </summary>
        void OnHover(bool isOver)
        {
            if (!buttonActive)
            {
                if (isOver)
                {
                    // Taken together, these two checks show the on texture unless a grey-out
                    // sprite exists and is enabled.
                    if (greyout != null && greyout.enabled == false)
                        texture.mainTexture = textures[1];
                    if (greyout == null)
                        texture.mainTexture = textures[1];
                }
                else
                {
                    texture.mainTexture = textures[0];
                }
            }
        }

        public void Enable()
        {
            if (greyout != null)
                greyout.enabled = false;
            coll.enabled = true;
            button.enabled = true;
        }
    }
}

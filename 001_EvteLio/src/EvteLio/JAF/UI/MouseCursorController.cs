/*
 * Replaces the system cursor with a UI sprite. SetCursor picks the sprite for a mode or hands back
 * to the system cursor, and LateUpdate moves the sprite to the mouse every frame. While Frozen is
 * set, SetCursor is ignored, and the sprite follows frozenTarget's screen position instead, or
 * stays where it is if there is no target.
 */
using EvteLio.Tx;
using UnityEngine;


namespace EvteLio.JAF.UI
{
    public class MouseCursorController : MonoBehaviour
    {
        public enum CursorMode
        {
            Normal = -1,
            Crosshair = 0,
            Interaction = 1,
            NoActionAvail = 2
        }

        [SerializeField] private UISprite cursor;

        [SerializeField] private string crosshairSpritename;
        [SerializeField] private string interactionSpritename;
        [SerializeField] private string noActionSpriteName;

        private bool frozen;
        private string[] cursors;

        public Transform frozenTarget;

        void Awake()
        {
            // The array is indexed by mode value. Normal (-1) never indexes it, because SetCursor
            // handles that mode separately.
            cursors = new string[10];
            cursors[(int) CursorMode.Crosshair] = crosshairSpritename;
            cursors[(int) CursorMode.Interaction] = interactionSpritename;
            cursors[(int) CursorMode.NoActionAvail] = noActionSpriteName;
            // The sprite stays invisible until SetCursor selects a non-Normal mode.
            cursor.alpha = 0f;
        }

        public bool Frozen
        {
            // Freezing also shows the system cursor. Unfreezing hides it and drops frozenTarget.
            set
            {
                frozen = value;
                Screen.showCursor = value;
                if(!value) frozenTarget = null;
            }
            get
            {
                return frozen;
            }
        }

        public void SetCursor( CursorMode mode )
        {
            if ( frozen ) return;

            if ( mode == CursorMode.Normal )
            {
                cursor.alpha = 0f;
                Screen.showCursor = true;
                Cursor.SetCursor( null, Vector2.zero, UnityEngine.CursorMode.Auto  );
            }
            else
            {
                Screen.showCursor = false; 
                cursor.alpha = 1f;
                cursor.spriteName = cursors[(int)mode];
            }

            
        }

        private void LateUpdate()
        {
            if (!frozen)
            {
                // Converts mouse pixels to UI units relative to the screen centre. For example,
                // width 1920, mouse x 1460 and adjustment 1 give 1460 - 960 = 500. Screen.width/2
                // is integer division, so an odd width rounds the half down.
                float x = Input.mousePosition.x*TXC.GUIManager.UiRoot.pixelSizeAdjustment -
                          Screen.width/2*TXC.GUIManager.UiRoot.pixelSizeAdjustment;
                float y = Input.mousePosition.y * TXC.GUIManager.UiRoot.pixelSizeAdjustment -
                          Screen.height / 2 * TXC.GUIManager.UiRoot.pixelSizeAdjustment;

                Vector3 pos = new Vector3(x, y);
                cursor.transform.localPosition = pos;
            }
            else if( frozenTarget != null )
            {
                float x = Camera.main.WorldToScreenPoint(frozenTarget.position).x* TXC.GUIManager.UiRoot.pixelSizeAdjustment -
                Screen.width / 2 * TXC.GUIManager.UiRoot.pixelSizeAdjustment;
                float y = Camera.main.WorldToScreenPoint(frozenTarget.position).y * TXC.GUIManager.UiRoot.pixelSizeAdjustment -
                    Screen.height / 2 * TXC.GUIManager.UiRoot.pixelSizeAdjustment;

                Vector3 pos = new Vector3( x, y) ;
                cursor.transform.localPosition = pos;
            }
        }
    }
}

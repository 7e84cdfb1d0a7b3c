/*
 * Drives up to three bar sprites on one widget. Each value setter either shows its own sprite and
 * sets its fill, or, for zero or less, hides all three bars at once. The widget is cached in Awake
 * for callers of GetWidget.
 */
using EvteLio.Tx;
using EvteLio.Tx.Combat;
using EvteLio.Tx.Entities.Units;
using Evtelio.JAF.Items;
using GarroTix.NetworkedCombatSystem;
using UnityEngine;

namespace EvteLio.JAF.UI
{
	public class Progress : MonoBehaviour
	{
		[SerializeField] private UISprite value1Sprite;
		[SerializeField] private UISprite value2Sprite;
		[SerializeField] private UISprite value3Sprite;
	    private UIWidget uiWidget;

		void Awake()
		{
		    uiWidget = GetComponent<UIWidget>();
		}

	  
	    void hideProgressBars()
	    {
            // Null checks let any of the three sprites be left unassigned when hiding.
            if (value1Sprite != null)
                value1Sprite.alpha = 0f;
            if (value2Sprite != null)
                value2Sprite.alpha = 0f;
            if (value3Sprite != null)
                value3Sprite.alpha = 0f;
	    }

	    /// <summary>
	    /// Returns null if called before Awake has run.
	    /// </summary>
	    public UIWidget GetWidget()
	    {
	        return uiWidget;
	    }

        /// <summary>
        /// Sets the bar fill by its right anchor's relative position, where 1 means full width; a
        /// value above zero shows its bar again after a hide.
        /// </summary>
        public float value1
		{
			set
			{
                // A value at or below zero hides every bar, not just this one. For example, value1
                // = 0.5 followed by value2 = 0 hides both bars; a later value1 = 0.5 shows only
                // bar 1 again.
                if(value <= 0){
                    hideProgressBars();
                }
                else{
                    value1Sprite.alpha = 1f;
                    value1Sprite.rightAnchor.relative = value;
                }
			}
		}

	    public float value2
	    {
            set
            {
                if (value <= 0)
                {
                    hideProgressBars();
                }
                else
                {
                    value2Sprite.alpha = 1f;
                    value2Sprite.rightAnchor.relative = value;
                }
            }
	    }

	    public float value3
	    {
            set
            {
                if (value <= 0)
                {
                    hideProgressBars();
                }
                else
                {
                    value3Sprite.alpha = 1f;
                    value3Sprite.rightAnchor.relative = value;
                }
            }
	    }
	}
}

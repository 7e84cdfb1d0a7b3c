/*
 * Shows the mercenaries on the market so one can be hired into a squad. Toggle(true) builds one
 * portrait per market unit under the grid and shows the panel and its background blocker.
 * Toggle(false) destroys those portraits and hides the panel, blocker and description. ShowMerc
 * records the clicked unit and shows its description. HireMerc inserts that unit into
 * selectedSquad and closes the panel. The caller must set selectedSquad; SquadBox.HireMercenary
 * does so right after opening the panel.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace EvteLio
{
    using EvteLio.JAF.UI;
    using EvteLio.Tx;

    public class Rolodex : MonoBehaviour
    {   
        
        [SerializeField]
        private GameObject backgroundBlocker;
        
        [HideInInspector]
        public SquadBox selectedSquad;
        
        [HideInInspector]
        public PlayerUnit selectedUnit;
        
        [SerializeField]
        private UIGrid grid;
        
        [SerializeField]
        private GameObject mercForHireObject;
        
        [SerializeField]
        private MercDescriptionUI mercDescription;
        
        /// <summary>
        /// Every portrait built by the last open; Toggle(false) destroys and empties them.
        /// </summary>
        private List<MercForHirePortrait> mercsForHire;
        
        private bool first;
        
        public void Toggle(bool on)
        {
            if(on)
            {
                if(!this.first)
                {
                    this.first = true;
                }
                // The list is not cleared here, so two opens without a close in between leave two
                // sets of portraits.
                foreach(PlayerUnit merc in EvteLio.Tx.TXC.WorldModel.MercsOnMarket.Values)
                {
                    GameObject mercObject = ((GameObject)(UnityEngine.Object.Instantiate(this.mercForHireObject)));
                    mercObject.transform.parent = this.grid.transform;
                    mercObject.transform.localScale = Vector3.one;
                    MercForHirePortrait merchire = mercObject.GetComponent<MercForHirePortrait>();
                    merchire.playerUnit = merc;
                    // Button releases are sent to this Rolodex's GameObject, where the
                    // ForwardEvent handlers expect the portrait as sender.
                    merchire.Button.onReleased.target = this.gameObject;
                    merchire.nameLabel.text = merc.Nick.ToUpper();
                    // A unit priced 1500 with gear shows as "1500$".
                    merchire.priceLabel.text = (merc.PriceWithGear + "$");
                    // The portrait is loaded by path: the UnitPortraits folder plus the unit's
                    // Icon value.
                    merchire.Texture.mainTexture = EvteLio.Tx.TXC.AssetManager.GetAsset<Texture2D>(("AssetBundleIncludes/UnitPortraits/" + merc.Icon));
                    this.mercsForHire.Add(merchire);
                }
                // The grid is repositioned now and also flagged to reposition again, since the new
                // children were only just added.
                this.grid.Reposition();
                this.grid.repositionNow = true;
                this.gameObject.SetActive(true);
                this.backgroundBlocker.SetActive(true);
            }
            else
            {
                foreach(MercForHirePortrait portrait in this.mercsForHire)
                {
                    UnityEngine.Object.Destroy(portrait.gameObject);
                }
                this.mercsForHire.Clear();
                this.gameObject.SetActive(false);
                this.backgroundBlocker.SetActive(false);
                this.mercDescription.Disable();
            }
        }

        private void ShowMerc(ForwardEvent evt)
        {
            // The sender must be a MercForHirePortrait; the explicit cast throws
            // InvalidCastException for any other type.
            MercForHirePortrait portrait = ((MercForHirePortrait)(evt.sender));
            this.selectedUnit = portrait.playerUnit;
            this.mercDescription.Enable(portrait.playerUnit);
        }

        private void HireMerc(ForwardEvent evt)
        {    
            // Inserts the unit last chosen through ShowMerc into the squad that opened the panel.
            // Both fields are then cleared, so the next hire needs a fresh selection.
            this.selectedSquad.InsertMercenary(this.selectedUnit);
            this.selectedUnit = null;
            this.selectedSquad = null;
            this.Toggle(false);
        }

        public void Toggle(ForwardEvent evt)
        {
            // The event parameter must parse as a bool, e.g. "true" or "False"; any other text
            // throws FormatException.
            bool on = bool.Parse(evt.parameter);
            this.Toggle(on);
        }

        /// <summary>
        /// The squad argument is not read; SquadBox.HireMercenary assigns selectedSquad itself
        /// after this call.
        /// </summary>
        public void Toggle(bool on, SquadBox sB)
        {
            this.Toggle(on);
        }

        private void Awake()
        {
            // The list is created here, so Toggle must not run before Awake.
            this.mercsForHire = new List<MercForHirePortrait>();
        }
    }
}

/*
 * Represents one squad row: up to six mercenary slots laid out side by side under mercGrid, plus a
 * hire button that sits in the next free slot. mercenaryCursor counts the filled slots and is also
 * the index of the next free one. InsertMercenary appends a merc at the cursor and moves the hire
 * button right. The button is destroyed once all six slots are filled. ReleaseMercenary shifts the
 * later mercs left and brings the button back. Init must run before any insert, because it derives
 * the slot width from the sprite; SquadOverview.MakeNewSquad calls it. Hiring opens the Rolodex,
 * which calls InsertMercenary back on this box.
 */
using System;
using UnityEngine;

namespace EvteLio
{
    using EvteLio.JAF.UI;
    using EvteLio.Tx;
    
    public class SquadBox : MonoBehaviour
    {   
        [HideInInspector]
        public SquadOverview squadOverview;
        
        [SerializeField]
        private GameObject mercObject;
        
        [SerializeField]
        private GameObject hireMercObject;
        
        /// <summary>
        /// Six slots created in Awake; only indices below mercenaryCursor count as filled.
        /// </summary>
        private SquadMercenary[] mercenaries;
        
        private int mercenaryCursor;
        
        [SerializeField]
        private UISprite sprite;
        
        /// <summary>
        /// Width of one slot, computed in Init as a sixth of the sprite's drawn width minus 20.
        /// </summary>
        private float distancePerMerc;
        
        private SquadHireMercenary hireMercenaryButton;
        
        [HideInInspector]
        public int boxPos;
        
        [SerializeField]
        private Transform mercGrid;
        
        [SerializeField]
        private BoxCollider masterCollider;
        
        public SquadBoxNumber numberWidget;

        [SerializeField]
        private SquadStatus statusLabel;

        public GameObject earlyAccessBlocker;
        
        [HideInInspector]
        public int squadId;
        
        public SquadMercenary[] Mercenaries
        {
            get
            {
                return this.mercenaries;
            }
        }
        
        public int NumMercenaries
        {
            get
            {
                return this.mercenaryCursor;
            }
        }
        
        public UISprite Sprite
        {
            get
            {
                return this.sprite;
            }
        }
        
        public SquadHireMercenary HireMercenaryButton
        {
            get
            {
                return this.hireMercenaryButton;
            }
        }
        
        private void MakeMerc(int i, float distancePerMercenary, PlayerUnit unit)
        {
            GameObject merc = ((GameObject)(UnityEngine.Object.Instantiate(this.mercObject)));
            SquadMercenary sM = merc.GetComponent<SquadMercenary>();
            sM.SetUnit(unit);
            // The merc goes into slot mercenaryCursor; the caller increments the cursor
            // afterwards.
            this.mercenaries[this.mercenaryCursor] = sM;
            merc.transform.parent = this.mercGrid.transform;
            // Each portrait is one slot wide and 10 units shorter, e.g. 100 x 90 for a 100-unit
            // slot.
            sM.Sprite.SetDimensions(((int)(distancePerMercenary)), (((int)(distancePerMercenary)) - 10));
            // x is slot × width + 10; y sits 20 below the sprite's lower half, using integer
            // division. For example, slot 2 with width 100 and sprite height 150 gives (210, -95).
            merc.transform.localPosition = new Vector3(((this.mercenaryCursor * distancePerMercenary) + 10f), ((float)(-this.sprite.height / 2 - 20)), 0);
            merc.transform.localScale = new Vector3(1f, 1f, 1f);
            // The merc learns its box and slot index; ReleaseMercenary relies on that slot as
            // squadSpot.
            sM.SetSquad(this, this.mercenaryCursor, squadOverview);
            // Release clicks on the merc go to the strategic layer's object, not to this box.
            sM.releaseButton.onReleased.target = EvteLio.Tx.TXC.GUIManager.StrategicLayer.gameObject;
        }

        private void DisbandSquad(ForwardEvent evt)
        {
            this.squadOverview.CollapseSquad(this);
        }

        private void HireMerc(ForwardEvent evt)
        {
            // The null check only catches a null sender; a sender of another type makes the cast
            // throw.
            SquadHireMercenary indicator = ((SquadHireMercenary)(evt.sender));
            if((indicator != null))
            {
                this.HireMercenary();
            }
        }

        private void CreateHireMercButton()
        {
            GameObject hireMerc = ((GameObject)(UnityEngine.Object.Instantiate(this.hireMercObject)));
            this.hireMercenaryButton = hireMerc.GetComponent<SquadHireMercenary>();
            hireMerc.transform.parent = this.mercGrid.transform;
            this.hireMercenaryButton.Widget.SetDimensions(((int)(this.distancePerMerc)), (((int)(this.distancePerMerc)) - 10));
            // The button takes the slot at the current cursor, which is the first free one.
            hireMerc.transform.localPosition = new Vector3(((this.mercenaryCursor * this.distancePerMerc) + 10f), ((float)(-this.sprite.height / 2 - 20)), 0);
            hireMerc.transform.localScale = new Vector3(1f, 1f, 1f);
            this.hireMercenaryButton.SetSquad(this, this.squadOverview);
            // Releases of the hire button are forwarded to this box's object, where HireMerc
            // handles them.
            hireMerc.GetComponent<Button>().onReleased.target = this.gameObject;
        }

        private void ReleaseMerc(ForwardEvent evt)
        {
            SquadMercenary indicator = ((SquadMercenary)(evt.sender));
            if((indicator != null))
            {
                this.ReleaseMercenary(indicator);
            }
        }
        
        public void HireMercenary()
        {
            // The Rolodex is opened first, then told which squad to fill; its HireMerc later calls
            // InsertMercenary here.
            EvteLio.Tx.TXC.GUIManager.StrategicLayer.Rolodex.Toggle(true, this);
            EvteLio.Tx.TXC.GUIManager.StrategicLayer.Rolodex.selectedSquad = this;
        }
        
        public void InsertMercenary(PlayerUnit unit)
        {
            // The two branches together insert whenever the cursor is 0 to 5. A full box, with the
            // cursor at 6, ignores the unit.
            if(((this.mercenaryCursor < 6) 
                        && (this.mercenaryCursor > 0)))
            {
                if(((this.hireMercenaryButton != null)))
                {
                    // The button moves one slot right before the merc takes its old place, e.g.
                    // cursor 2 with width 100 puts it at x 310.
                    this.hireMercenaryButton.transform.localPosition = new Vector3((((this.mercenaryCursor + 1) * this.distancePerMerc) + 10f), ((float)(-this.sprite.height / 2 - 20)), 0);
                }
                this.MakeMerc(this.mercenaryCursor, this.distancePerMerc, unit);
                this.mercenaryCursor = (this.mercenaryCursor + 1);
            }
            else
            {
                if((this.mercenaryCursor == 0))
                {
                    if(((this.hireMercenaryButton != null)))
                    {
                        this.hireMercenaryButton.transform.localPosition = new Vector3((((this.mercenaryCursor + 1) * this.distancePerMerc) + 10f), ((float)(-this.sprite.height / 2 - 20)), 0);
                    }
                    this.MakeMerc(this.mercenaryCursor, this.distancePerMerc, unit);
                    this.mercenaryCursor = (this.mercenaryCursor + 1);
                }
            }
            // After the sixth merc there is no free slot, so the button is destroyed. Unity's
            // overloaded null check later reports it as null.
            if(((this.mercenaryCursor == 6) 
                        && (this.hireMercenaryButton != null)))
            {
                UnityEngine.Object.Destroy(this.hireMercenaryButton.gameObject);
            }
        }
        
        public void ReleaseMercenary(SquadMercenary sM)
        {
            // Releasing the only merc (slot 0 with a cursor of 1) collapses the whole squad
            // instead of shifting anything.
            if(((sM.squadSpot == 0) 
                        && ((this.squadOverview.SquadBoxes.Count > this.boxPos) 
                        && ((this.mercenaryCursor - 1) == sM.squadSpot))))
            {
                this.squadOverview.CollapseSquad(this);
            }
            else
            {
                // Later mercs move down one slot. With a cursor of 4 and slot 1 released, the
                // mercs in slots 2 and 3 become slots 1 and 2.
                if((sM.squadSpot < (this.mercenaryCursor - 1)))
                {
                    for(int i = sM.squadSpot; (i < (this.mercenaryCursor - 1)); i = (i + 1))
                    {
                        // The new position uses i, the slot the merc moves into.
                        this.mercenaries[(i + 1)].transform.localPosition = new Vector3(((i * this.distancePerMerc) + 10f), ((float)(-this.sprite.height / 2 - 20)), 0);
                        this.mercenaries[(i + 1)].squadSpot = (this.mercenaries[(i + 1)].squadSpot - 1);
                        this.mercenaries[i] = this.mercenaries[(i + 1)];
                        this.mercenaries[i].UpdateStartPosition();
                    }
                }
            }
            // The cursor drops in every branch, including the collapse.
            this.mercenaryCursor = (this.mercenaryCursor - 1);
            if((this.hireMercenaryButton == null))
            {
                // After a full box, the destroyed button compares as null and is rebuilt. It lands
                // at the already lowered cursor, which is the freed slot.
                this.CreateHireMercButton();
            }
            else
            {
                this.hireMercenaryButton.transform.localPosition = new Vector3(((this.mercenaryCursor * this.distancePerMerc) + 10f), ((float)(-this.sprite.height / 2 - 20)), 0);
            }
            // The merc is told to release only after the layout is updated.
            sM.Release();
        }
        
        public void ToggleMasterCollider(bool on)
        {
            if(on)
            {
                this.masterCollider.enabled = true;
            }
            else
            {
                this.masterCollider.enabled = false;
            }
        }
        
        private void Start()
        {
        }
        
        public void Init()
        {
            // drawingDimensions z minus x is the sprite's drawn width. For example, 620 minus the
            // 20 margin leaves 600, giving slots 100 wide.
            float distPerUnit = (this.sprite.drawingDimensions.z - this.sprite.drawingDimensions.x);
            distPerUnit = (distPerUnit - 20f);
            this.distancePerMerc = (distPerUnit / 6);
            this.CreateHireMercButton();
        }
        
        private void Awake()
        {
            // Replaces the serialized sprite with this object's own UISprite, which the layout
            // math reads.
            this.sprite = this.GetComponent<UISprite>();
            this.mercenaries = new SquadMercenary[6];
        }
    }
}

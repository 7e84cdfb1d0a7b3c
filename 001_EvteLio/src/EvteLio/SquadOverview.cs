/*
 * Keeps the vertical list of squad boxes inside a scroll view. MakeNewSquad creates a box, places
 * it 250 units below the previous one, numbers it, anchors its sprite to the scroll view and then
 * calls the box's Init. CollapseSquad removes a box, moves each box below it up one row and
 * renumbers them. squadBoxCursor is the row of the next box, so it rises with each new box and
 * falls with each removal. Toggle shows or hides the three panels, the listed colliders and the
 * grid, and refreshes every merc portrait when showing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EvteLio
{
    public class SquadOverview : MonoBehaviour
    {   
        [SerializeField]
        private UIPanel panel1;
        
        [SerializeField]
        private UIPanel panel2;
        
        [SerializeField]
        private UIPanel panel3;

        /// <summary>
        /// Colliders switched on and off together with the panels in Toggle.
        /// </summary>
        [SerializeField]
        private BoxCollider[] collidersToDisable;
        
        private List<SquadBox> squadBoxes;
        
        /// <summary>
        /// Row index for the next new box; it rises in MakeNewSquad and falls in CollapseSquad.
        /// </summary>
        private int squadBoxCursor;
        
        [SerializeField]
        private GameObject squadBoxObject;
        
        [SerializeField]
        private GameObject squadGrid;

        [SerializeField]
        private UIScrollView scrollView;

        [SerializeField]
        private StrategicLayer strategicLayer;
        
        public List<SquadBox> SquadBoxes
        {
            get
            {
                return this.squadBoxes;
            }
        }

        private void RefreshPortraits()
        {
            foreach(SquadBox box in this.squadBoxes)
            {
                // Each box holds six slots, and empty ones are null, so those are skipped.
                foreach(SquadMercenary merc in box.Mercenaries)
                {
                    if(merc != null)
                    {
                        merc.RefreshPortrait();
                    }
                }
            }
        }
        
        public void CollapseSquad(SquadBox squad)
        {
            // Only a box with another box below it is removed; collapsing the last box in the list
            // changes nothing.
            if((squad.boxPos < (this.squadBoxes.Count - 1)))
            {
                for(int i = squad.boxPos; (i < (this.squadBoxes.Count - 1)); i = (i + 1))
                {
                    // Removing box 1 of 4 moves boxes 2 and 3 to y -250 and -500, and they become
                    // rows 1 and 2.
                    this.squadBoxes[(i + 1)].transform.localPosition = new Vector3(0f, ((float)((i * -250))), 0);
                    this.squadBoxes[(i + 1)].boxPos = (this.squadBoxes[(i + 1)].boxPos - 1);
                    this.squadBoxes[i] = this.squadBoxes[(i + 1)];
                    // Labels are one-based, so row 1 shows "2".
                    this.squadBoxes[i].numberWidget.label.text = (string.Empty + (this.squadBoxes[i].boxPos + 1));
                    // Moved boxes get a left anchor offset of 60, while MakeNewSquad sets 90.
                    this.squadBoxes[i].Sprite.leftAnchor.absolute = 60;
                    this.squadBoxes[i].Sprite.rightAnchor.absolute = -50;
                    for(int j = 0; (j < this.squadBoxes[i].Mercenaries.Length); j = (j + 1))
                    {
                        if((this.squadBoxes[i].Mercenaries[j] != null))
                        {
                            // Each merc's start position is recomputed because its box has moved.
                            this.squadBoxes[i].Mercenaries[j].UpdateStartPosition();
                        }
                    }
                }
                this.squadBoxCursor = (this.squadBoxCursor - 1);
                // After the shift, the last two entries hold the same box. List.Remove drops its
                // first occurrence, which leaves each remaining box listed once.
                this.squadBoxes.Remove(this.squadBoxes[(this.squadBoxes.Count - 1)]);
                this.scrollView.UpdateScrollbars(true);
                // The removed box's GameObject is destroyed only after the list and layout are
                // updated.
                UnityEngine.Object.Destroy(squad.gameObject);
            }
        }
        
        public SquadBox MakeNewSquad(int squadID)
        {
            GameObject squadBox = ((GameObject)(UnityEngine.Object.Instantiate(this.squadBoxObject)));
            SquadBox sB = squadBox.GetComponent<SquadBox>();
            sB.squadOverview = this;
            squadBox.transform.parent = this.squadGrid.transform;
            squadBox.transform.localScale = new Vector3(1f, 1f, 1f);
            // Each row is 250 units lower than the one before, e.g. the third box, at cursor 2,
            // sits at y -500.
            squadBox.transform.localPosition = new Vector3(0f, ((float)((this.squadBoxCursor * -250))), 0);
            this.squadBoxes.Add(sB);
            sB.boxPos = this.squadBoxCursor;
            sB.numberWidget.label.text = (string.Empty + (this.squadBoxCursor + 1));
            sB.Sprite.leftAnchor.target = sB.Sprite.rightAnchor.target = this.scrollView.transform;
            sB.Sprite.leftAnchor.absolute = 90;
            sB.Sprite.rightAnchor.absolute = -50;            
            this.scrollView.UpdateScrollbars(true);
            sB.squadId = squadID;
            // Every box after the first shows its earlyAccessBlocker.
            if(this.squadBoxCursor > 0)
            {
                sB.earlyAccessBlocker.SetActive(true);
            }
            this.squadBoxCursor = (this.squadBoxCursor + 1);
            // Init runs last, once the box is parented and anchored, since it derives slot widths
            // from the sprite.
            sB.Init();
            return sB;
        }
        
        public void Toggle(bool on)
        {
            if(on)
            {
                this.panel1.enabled = true;
                this.panel2.enabled = true;
                this.panel3.enabled = true;
                foreach(BoxCollider col in this.collidersToDisable)
                {
                    col.enabled = true;
                }
                // Portraits are refreshed on every show, so changes made while hidden appear.
                this.RefreshPortraits();
                this.squadGrid.SetActive(true);
            }
            else
            {
                this.panel1.enabled = false;
                this.panel2.enabled = false;
                this.panel3.enabled = false;
                foreach(BoxCollider col in this.collidersToDisable)
                {
                    col.enabled = false;
                }
                this.squadGrid.SetActive(false);
            }
        }
        
        public void ToggleMasterColliders(bool on)
        {
            if(on)
            {
                foreach(SquadBox box in this.squadBoxes)
                {
                    box.ToggleMasterCollider(true);
                }
            }
            else
            {
                foreach(SquadBox box in this.squadBoxes)
                {
                    box.ToggleMasterCollider(false);
                }
            }
        }
        
        private void Awake()
        {
            // The list is created here, so no box can be made before Awake.
            this.squadBoxes = new List<SquadBox>();
        }
        
        private void Start()
        {
        }
    }
}

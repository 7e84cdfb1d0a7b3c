/*
 * Moves a squad marker across the strategic map and draws a line from the marker to its goal. Move
 * starts the Movement coroutine only when no move is running. The coroutine speeds up time, draws
 * a Vectrosity line and moves the marker toward the target tile each frame. On arrival it records
 * the squad's new location, then either reacts to enemies or saves, and finally pauses time and
 * removes the line. While moving, trigger contacts pass the squad from tile to tile. SetLayers
 * must be called before Move, and Start must have run, because Movement uses the cached world
 * model.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

namespace EvteLio
{
    using EvteLio.Tx.Entities;
    using EvteLio.Tx;
    
    public class SquadView : MonoBehaviour
    {
        [HideInInspector]
        public StrategicMapTile tile;
        
        [HideInInspector]
        public StrategicMapTile lastTile;
        
        [HideInInspector]
        public Vector3 defaultScale;
        
        private bool moving;
        
        private Vector3 originalPosition;
        
        private float timer;
        
        private RaycastHit hit;
        
        private WorldModel worldModel;
        
        /// <summary>
        /// Key into WorldModel.Squads for this marker; 1 unless set.
        /// </summary>
        public int squadId = 1;
        
        [SerializeField]
        private LineRenderer lineRenderer;
        
        private StrategicLayer strategicLayer;

        private StrategicMap strategicMap;

        [SerializeField]
        private UISprite textureLine;

        [SerializeField]
        private int lineWidth;

        [SerializeField]
        private Material lineMaterial;

        public UISprite selectionSprite;

        public UILabel label;
        
        public bool Moving
        {
            get
            {
                return this.moving;
            }
        }
        
        public void SetLayers(StrategicLayer sLayer, StrategicMap sMap)
        {
            this.strategicLayer = sLayer;
            this.strategicMap = sMap;
        }
        
        public void Move(StrategicMapTile goal)
        {
            // A Move call while a move is running is ignored.
            if(!this.moving)
            {
                this.lastTile = this.tile;
                this.timer = 0f;
                // The start point is stored once, and the timer from 0 to 1 interpolates from it.
                this.originalPosition = this.transform.localPosition;
                this.moving = true;
                this.StartCoroutine(this.Movement(goal));
            }
        }
        
        IEnumerator Movement(StrategicMapTile target)
        {
            this.strategicLayer.FastTime();
            VectorLine.SetCamera(this.strategicLayer.UICamera.UICamera);
            VectorLine.GetCamera().renderingPath = RenderingPath.Forward;
            Vector2[] vector = new Vector2[2];
            // Point 0 is the target and point 1 the squad; only point 1 is updated during the
            // move.
            vector[1] = this.strategicLayer.UICamera.UICamera.WorldToScreenPoint(this.tile.centerWorld);
            vector[0] = this.strategicLayer.UICamera.UICamera.WorldToScreenPoint(target.centerWorld);
            VectorLine vectorLine = new VectorLine("vectorLine", vector, this.lineMaterial, this.lineWidth, LineType.Continuous, Joins.Fill);
            vectorLine.textureScale = 1f;
            vectorLine.Draw();
            this.strategicLayer.ToggleGoToSector(false);
            this.textureLine.transform.parent = this.strategicMap.Anchor.transform;
            this.textureLine.transform.localPosition = target.center;
            this.textureLine.enabled = true;
            // The move ends once the marker is within 0.05 local units of the target center.
            while((Vector3.Distance(this.transform.localPosition, target.center) > 0.05f))
            {
                // The timer grows by 0.1 × the current tile's speed × SpeedFactor × deltaTime.
                // With speed 2, factor 1 and 60 frames a second, that is about 0.0033 per frame,
                // or about 5 seconds per move.
                this.timer = (this.timer + (0.1f 
                                * ((this.tile.moveSpeed * this.worldModel.SpeedFactor) * Time.deltaTime)));
                // Vector3.Lerp clamps the timer to 1, so the marker cannot overshoot the target.
                this.transform.localPosition = Vector3.Lerp(this.originalPosition, target.center, this.timer);
                vectorLine.points2[1] = this.strategicLayer.UICamera.UICamera.WorldToScreenPoint(this.transform.position);
                vectorLine.Draw();
                yield return new WaitForEndOfFrame();
            }
            target.SetSquad(this);
            this.moving = false;
            this.timer = 0f;
            this.lineRenderer.enabled = false;
            // The world model's squad location is set from this.tile's sector.
            EvteLio.Tx.TXC.WorldModel.Squads[this.squadId].TileLocation = this.tile.sector;
            // A tile with enemies shows its status marker. Only the active squad also gets the
            // go-to-sector popup, and no save is made on this branch.
            if(target.hasEnemies)
            {
                this.tile.statusTile.enabled = true;
                this.strategicLayer.SectorHasEnemies();
                if((this.strategicMap.activeSquad == this))
                {
                    this.strategicLayer.ToggleGoToSectorWithPopup(true);
                }
            }
            else
            {
                if((this.strategicMap.activeSquad == this))
                {
                    this.strategicLayer.ToggleGoToSector(true);
                }
                // A move onto a tile without enemies saves the persisted data.
                EvteLio.Tx.TXC.SavePersistedData();
            }
            VectorLine.Destroy(ref vectorLine);
            this.strategicLayer.PauseTime();
            this.textureLine.enabled = false;
            VectorLine.GetCamera().renderingPath = RenderingPath.UsePlayerSettings;
            Destroy(VectorLine.GetCamera().gameObject);
            VectorLine.SetCamera(Camera.main);
            Debug.L(this.tile.sector);
        }
        
        private void Start()
        {
            this.defaultScale = this.transform.localScale;
            // The goal marker is drawn at a quarter of the squad's scale.
            this.textureLine.transform.localScale = (this.defaultScale / 4);
            this.worldModel = EvteLio.Tx.TXC.WorldModel;
        }
        
        private void OnTriggerEnter(Collider other)
        {
            // Tile contacts only count while moving: the old tile is cleared and the new one takes
            // the squad.
            if((other.GetComponent<StrategicMapTile>() != null))
            {
                if(this.moving)
                {
                    this.tile.ClearSquad();
                    other.GetComponent<StrategicMapTile>().SetSquad(this);
                }
            }
        }

        private void OnEnable()
        {
            // The label shows the world model's SquadCount each time the marker is enabled.
            this.label.text = EvteLio.Tx.TXC.WorldModel.SquadCount.ToString();
        }
    }
}

/*
 * One sector cell of the strategic map. StrategicMap creates it, calls Initialize with its grid
 * position, sector name and type, and keeps it in tileArray. NGUI hover, click and double-click
 * messages call back into StrategicMap and StrategicLayer: a click moves the active squad onto an
 * empty, enterable neighbouring tile, or selects the squad standing here. SetSquad and ClearSquad
 * maintain the link between tile and squad, and the status overlay shows either enemies or
 * friendly control.
 */
using UnityEngine;
using EvteLio;
using EvteLio.Tx;
using EvteLio.Tx.Entities;

namespace EvteLio{
	public class StrategicMapTile : MonoBehaviour {
		
		public enum Type {neutral,city,hidden = 3,resource = 5}
		public enum Alignment {neutral,friendly,hostile}
		
		/// <summary>
		/// Tile indexing
		/// </summary>
		public int posx;
		public int posy;
		
		public UISprite greyoutSprite;
		public UISprite questIndicator;

		public UITexture texture;
		public UITexture typeTexture;
		public UITexture alignmentTexture;
		
		[SerializeField]
		private GameObject border;
		
		//this tile's squad
		public SquadView squad{get; private set;}
		
		[HideInInspector]
		public float moveSpeed;
		
		[HideInInspector]
		public string sector;
		
		[HideInInspector]
		public StrategicMapTile.Alignment alignment;
		
		[HideInInspector]
		public StrategicMapTile.Type type;
		
		[HideInInspector]
		public StrategicMapTile.Alignment status;
		
		[HideInInspector]
		public bool hasEnemies;

		public StrategicMapTileFlashing statusTile;

		public Vector3 center;

		private StrategicLayer strategicLayer;
		private int activeSquad;

		private string image;
		private float distanceBetweenTiles;

		private Color hoverColor;

		private StrategicMap strategicMap;

		/// <summary>
		/// xCoordinate is the column number and yCoordinate the letter index, matching
		/// tileArray[posy, posx].
		/// </summary>
		public void Initialize(float movementSpeed, int xCoordinate, int yCoordinate, string tileImage, string underlyingSector, int alignmentID, int typeID, StrategicMap stratMap, StrategicLayer stratLayer){
			moveSpeed = movementSpeed;
			posx = xCoordinate;
			posy = yCoordinate;
			sector = underlyingSector;
			alignment = (Alignment) alignmentID;
			type = (Type) typeID;
			strategicMap = stratMap;
			initializeRun = true;
			
			strategicLayer = stratLayer;


		}

		private bool initializeRun;
		
		private BoxCollider boxCollider;
		public Vector3 centerWorld {get {return boxCollider.bounds.center;}}

		private void Awake(){
			boxCollider = (BoxCollider)gameObject.collider;
		}
		
		/// <summary>
		/// Logs when Initialize was never called, since the tile then has no map or layer to call
		/// back into.
		/// </summary>
		private void Start () {
			if (!initializeRun){
				Debug.L(name + " Not properly configured, did you run Initialize?");
			}
		}

		/// <summary>
		/// Only isOver == true is passed on; ReplaceHover decides what to show.
		/// </summary>
		private void OnHover(bool isOver){
			if (isOver){
				strategicMap.ReplaceHover(this);
			}
		}

		/// <summary>
		/// Checks only the four side neighbours. Lookups are [row,col]. A tile on the edge of
		/// tileArray has no neighbour on that side.
		/// </summary>
		private bool HasThisNeighbor(StrategicMapTile other){

			// For example, a tile at posx 2, posy 3 checks [4,2], [2,2], [3,1] and [3,3].
			if (posy+1 < strategicMap.tileArray.GetLength(0) && other == strategicMap.tileArray[posy+1,posx]){ return true; }
			if (posy > 0 && other == strategicMap.tileArray[posy-1,posx]){ return true; }
			if (posx > 0 && other == strategicMap.tileArray[posy,posx-1]){ return true; }
			if (posx+1 < strategicMap.tileArray.GetLength(1) && other == strategicMap.tileArray[posy,posx+1]){ return true; }

			return false;
		}

		private void OnClick(){
			// A move needs a positive moveSpeed, no squad on this tile, an active squad on an
			// adjacent tile, and no greyout. A tile that already holds a squad instead selects
			// that squad.
			if (moveSpeed > 0.0f && squad == null && strategicMap.activeSquad != null && !greyoutSprite.enabled && strategicMap.activeSquad.tile.HasThisNeighbor(this)){
				// A squad standing on a tile with enemies cannot leave it unless IgnoreEnemies is
				// set.
				if (!strategicMap.activeSquad.tile.hasEnemies || strategicMap.IgnoreEnemies){
					strategicMap.MoveSquad(this);
				}
			} else if (squad != null){
				strategicLayer.SelectSquad(squad);
				strategicMap.SelectSquad(squad);
			}
		}
		
		private void OnDoubleClick(){
			// Double-clicking the tile that holds the active squad loads that squad's sector.
			if (strategicMap.activeSquad == squad){
				strategicLayer.LoadSector();
			}
		}
		
		/// <summary>
		/// The overlay is enabled in both cases, and it is switched to friendly when the tile has
		/// no enemies.
		/// </summary>
		public void SetSquad(SquadView squad){
			this.squad = squad;
			
			if (hasEnemies){
				statusTile.enabled = true;
			} else {
				statusTile.enabled = true;
				statusTile.MakeFriendly();
			}
			// Sets the back link, so the squad knows which tile it is on.
			squad.tile = this;
		}

		public void CheckStatus(){
			if (!hasEnemies){
				statusTile.enabled = true;
				statusTile.MakeFriendly();
			}
		}
		
		/// <summary>
		/// Drops only this tile's side of the link; the squad's tile is set again by the next
		/// SetSquad.
		/// </summary>
		public void ClearSquad(){
			squad = null;
		}
		
	}
}

/*
 * Builds and runs a grid map of sectors inside a UI container, using the mod's
 * StrategicMap_Def.json. Start imports the sector tiles and the row and column label tiles,
 * loading each image from the mod directory through WWW, then hides the container. Tiles call back
 * into this component on hover and click: ReplaceHover draws a hover frame and lights the matching
 * labels, while SelectSquad, MoveSquad and TeleportSquad move squads between tiles. Opening the
 * map through ToggleStrategicLayer sets the state from whether the current mission sector is
 * clear, and squads move only while that state is noenemies. A shared square tile size sets the
 * size and position of tiles, labels and squads, and RebuildMap recomputes it when the screen
 * resolution changes.
 */
using UnityEngine;
using System;
using System.IO;
using EvteLio.Tx;
using EvteLio.Tx.Entities;
using System.Linq;
using Newtonsoft.Json;
using EvteLio.Tx.JObjectSerialization;
using System.Collections.Generic;

namespace EvteLio{
	public class StrategicMap :MonoBehaviour{
		/// <summary>
		/// Records whether the active squad's sector still held enemies when the map was opened;
		/// MoveSquad acts only in noenemies.
		/// </summary>
		private enum States{enemies,noenemies}
		
		//squad scaling
		[SerializeField]
		private Vector3 squadScaleFactor;
		
		/// <summary>
		/// File name, relative to the mod's StrategicMap folder, used for any tile or label whose
		/// imagePath or highlightImagePath is "none" or empty.
		/// </summary>
		[SerializeField]
		private string defaultTexture;
		
		[SerializeField]
		private List<Texture> alignmentTextures;
		
		[SerializeField]
		private List<Texture> typeTextures;
		
		/// <summary>
		/// Its width and height are divided up to get the tile size, and activating or deactivating
		/// its GameObject shows or hides the whole map.
		/// </summary>
		[SerializeField]
		private UIWidget container;
		
		/// <summary>
		/// Frame stretched from the hovered tile's column label down to the tile.
		/// </summary>
		[SerializeField]
		private UISprite topIndexBorder;
		
		/// <summary>
		/// Frame stretched from the hovered tile's row label across to the tile.
		/// </summary>
		[SerializeField]
		private UISprite sideIndexBorder;
		
		/// <summary>
		/// Frame placed over the hovered tile; Awake hides it until ReplaceHover places it.
		/// </summary>
		[SerializeField]
		private UISprite hover;
		
		/// <summary>
		/// MakeBorder pins it to the last row label, with offsets of 1 at the top and -6 at the
		/// bottom.
		/// </summary>
		[SerializeField]
		private UISprite bottomLine;
		
		[SerializeField]
		private LoadingScreen levelLoader;
		
		[SerializeField]
		private GameObject squadObject;
		
		/// <summary>
		/// Parent of every spawned tile, label and squad, so all their localPosition values are
		/// relative to it.
		/// </summary>
		[SerializeField]
		private GameObject anchor;
		public GameObject Anchor{
			get{return anchor;}
		}
		
		[SerializeField]
		private GameObject tile;
		
		[SerializeField]
		private GameObject borderTile;
		
		[SerializeField]
		private StrategicLayer strategicLayer;
		
		/// <summary>
		/// When set, MoveSquad puts the squad straight onto the target tile instead of calling
		/// SquadView.Move.
		/// </summary>
		[SerializeField]
		private bool instantMovement;
		
		/// <summary>
		/// When true, which is the default, CloseMap keeps the active squad and its selection
		/// sprite.
		/// </summary>
		[SerializeField]
		private bool squadAlwaysSelected = true;
		
		/// <summary>
		/// Forces the noenemies state whenever the map opens, and lets a squad leave a tile that
		/// has enemies.
		/// </summary>
		[SerializeField]
		private bool ignoreEnemies;
		public bool IgnoreEnemies {get {return ignoreEnemies;}}

		private string workingDirectory;
		
		private string tilePath;
		
		private Texture activeTexture;
		
		private WWW pathObject;
		
		/// <summary>
		/// Largest posx number and largest letter index found among the sectors. CreateTiles sets
		/// them, and every tile size computation uses them.
		/// </summary>
		private int sizeX;
		private int sizeY;
		
		private StrategicMapTile hoveredTile;
		
		/// <summary>
		/// Column labels (border entries with posy 0) and row labels (all other entries), kept in
		/// border array order. ReplaceHover looks them up by the tile's posx and posy.
		/// </summary>
		private List<StrategicMapIndex> topIndexes;
		private List<StrategicMapIndex> sideIndexes;
		
		[HideInInspector]
		public SquadView activeSquad;

		/// <summary>
		/// Tiles stored by [letter index, posx number], which is [posy, posx] on each tile;
		/// HasThisNeighbor reads it as [row, col].
		/// </summary>
		[HideInInspector]
		public StrategicMapTile[,] tileArray;
		/// <summary>
		/// Every created tile, in sector order; RebuildMap walks this list.
		/// </summary>
		public List<StrategicMapTile> tiles;
		
		/// <summary>
		/// Labels lit by the last ReplaceHover call, so the next hover can switch them back to
		/// idle.
		/// </summary>
		private StrategicMapIndex previousSideIndex;
		private StrategicMapIndex previousTopIndex;
		
		private States state;

		/// <summary>
		/// Screen size when the layout was last computed. Opening the map rebuilds the layout only
		/// if Screen.width or Screen.height now differs.
		/// </summary>
		private float screenwidth;
		private float screenheight;

		/// <summary>
		/// Edge length of the square tile in widget units, shared by tiles, labels and squads.
		/// </summary>
		private int width;
		private int height;


		/// <summary>
		/// Caches the screen size and creates the lists, so they exist before Start fills them.
		/// </summary>
		private void Awake(){
			screenwidth = Screen.width;
			screenheight = Screen.height;

			hover.enabled = false;

			topIndexes = new List<StrategicMapIndex>();
			sideIndexes = new List<StrategicMapIndex>();
			tiles = new List<StrategicMapTile>();


			workingDirectory = "file:///" + FileManager.GetModDirectory("/StrategicMap/");
		}
		
		// Use this for initialization
		private void Start () {
			// ImportMap has to finish before the layer is told the map is done. The container is
			// then hidden until ToggleStrategicLayer or Enable shows it.
			ImportMap();
			TXC.GUIManager.StrategicLayer.StrategicMapDone();
			container.gameObject.SetActive(false);
			TXC.QuestManager.UpdateView();
		}

		/// <summary>
		/// A sector counts as loadable when the mod has /Levels/&lt;sector&gt;.json, judged by
		/// GetModFile returning a non-empty path.
		/// </summary>
		private bool TestForSector(string sectorToTest){
			if (FileManager.GetModFile("/Levels/"+ sectorToTest + ".json") != string.Empty) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Makes the reference tiles
		/// </summary>
		private void ImportMap () {
			JObject json;
			//Extract the map config from the mod directory
			using (StreamReader re = File.OpenText(FileManager.GetModFile("/StrategicMap/StrategicMap_Def.json"))) {
				JsonReader reader = new JsonTextReader (re);
				// Moves the reader to the first token before the deserializer takes it.
				reader.Read ();
				json = JObject.Deserialize (reader);
			}

			// CreateTiles must run first, because MakeBorder sizes its labels from sizeX and
			// sizeY, which CreateTiles sets.
			CreateTiles(json);
			MakeBorder(json);
		}

		private void MakeBorder(JObject stream){
			// Each border entry becomes a label tile with an idle texture and a highlight texture,
			// placed at multiples of its drawn size given by posx and posy.
			foreach (var t in stream.GetArray("border").arrayValues) {
				//Make the new object
				GameObject spriteObject = (GameObject)Instantiate(borderTile);
				
				StrategicMapIndex index = spriteObject.GetComponent<StrategicMapIndex>();
				
				//Set the Parent to the scene root
				spriteObject.transform.parent = anchor.transform;
				
				//Get a sprite
				UITexture tileSprite = spriteObject.GetComponent<UITexture>();
				
				//Find out what the corresponding texture image is, set it
				string path = t.GetValue("imagePath").AsString();
				
				// The literal "none" and an empty path both fall back to defaultTexture.
				if (path.Equals("none") || path.Equals(string.Empty)){
					tilePath = workingDirectory + defaultTexture;
				} else {
					tilePath = workingDirectory + path;
				}
				
				pathObject = new WWW(tilePath);
				// The texture is read only once the file has loaded.
				while (!pathObject.isDone) { }
				
				tileSprite.mainTexture = pathObject.texture;
				index.idleTexture = pathObject.texture;
				
				path = t.GetValue("highlightImagePath").AsString();
				
				if (path.Equals("none") || path.Equals(string.Empty)){
					tilePath = workingDirectory + defaultTexture;
				} else {
					tilePath = workingDirectory + path;
				}
				
				pathObject = new WWW(tilePath);
				while (!pathObject.isDone) { }
				
				index.highlightTexture = pathObject.texture;
				
				// Uses the same square size formula as CreateTiles, computed again for each entry
				// from unchanged inputs.
				width = Mathf.FloorToInt(container.width/(sizeX+1));
				
				height = Mathf.FloorToInt(container.height/(sizeY+2));
				
				if (height > width){
					height = width;
				} else {
					width = height;
				}

				int indexX = t.GetValue("posx").AsInt();
				int indexY = t.GetValue("posy").AsInt();
				
				index.ypos = indexY;
				index.xpos = indexX;
				
				tileSprite.SetDimensions(width, height);
				spriteObject.transform.localPosition = new Vector3(indexX * tileSprite.drawingDimensions.z,indexY * tileSprite.drawingDimensions.y, 0.0f);
				spriteObject.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
				
				// An entry with posy 0 is a column label. Its list position has to equal its
				// column number, because ReplaceHover looks up topIndexes[tile.posx].
				if (indexY == 0){
					topIndexes.Add(index);
				} else {
					sideIndexes.Add(index);
				}
			}

			// Needs at least one row label, because the line is pinned to the last one added.
			bottomLine.topAnchor.target = sideIndexes[sideIndexes.Count - 1].transform;
			bottomLine.bottomAnchor.target = sideIndexes[sideIndexes.Count - 1].transform;
			bottomLine.bottomAnchor.absolute = -6;
			bottomLine.topAnchor.absolute = 1;

		}

		// Create all the tile objects to display on the map and store them in a tilemap.
		private void CreateTiles(JObject stream){
			// The first pass only finds the extent of the grid, so the tile size is known before
			// any tile is made.
			foreach (var t in stream.GetArray("sectors").arrayValues) {
				// For example, posy "c" gives 2; only the first character counts.
				int indexX = t.GetValue("posy").AsString()[0]-(int)'a';//Magic! Converts letters to their correct index!
				int indexY = t.GetValue("posx").AsInt();
				
				// The numeric posx widens sizeX and the letter index widens sizeY; NumRows and
				// NumCols return these two values.
				if (indexY > sizeX){
					sizeX = indexY;
				}
				
				if (indexX > sizeY){
					sizeY = indexX;
				}
			}
			
			// Example: a 900×600 container with sizeX 7 and sizeY 4 gives 900/8, floored to 112,
			// and 600/6 = 100. Both then become 100, the smaller value, so tiles are square.
			width = Mathf.FloorToInt(container.width/(sizeX+1));
			
			height = Mathf.FloorToInt(container.height/(sizeY+2));
			
			if (height > width){
				height = width;
			} else {
				width = height;
			}

			tileArray = new StrategicMapTile[height+1,width+1];

			foreach (var t in stream.GetArray("sectors").arrayValues) {
				//Make the new object
				GameObject tileObject = (GameObject)Instantiate(tile);
				tileObject.transform.parent = anchor.transform;

				StrategicMapTile tileScript = tileObject.GetComponent<StrategicMapTile>();
				int indexX = t.GetValue("posy").AsString()[0]-(int)'a';//Magic! Converts letters to their correct index!
				int indexY = t.GetValue("posx").AsInt();
				// The sector key is the uppercased letter followed by the number, so posy "c" and
				// posx 4 give "C4". Alignment is read from WorldModel with this key.
				string sector = t.GetValue("posy").AsString().ToUpperInvariant() + indexY.ToString();
				string path = t.GetValue("imagePath").AsString();
				
				int alignmentID = TXC.WorldModel.Sectors[sector].alignment;
				
				int typeID = t.GetValue("type").AsInt();
				
				//See if the sector has a levelPath override
				if (t.values.ContainsKey("levelPath")){
					sector = t.GetValue("levelPath").AsString();
				} 
				
				float moveSpeed = t.GetValue("moveSpeed").AsFloat();
				tileScript.hasEnemies = TXC.WorldModel.Sectors[sector].hasEnemies;
				tileArray[indexX, indexY] = tileScript;

				tileScript.status = (StrategicMapTile.Alignment)alignmentID;
				
				// Tiles with a positive moveSpeed start greyed out. MakeSquad clears the greyout
				// on the tile that receives a squad, and hover and click ignore greyed tiles.
				if(moveSpeed > 0){
					tileScript.greyoutSprite.enabled = true;
				}
				
				if (path.Equals("none") || path.Equals(string.Empty)){
					tilePath = workingDirectory + defaultTexture;
				} else {
					tilePath = workingDirectory + path;
				}
				
				pathObject = new WWW(tilePath);
				while (!pathObject.isDone) { }
				
				UITexture tileSprite = tileObject.GetComponent<UITexture>();
				
				tileSprite.mainTexture = pathObject.texture;
				tileSprite.SetDimensions(width, height);
				
				// A center of (w/2, -h/2) with size (w, h) makes the box span rightwards and
				// downwards from the object's origin.
				BoxCollider boxCollider = (BoxCollider)tileObject.collider;
				boxCollider.size = new Vector3(width,height,0.0f);
				boxCollider.center = new Vector3((width/2),-(height/2),0.0f);
				
				// Column number times the drawn width gives x. Rows are shifted one step
				// (indexX+1), which leaves row 0 to the column labels.
				tileObject.transform.localPosition = new Vector3(indexY * tileSprite.drawingDimensions.z,(indexX+1) * tileSprite.drawingDimensions.y, 0.0f);
				tileObject.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
				// center is the tile's midpoint in anchor space; squads are placed there.
				tileScript.center = new Vector3((tileSprite.drawingDimensions.z/2.0f + tileObject.transform.localPosition.x), (tileSprite.drawingDimensions.y/2.0f + tileObject.transform.localPosition.y), 0.0f);
				
				// posx receives the column number and posy receives the letter index.
				tileScript.Initialize(moveSpeed, indexY,indexX,path,sector,alignmentID,typeID, this, strategicLayer);


				
				tiles.Add(tileScript);
			}
		}
		
		/// <summary>
		/// Spawns a squad on a tile at a third of the tile size and links squad and tile through
		/// SetSquad. It becomes the active squad if no squad is selected yet.
		/// </summary>
		public SquadView MakeSquad(StrategicMapTile tile, int squadID){
			//Disable the greyout sprite
			tile.greyoutSprite.enabled = false;
			
			//Make the new object
			GameObject newSquad = (GameObject)Instantiate(squadObject);

			SquadView squadScript = newSquad.GetComponent<SquadView>();

			tile.SetSquad(squadScript);

			squadScript.squadId = squadID;
			
			//Set the Parent
			newSquad.transform.parent = anchor.transform;

			newSquad.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
			
			//Get a sprite
			UISprite tileSprite = newSquad.GetComponent<UISprite>();
			tileSprite.SetDimensions((width/3), (height/3));

			newSquad.transform.localPosition = tile.center;
			
			//Select the first squad
			if (activeSquad == null){
				SelectSquad(squadScript);
			}

			squadScript.SetLayers(strategicLayer, this);

			return squadScript;
		}

		// Manupulate the tile placement on resolution change
		public void RebuildMap () {
			Debug.L("Rebuilding StrategicMap");
			width = Mathf.FloorToInt(container.width/(sizeX+1));
			
			height = Mathf.FloorToInt(container.height/(sizeY+2));
			
			if (height > width){
				height = width;
			}
			else {
				width = height;
			}
			
			foreach (StrategicMapTile t in tiles){
				t.texture.SetDimensions(width, height);
				
				BoxCollider boxCollider = (BoxCollider)t.gameObject.collider;
				boxCollider.size = new Vector3(width,height,0.0f);
				boxCollider.center = new Vector3((width/2),-(height/2),0.0f);
				
				t.transform.localPosition = new Vector3(t.posx * t.texture.drawingDimensions.z,(t.posy+1) * t.texture.drawingDimensions.y, 0.0f);
				t.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
				t.center = new Vector3((t.texture.drawingDimensions.z/2.0f + t.transform.localPosition.x), (t.texture.drawingDimensions.y/2.0f + t.transform.localPosition.y), 0.0f);
				
				if (t.squad != null) {
					// Here squads get squadScaleFactor and the full tile size, unlike the
					// third-size sprite set in MakeSquad.
					t.squad.transform.localScale = squadScaleFactor;
					t.squad.GetComponent<UISprite>().SetDimensions(width, height);
					t.squad.transform.localPosition = t.center;
				}
			}
			
			foreach (StrategicMapIndex index in topIndexes){
				index.uitexture.SetDimensions(width, height);
				index.transform.localPosition = new Vector3(index.xpos * index.uitexture.drawingDimensions.z,index.ypos * index.uitexture.drawingDimensions.y, 0.0f);
				index.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
			}
			
			foreach (StrategicMapIndex index in sideIndexes){
				index.uitexture.SetDimensions(width, height);
				index.transform.localPosition = new Vector3(index.xpos * index.uitexture.drawingDimensions.z,index.ypos * index.uitexture.drawingDimensions.y, 0.0f);
				index.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
			}


			screenwidth = Screen.width;
			screenheight = Screen.height;
		}
		/// <summary>
		/// NumRows reports sizeX (largest posx) and NumCols reports sizeY (largest letter index).
		/// </summary>
		public int NumRows {get {return sizeX;}}
		public int NumCols {get {return sizeY;}}
		
		public void Enable(){
			container.gameObject.SetActive(true);
		}
		
		/// <summary>
		/// Opens the map when it is hidden and closes it when it is shown, but only while
		/// TXC.LevelLoader exists. Opening needs activeSquad to be set, because its tile gets
		/// updated.
		/// </summary>
		public void ToggleStrategicLayer(){
			if(TXC.LevelLoader != null){
				if(!container.gameObject.activeSelf){
					container.gameObject.SetActive(true);

					if (screenwidth != Screen.width || screenheight != Screen.height){
						RebuildMap();
					}
					
					TXI.InputManager.StopUserInput();
					// If the mission is not clear, the active squad's tile and its WorldModel
					// sector are marked hostile with enemies, which blocks moves from that tile.
					// If it is clear, both are marked friendly.
					if (!MissionModel.Instance.SectorClear){
						state = States.enemies;
						activeSquad.tile.hasEnemies = true;
						TXC.WorldModel.Sectors[activeSquad.tile.sector].hasEnemies = true;
						activeSquad.tile.status = StrategicMapTile.Alignment.hostile;
						activeSquad.tile.statusTile.enabled = true;
						
						
					} else {
						state = States.noenemies;
						
						activeSquad.tile.hasEnemies = false;
						TXC.WorldModel.Sectors[activeSquad.tile.sector].hasEnemies = false;
						activeSquad.tile.status = StrategicMapTile.Alignment.friendly;
						activeSquad.tile.statusTile.MakeFriendly();
						activeSquad.tile.statusTile.enabled = true;
					}

					// ignoreEnemies overrides the state only after the tile has been marked, so
					// the marking still happens.
					if (ignoreEnemies){
						state = States.noenemies;
					}
					
				} else if (container.gameObject.activeSelf){
						TXI.InputManager.StartUserInput();
						CloseMap();
				} 
			}
		}

		/// <summary>
		/// When input and mission objects exist, it opens the map the same way as the parameterless
		/// overload. Without them, the map opens in the noenemies state and no tile is marked.
		/// Closing restarts input when an input manager exists.
		/// </summary>
		public void ToggleStrategicLayer(bool onOff){
			if (onOff){
				if(TXI.InputManager != null && MissionModel.Instance != null){
					container.gameObject.SetActive(true);
					
					if (screenwidth != Screen.width || screenheight != Screen.height){
						RebuildMap();
					}
					
					TXI.InputManager.StopUserInput();
					if (!MissionModel.Instance.SectorClear){
						state = States.enemies;
						activeSquad.tile.hasEnemies = true;
						TXC.WorldModel.Sectors[activeSquad.tile.sector].hasEnemies = true;
						activeSquad.tile.status = StrategicMapTile.Alignment.hostile;
						activeSquad.tile.statusTile.enabled = true;
						
						
					} else {
						state = States.noenemies;
						
						activeSquad.tile.hasEnemies = false;
						TXC.WorldModel.Sectors[activeSquad.tile.sector].hasEnemies = false;
						activeSquad.tile.status = StrategicMapTile.Alignment.friendly;
						activeSquad.tile.statusTile.MakeFriendly();
						activeSquad.tile.statusTile.enabled = true;
					}
					
					if (ignoreEnemies){
						state = States.noenemies;
					}
					
				} else {
					container.gameObject.SetActive(true);
					
					if (screenwidth != Screen.width || screenheight != Screen.height){
						RebuildMap();
					}
					
					state = States.noenemies;
				}
			} else {
				if(TXI.InputManager != null){
					TXI.InputManager.StartUserInput();
				}
				
				CloseMap();
			}
		}
		
		
		/// <summary>
		/// Loads the active squad's sector through the loading screen and closes the map when the
		/// level file exists; otherwise it only logs.
		/// </summary>
		public void LoadSector(){
			if (TestForSector(activeSquad.tile.sector)){
				levelLoader.LoadSector(activeSquad.tile.sector);
				CloseMap();
				
			} else {
				Debug.L("Invalid Sector or enemies are present");
			}
		}
		
		/// <summary>
		/// Hides the map; the selection is dropped only when squadAlwaysSelected is false.
		/// </summary>
		public void CloseMap(){
			container.gameObject.SetActive(false);
			
			if (squadAlwaysSelected){
				return;
			}
			
			if (activeSquad != null){
				activeSquad.selectionSprite.enabled = false;
			}
			
			activeSquad = null;
		}
		
		/// <summary>
		/// Moves the selection sprite from the previous squad to this one. The go-to-sector control
		/// is enabled only when the squad is not moving.
		/// </summary>
		public void SelectSquad(SquadView selectedSquad){
			if (activeSquad == null){
				activeSquad = selectedSquad;
				activeSquad.selectionSprite.enabled = true;
			}else {
				activeSquad.selectionSprite.enabled = false;
				activeSquad = selectedSquad;
				activeSquad.selectionSprite.enabled = true;
			}				
			
			if (!selectedSquad.Moving){
				strategicLayer.ToggleGoToSector(true);
			} else {
				strategicLayer.ToggleGoToSector(false);
			}

		}

		/// <summary>
		/// Sends the active squad back to its lastTile through MoveSquad, so the same state check
		/// applies.
		/// </summary>
		public void Flee(){
			MoveSquad(activeSquad.lastTile);
		}
		
		/// <summary>
		/// Acts only in the noenemies state. The squad leaves its old tile first, then is either
		/// placed directly (instantMovement) or given the target through SquadView.Move.
		/// </summary>
		public void MoveSquad(StrategicMapTile squadTile){
			if(state == States.noenemies){
				activeSquad.tile.ClearSquad();
				
				if (instantMovement){
					activeSquad.tile.ClearSquad();
					activeSquad.transform.localPosition = squadTile.center;
					squadTile.SetSquad(activeSquad);
				} else {
					
					

					activeSquad.Move(squadTile);



				}
			}
		}
		
		/// <summary>
		/// Moves any squad to a tile regardless of state or adjacency, and updates the links on
		/// both tiles.
		/// </summary>
		public void TeleportSquad(SquadView squad, StrategicMapTile squadTile){
			
			squad.tile.ClearSquad();
			squad.transform.localPosition = squadTile.center;
			squadTile.SetSquad(squad);
		}
		
		/// <summary>
		/// Only tiles a squad could enter (positive moveSpeed, not greyed out) get the hover frame
		/// and the row and column highlights. Any other tile clears them.
		/// </summary>
		public void ReplaceHover(StrategicMapTile testTile){
			if (testTile.moveSpeed > 0 && !testTile.greyoutSprite.enabled){
				hover.enabled = false;
				
				// Relative values 1/0/0/1 with zero offsets pin each edge to the matching edge of
				// the target, so the frame covers the tile exactly.
				hover.topAnchor.relative = 1.0f;
				hover.bottomAnchor.relative = 0.0f;
				hover.leftAnchor.relative = 0.0f;
				hover.rightAnchor.relative = 1.0f;
				
				hover.topAnchor.absolute = 0;
				hover.bottomAnchor.absolute = 0;
				hover.rightAnchor.absolute = 0;
				hover.leftAnchor.absolute = 0;
				
				hover.topAnchor.target = testTile.transform;
				hover.bottomAnchor.target = testTile.transform;
				hover.rightAnchor.target = testTile.transform;
				hover.leftAnchor.target = testTile.transform;
				
				hover.enabled = true;
				
				topIndexBorder.enabled = false;
				
				topIndexBorder.topAnchor.relative = 1.0f;
				topIndexBorder.bottomAnchor.relative = 0.0f;
				topIndexBorder.leftAnchor.relative = 0.0f;
				topIndexBorder.rightAnchor.relative = 1.0f;
				
				topIndexBorder.topAnchor.absolute = 0;
				topIndexBorder.bottomAnchor.absolute = 0;
				topIndexBorder.rightAnchor.absolute = 0;
				topIndexBorder.leftAnchor.absolute = 0;
				
				// The border reaches up to the label of the tile's column, the one highlighted.
				topIndexBorder.topAnchor.target = topIndexes[testTile.posx].transform;
				topIndexBorder.bottomAnchor.target = testTile.transform;
				topIndexBorder.rightAnchor.target = testTile.transform;
				topIndexBorder.leftAnchor.target = testTile.transform;
				
				topIndexBorder.enabled = true;
				
				topIndexes[testTile.posx].Highlight(true);
				
				sideIndexBorder.enabled = false;
				
				sideIndexBorder.topAnchor.relative = 1.0f;
				sideIndexBorder.bottomAnchor.relative = 0.0f;
				sideIndexBorder.leftAnchor.relative = 0.0f;
				sideIndexBorder.rightAnchor.relative = 1.0f;
				
				sideIndexBorder.topAnchor.absolute = 0;
				sideIndexBorder.bottomAnchor.absolute = 0;
				sideIndexBorder.rightAnchor.absolute = 0;
				sideIndexBorder.leftAnchor.absolute = 0;
				
				sideIndexBorder.topAnchor.target = testTile.transform;
				sideIndexBorder.bottomAnchor.target = testTile.transform;
				sideIndexBorder.rightAnchor.target = testTile.transform;
				// Only the left edge reaches the row label, which stretches the frame from the
				// label across to the tile.
				sideIndexBorder.leftAnchor.target = sideIndexes[testTile.posy].transform;
				
				sideIndexBorder.enabled = true;
				
				sideIndexes[testTile.posy].Highlight(true);
				
				// The new labels are lit first, and the previous ones are switched off only when
				// they differ, so hovering within the same row or column keeps that label lit.
				if (previousSideIndex != null && previousSideIndex != sideIndexes[testTile.posy]){
					previousSideIndex.Highlight(false);
					previousSideIndex = sideIndexes[testTile.posy];
				} else {
					previousSideIndex = sideIndexes[testTile.posy];
				}
				
				
				if (previousTopIndex != null && previousTopIndex != topIndexes[testTile.posx]){
					previousTopIndex.Highlight(false);
					previousTopIndex = topIndexes[testTile.posx];
				} else {
					previousTopIndex = topIndexes[testTile.posx];
				}
			} else {
				// The previous label references are kept, so a later hover still compares against
				// them.
				hover.enabled = false;
				sideIndexBorder.enabled = false;
				topIndexBorder.enabled = false;
				if(previousSideIndex != null){
					previousSideIndex.Highlight(false);
				}
				
				if(previousTopIndex != null){
					previousTopIndex.Highlight(false);
				}
			}
		}
		
	}
}

/*
 * Runs the strategic map UI layer in a Unity scene. It opens and closes the map panels, pushes a
 * paused, slow or fast time setting into the world model every frame, and keeps map tiles in step
 * with the world model's squad, mercenary and sector records. At start it builds one squad box per
 * world-model squad and fills the boxes with the mercenaries in play. Later, StrategicMapDone
 * creates the map squad views and restores the lock, quest and enemy flags on the tiles.
 * ConvertSectorToRowCol turns a sector ID into tile-array indices for the texture, lock, quest and
 * teleport methods. Opening through the no-argument toggle waits until a sector has loaded and Go
 * To Sector is allowed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvteLio.JAF.UI;
using EvteLio.Tx;
using EvteLio.Tx.Entities;
using EvteLio.Tx.View;
using GarroTix.NetworkedCombatSystem;
using EvteLio.Tx.Entities.Units;
using System.Linq;

namespace EvteLio{
	/// <summary>
	/// Start reads a UIPanel from this same GameObject, so the component expects one to be attached
	/// beside it.
	/// </summary>
	public class StrategicLayer : MonoBehaviour {

        //Panel prefabs and game objects
        [SerializeField] OptionsContainer optionsContainer;
        [SerializeField] TopBar topbar;
        [SerializeField] StrategicMap strategicMap;
        [SerializeField] SquadOverview squadOverview;
        [SerializeField] PanesContainer panesContainer;
        [SerializeField] UIPanel panel;
        [SerializeField] LoadingScreen levelLoader;
        [SerializeField] UILabel timeLabel;
        [SerializeField] Rolodex rolodex;
        [SerializeField] UICameraEffects uiCamera;

        //Dictionaries containing references to entities in the Strategic Map
        public Dictionary<int, SquadBox> squadBoxes;
        /// <summary>
        /// Both dictionaries are keyed by world-model squad ID. squadBoxes is filled by Init and
        /// CreateSquad, and squadViews by RegisterSquad and StrategicMapDone. Dictionary.Add throws
        /// if the same ID is added twice.
        /// </summary>
        public Dictionary<int, SquadView> squadViews;

        //private variables
        bool levelLoaded = false;
        public bool Active { get { return isActive; } }
        /// <summary>
        /// Records whether ToggleNoHide last disabled the child colliders, so the next call knows
        /// which way to flip them.
        /// </summary>
        bool inputEnabled = true;
        /// <summary>
        /// Set only through ToggleGoToSector, and read by the no-argument ToggleStrategicLayer as
        /// one of its two gates.
        /// </summary>
        bool canDeploy = true;
        bool isActive = false;

        //ViewScale, neutral element is (1,1,1)
        [SerializeField] Vector3 viewScale = new Vector3(1, 1, 1);

        public Rolodex Rolodex { get { return this.rolodex; } }
        public UICameraEffects UICamera { get { return this.uiCamera; } }

        public bool LevelLoaded {
            get { return levelLoaded; }
        }

        /// <summary>
        /// Set by the first CreateSquad call only. HireFirstMercenary reads it, so it holds 0 until
        /// CreateSquad has run once.
        /// </summary>
        int firstSquadID;
        bool firstSquad = true;

        public PanesContainer panes { get { return this.panesContainer; } }

        /// <summary>
        /// Written by FastTime, SlowTime, PauseTime and SectorHasEnemies. Update reads it every
        /// frame and forwards it to the world model.
        /// </summary>
        public TimeSpeed timeSpeed { get; private set; }

        // Use this for initialization
        void Awake() {
            // Awake runs before any Start, so these dictionaries exist before Init or any
            // CreateSquad call made from a Start method fills them.
            timeSpeed = TimeSpeed.paused;
            squadBoxes = new Dictionary<int, SquadBox>();
            squadViews = new Dictionary<int, SquadView>();
        }

        void Start() {
            // Scales this object's UIPanel. The default (1,1,1) leaves the layout at its authored
            // size.
            GetComponent<UIPanel>().transform.localScale = viewScale;
            // Unlike the assignment in Awake, PauseTime also makes the options container highlight
            // the paused button.
            PauseTime();    
            rolodex.Toggle(false);
            Init();
        }

        void Init() {
            // Keys are copied into a list first. Init then fills squadBoxes in world-model key
            // order.
            List<int> squads = new List<int>(TXC.WorldModel.Squads.Keys);

            foreach(int squadID in squads) {
                SquadBox box = squadOverview.MakeNewSquad(squadID);
                squadBoxes.Add(squadID, box);
            }

            // Each mercenary in play must name a squad that got a box in the loop above; otherwise
            // the squadBoxes indexer throws KeyNotFoundException.
            List<UnitID> units = new List<UnitID>(TXC.WorldModel.MercsInPlay.Keys);
            foreach(UnitID unit in units) {
                squadBoxes[TXC.WorldModel.MercsInPlay[unit].SquadID].InsertMercenary(UnitsLoader.Instance.PlayerUnits[unit]);
            }
        }

        public enum TimeSpeed { paused, slow, fast };

        /// <summary>
        /// isActive, exposed as Active, follows whether the containers were last shown or hidden.
        /// </summary>
        private void ToggleContainers(bool on) {
            if (on) {
                optionsContainer.ToggleOptionsContainer(true);
                squadOverview.Toggle(true);
                panesContainer.Toggle(true);
                strategicMap.ToggleStrategicLayer(true);
                ToggleCRT(true);
                isActive = true;
            } else {
                optionsContainer.ToggleOptionsContainer(false);
                squadOverview.Toggle(false);
                panesContainer.Toggle(false);
                strategicMap.ToggleStrategicLayer(false);
                ToggleCRT(false);
                isActive = false;
            }
        }

        private void TrySaveOnOpen() {
            // Persisted data is saved only during a mission whose sector is clear. Outside a
            // mission, opening the map never saves.
            if (MissionModel.Instance != null && MissionModel.Instance.SectorClear) {
                TXC.SavePersistedData();
            }
        }

        private void ToggleCRT(bool on) {
            if (on) uiCamera.ToggleCRT(true);
            else uiCamera.ToggleCRT(false);
        }

        void ConvertSectorToRowCol(string sectorID, out int row, out int col) {
            // A map with 10 or more rows takes two leading characters, but only the first of them
            // is read below as the row letter.
            int numRowChars = strategicMap.NumRows < 10 ? 1 : 2;
            int numColChars = strategicMap.NumCols < 10 ? 1 : 2;

            string rowString = sectorID.Substring(0, numRowChars);
            // The column text is everything after the row letter, so "C14" gives column 14.
            string colString = sectorID.Substring(1);

            // Worked example: "b7" becomes 'B' - 'A' = 1 for the row and int.Parse("7") = 7 for
            // the column. Non-numeric column text makes int.Parse throw FormatException.
            row = char.ToUpper(rowString[0]) - 'A';
            col = int.Parse(colString);
        }

		//public methods

        public void FastTime() {
            timeSpeed = TimeSpeed.fast;	
            optionsContainer.HighlightActiveTime();
        }

		public void SlowTime() {
            timeSpeed = TimeSpeed.slow;
            optionsContainer.HighlightActiveTime();
        }

		public void PauseTime() {
            timeSpeed = TimeSpeed.paused;	
            optionsContainer.HighlightActiveTime();
        }

        /// <summary> Disable time control if there's hostile enemies on the active sector. </summary>
        public void SectorHasEnemies() {
            // Sets timeSpeed directly rather than calling PauseTime, so the paused button is not
            // re-highlighted here.
            optionsContainer.ToggleTimeOptions(false);
            timeSpeed = TimeSpeed.paused;
        }


        public Texture GetTileTexture(string sectorID) {

            Texture texture = null;

            int row = -1;
            int col = -1;

            ConvertSectorToRowCol(sectorID, out row, out col);

            if (row != -1 && col != -1) {
                // Reads the texture from the tile's UITexture. A sector outside the tile array
                // throws IndexOutOfRangeException.
                texture = strategicMap.tileArray[row, col].gameObject.GetComponent<UITexture>().mainTexture;
            }

            return texture;
        }

        /// <summary> Toggle the Go To Sector button. It also toggles the hostile sector popup with it. </summary>
        /// <param name="on">If true, enables the button.</param>
        public void ToggleGoToSectorWithPopup(bool on) {
            // The hostile-sector popup is shown for the active squad's sector whatever the value
            // of on is.
            TXC.GUIManager.HostileSectorPopupView.Show(strategicMap.activeSquad.tile.sector);
            ToggleGoToSector(on);
        }

        /// <summary> Toggle the Go To Sector button. </summary>
        /// <param name="on">If true, enables the button.</param>
        public void ToggleGoToSector(bool on) {
            // canDeploy and the sector button always change together.
            if (on) {
                canDeploy = true;
                optionsContainer.ToggleSectorButton(true);
            } else {
                canDeploy = false;
                optionsContainer.ToggleSectorButton(false);
            }
        }

		/// <summary>
		/// Does nothing until SetlevelLoaded has run (via LoadSector) and Go To Sector is enabled.
		/// After that, panel.enabled decides whether this call opens or closes the map.
		/// </summary>
		public void ToggleStrategicLayer(){
			//enable the panes
			if(levelLoaded && canDeploy){
				if(panel.enabled){
					ToggleContainers(false);
					panel.enabled = false;
					strategicMap.ToggleStrategicLayer(false);
				}
				else{
					// Save and rebuild happen before the panel is shown, so the map opens with
					// fresh tile data.
					TrySaveOnOpen();
					strategicMap.RebuildMap();
					panel.enabled = true;
					ToggleContainers(true);
					strategicMap.ToggleStrategicLayer(true);
                    // Time controls are usable when the mission's sector is clear or the map
                    // ignores enemies. With no mission, only IgnoreEnemies enables them.
                    if (MissionModel.Instance != null) {
                        if (MissionModel.Instance.SectorClear || strategicMap.IgnoreEnemies) {
                            optionsContainer.ToggleTimeOptions(true);
                        } else {
                            optionsContainer.ToggleTimeOptions(false);
                        }
                    } else if (strategicMap.IgnoreEnemies) {
                        optionsContainer.ToggleTimeOptions(true);
                    } else {
                        optionsContainer.ToggleTimeOptions(false);
                    }
				}
			}
		}

		public void ToggleStrategicLayer(bool on){

			// This overload has no levelLoaded or canDeploy gate. It saves only when the panel was
			// closed before, so repeated opens don't save again.
			if(on){
				//enable the panes
				if(!panel.enabled) {
					TrySaveOnOpen();
				}
				panel.enabled = true;
				ToggleContainers(true);
				// The branch depends on TXC.LevelLoader being present, then applies the same
				// clear-or-ignore rule as the no-argument toggle.
				if (TXC.LevelLoader != null) {
                    if (MissionModel.Instance.SectorClear || strategicMap.IgnoreEnemies) {
                        optionsContainer.ToggleTimeOptions(true);
                    } else {
                        optionsContainer.ToggleTimeOptions(false);
                    }
				} else if (strategicMap.IgnoreEnemies) {
                    optionsContainer.ToggleTimeOptions(true);
                } else {
                    optionsContainer.ToggleTimeOptions(false);
                }
                
            } else {
				//disable the panes
				ToggleContainers(false);
				panel.enabled = false;
			}
		}

		/// <summary>
		/// Event overloads like this one ignore the event data and delegate to the parameterless
		/// version.
		/// </summary>
		public void FleeSector(ForwardEvent evt){
			FleeSector();
		}

		public void FleeSector(){
			// The popup is hidden before fleeing so it does not stay over the map.
			TXC.GUIManager.HostileSectorPopupView.Hide();
			strategicMap.Flee();
		}

        public void HideRolodex() {
            rolodex.gameObject.SetActive(false);
        }

        public void ShowRolodex() {
            rolodex.gameObject.SetActive(true);
        }


		public void LoadSector(ForwardEvent evt){
			LoadSector();
		}

		public void LoadSector(){
			TXC.GUIManager.HostileSectorPopupView.Hide();
			if(MissionModel.Instance!=null){
				ToggleContainers(false);
				panel.enabled = false;
				// During a mission, the sector is reloaded only when the active squad's sector
				// differs from the level already set up, so re-entering the current level skips
				// the load.
				if(!LevelSetup.instance.levelName.Equals(strategicMap.activeSquad.tile.sector))
					strategicMap.LoadSector();
				SetlevelLoaded();
			}
			else {
				panel.enabled = false;
				strategicMap.LoadSector();
                ToggleContainers(false);
                SetlevelLoaded();
            }
		    // Every load path ends with time paused.
		    PauseTime();
        }

		public void ToggleNoHide(){
			// Acts only while the panel is enabled; each call flips all child colliders. Unity's
			// GetComponentsInChildren skips inactive children, so their colliders keep their
			// state.
			if(inputEnabled && panel.enabled){
				foreach(BoxCollider Bc in GetComponentsInChildren<BoxCollider>()){
					Bc.enabled = false;
				}
				inputEnabled = false;
			}
			else if(!inputEnabled && panel.enabled){
				foreach(BoxCollider Bc in GetComponentsInChildren<BoxCollider>()){
					Bc.enabled = true;
				}
				inputEnabled = true;
			}
		}

		public void SetlevelLoaded(){
			levelLoaded = true;
		}

		public void RebuildMap(){
            strategicMap.RebuildMap();
		}

        /// <summary>
        /// Hires the CIA_Agent unit into the squad from the first CreateSquad call, looked up
        /// through the world model.
        /// </summary>
        public void HireFirstMercenary() {
            //hires a character from the rolodex
            HireMercenary(UnitID.CIA_Agent, TXC.WorldModel.Squads[firstSquadID].SquadID);
        }

        public void SectorClear() {
            // The tile flag and the world-model sector flag are kept equal. StrategicMapDone later
            // rebuilds tile.hasEnemies from the world-model copy.
            strategicMap.activeSquad.tile.hasEnemies = false;
            TXC.WorldModel.Sectors[strategicMap.activeSquad.tile.sector].hasEnemies = false;
        }

        public void SectorUnclear() {
            strategicMap.activeSquad.tile.hasEnemies = true;
            TXC.WorldModel.Sectors[strategicMap.activeSquad.tile.sector].hasEnemies = true;
        }

        public void DisbandSquad() {

        }

        public int CreateSquad() {
            Debug.L("heja");
            // The world model adds the squad at sector "C14" and returns its ID. A squad box is
            // then made under that same ID.
            int squadID = TXC.WorldModel.AddSquad("C14");
            SquadBox sb = squadOverview.MakeNewSquad(squadID);
            squadBoxes.Add(squadID, sb);
            if (firstSquad) {
                firstSquadID = squadID;
                firstSquad = false;
            }
            return squadID;
        }

        public void RegisterSquad(SquadView squad, string location) {
            int squadID = CreateSquad();

            // Links the given view to the new ID both in squadViews and on the view itself, so
            // later lookups by squadId reach this entry.
            squadViews.Add(squadID, squad);

            squad.squadId = squadID;

        }

        public void HireMercenary(ForwardEvent evt) {
            //hires a character from the rolodex
            HireMercenary(this.rolodex.selectedUnit.UnitID, this.rolodex.selectedSquad.squadId, evt.parameter != "false");
			rolodex.Toggle(false);
        }

        /// <summary> Method to spawn a mercenary into the squad selected in rolodex, and the world model. </summary>
        /// <param name="unit">The unit to spawn.</param>
        /// <param name="squadID">The squad to insert the unit into.</param>
        /// <param name="withGear">False hires at the plain price (the hire button's parameter "false").</param>
        public void HireMercenary(UnitID unit, int squadID, bool withGear = true) {
            // The squad box is filled before the world model records the hire. An unknown squadID
            // throws at this line before the world model is touched.
            squadBoxes[squadID].InsertMercenary(UnitsLoader.Instance.PlayerUnits[unit]);
            TXC.WorldModel.AddMercenary(unit, squadID, withGear);
        }




        /// <summary>
        /// The event sender must be a SquadMercenary, or the cast throws InvalidCastException. The
        /// world model drops the unit before its box entry is released.
        /// </summary>
        public void ReleaseMercenary(ForwardEvent evt) {
            //We got the information on which unit and where it is
            SquadMercenary t = (SquadMercenary)evt.sender;
            ReleaseMercenary(t.playerUnit, TXC.WorldModel.Squads[t.Squadbox.squadId]);
            TXC.WorldModel.RemoveMercenary(t.playerUnit.UnitID, t.Squadbox.squadId);
            t.Squadbox.ReleaseMercenary(t);
        }

        public void ReleaseMercenary(PlayerUnit unit, Squad squad) {

        }

        public void UpdateSquadLocation() {
        }

        public void MoveMercenaryToSquad() {
            //The event is now entirely self-contained, this is redundant
			
        }

        public void ChangeSquadLocation() {

        }

        public void SelectSquad(SquadView squad) {

        }

        public void LockSector(string sectorID) {
            int row;
            int col;

            ConvertSectorToRowCol(sectorID, out row, out col);

            // SectorLocks is copied from the sprite state just set. StrategicMapDone reads
            // SectorLocks to restore the greyout on each tile.
            strategicMap.tileArray[row, col].greyoutSprite.enabled = true;
            TXC.WorldModel.Sectors[sectorID].locked = true;
            TXC.WorldModel.SectorLocks[sectorID] = strategicMap.tileArray[row, col].greyoutSprite.enabled;
        }

        public void UnlockSector(string sectorID) {
            int row;
            int col;

            ConvertSectorToRowCol(sectorID, out row, out col);

            // Mirrors LockSector: the sprite, the locked flag and the SectorLocks entry are all
            // cleared together.
            strategicMap.tileArray[row, col].greyoutSprite.enabled = false;
            TXC.WorldModel.Sectors[sectorID].locked = false;
            TXC.WorldModel.SectorLocks[sectorID] = strategicMap.tileArray[row, col].greyoutSprite.enabled;
        }

        public void AddQuestIconToSector(string sectorID) {
            int row;
            int col;

            ConvertSectorToRowCol(sectorID, out row, out col);

            StrategicMapTile sector = strategicMap.tileArray[row, col];
            // The quest flag in the world model and the tile's quest icon are set together, so
            // StrategicMapDone can restore the icon from activeQuest.
            TXC.WorldModel.Sectors[sectorID].activeQuest = true;
            sector.questIndicator.enabled = true;
        }

        public void RemoveQuestIconToSector(string sectorID) {
            int row;
            int col;

            ConvertSectorToRowCol(sectorID, out row, out col);
            StrategicMapTile sector = strategicMap.tileArray[row, col];
            TXC.WorldModel.Sectors[sectorID].activeQuest = false;
            // Clears both the flag and the icon, matching AddQuestIconToSector.
            sector.questIndicator.enabled = false;
        }

        public void TeleportSquadToSector(int squadID, string sectorID) {
            SquadView activeSquad = strategicMap.activeSquad;
            int row;
            int col;

            ConvertSectorToRowCol(sectorID, out row, out col);

            StrategicMapTile destination = strategicMap.tileArray[row, col];
            // Moves the map's current active squad to the tile resolved from sectorID.
            strategicMap.TeleportSquad(activeSquad, destination);
        }

        public int NumMercsInSquad(int squadID) {
            SquadView activeSquad = strategicMap.activeSquad;
            // Returns -1 when no SquadBox is kept under squadID.
            if (squadBoxes.ContainsKey(squadID)) {
                // Reads the count from the squad box rather than from the world model.
                return squadBoxes[squadID].NumMercenaries;
            }
            return -1;
        }

        /// <summary> Creates SquadViews for existing squads coming from the WorldModel. </summary>
        public void StrategicMapDone() {
            // Each world-model squad gets a view on the tile named by its TileLocation.
            // squadViews.Add throws if an ID was already registered, for example by RegisterSquad
            // or an earlier call.
            List<int> squads = new List<int>(TXC.WorldModel.Squads.Keys);

            foreach (int squadID in squads) {
                int col;
                int row;
                this.ConvertSectorToRowCol(TXC.WorldModel.Squads[squadID].TileLocation, out row, out col);
                SquadView squad = strategicMap.MakeSquad(strategicMap.tileArray[row, col], squadID);
                squadViews.Add(squadID, squad);
            }

            //initialise the tiles, quest locations and locked squads
            foreach (StrategicMapTile tile in strategicMap.tiles) {
                // Restores the greyout, quest icon and enemy flag of every tile from the world
                // model, which LockSector, AddQuestIconToSector and SectorClear keep current.
                tile.greyoutSprite.enabled = TXC.WorldModel.SectorLocks[tile.sector];
                tile.questIndicator.enabled = TXC.WorldModel.Sectors[tile.sector].activeQuest;
                tile.hasEnemies = TXC.WorldModel.Sectors[tile.sector].hasEnemies;
            }
        }

        // Update is called once per frame
        void Update() {
            // Runs every frame, so the world model's time rate always follows timeSpeed.
            switch (this.timeSpeed) {
                case TimeSpeed.fast:
                    // Fast is granted outside a mission, or in a mission whose sector is clear or
                    // whose enemies are ignored. A mission sector with live enemies runs at slow
                    // speed instead.
                    if (MissionModel.Instance == null) {
                        TXC.WorldModel.FastTime();
                    } else if (MissionModel.Instance != null) {
                        if (MissionModel.Instance.SectorClear || strategicMap.IgnoreEnemies) {
                            TXC.WorldModel.FastTime();
                        } else {
                            TXC.WorldModel.SlowTime();
                        }
                    } else {
                        TXC.WorldModel.SlowTime();
                    }
                    break;
                case TimeSpeed.slow:
                    TXC.WorldModel.SlowTime();
                    break;
                case TimeSpeed.paused:
                    TXC.WorldModel.PauseTime();
                    break;
                default:
                    break;
            }
            // The label joins the game time's "dd" format and its short time string, then
            // upper-cases the whole text.
            timeLabel.text = ("Time: Day " + TXC.WorldModel.GameTime.ToString("dd") + " / " + TXC.WorldModel.GameTime.ToShortTimeString()).ToUpper();
        }
	}
}

using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Commands.Messages;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.GameLogic;
using EvteLio.Tx.Serialization;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model;
using GarroTix.NetworkedCombatSystem.Model.Phases;
using EvteLio.Tx.View;
using UnityEngine;
using Object = UnityEngine.Object;
using EventType = EvteLio.Tx.GameLogic.EventType;

namespace EvteLio.Tx.Entities
{
	[Serializable]
	public class MissionModel : GameModel, ISerializable
	{
		#region Fields
		private IModelPhase phase;
		private bool revoked = false;
		private int turnsWithoutVisibleEnemies;
		private float gameDuration = 0;

		public EventHandler<ModelPhaseEventArgs> OnModelPhaseChanged;

		// This value is changed on server side and broadcasted on client side.
		private bool sectorClear = false;
		private bool sectorClearProcessed = false;
		private bool sectorClearCheckEnabled = false;

		[NonSerialized]
		private bool debugMode;

		[CustomSerializedAttribute]
		private List<string> gameLog = new List<string>();

		private GameCheats cheats = new GameCheats();

		#endregion

		#region Properties
		public GameType CurrentGameType { get; private set; }

		public GameDifficulty CurrentGameDifficulty { get; private set; }

		/// <summary>
		/// Gives the base turn controller as a JAFTurnController, or null when it is of another
		/// type.
		/// </summary>
		public new static JAFTurnController TurnController
		{
			get
			{
				return TXI.TurnController as JAFTurnController;
			}
		}

		/// <summary>
		/// A revoked model means that the game has ended (or a battle has ended) and no required data should be close
		/// as it could be used by some components (ex. BattleSummaryPanel).
		/// </summary>
		public bool Revoked
		{
			get
			{
				return revoked;
			}
		}

		public bool DebugMode
		{
			get
			{
				return debugMode;
			}
			set
			{
				debugMode = value;
			}
		}

		/// <summary>
		/// Info event happening in a game (ex. about hits taken by a units) that are displayed in 
		/// a battle summary panel.
		/// </summary>
		public List<string> GameLog
		{
			get
			{
				return gameLog;
			}
		}

		public bool UnitsPlaced
		{
			get
			{
				return true;
			}
		}

		public IModelPhase Phase
		{
			get
			{
				return phase;
			}
		}

		public float GameDuration
		{
			get
			{
				return gameDuration;
			}
			set
			{
				gameDuration = value;
			}
		}

		/// <summary>
		/// Allow players to cheat, i.e. using these options game creator can enable/disable
		/// unit LOS check, control everybody or do win or lose.
		/// </summary>
		public GameCheats Cheats
		{
			get
			{
				return cheats;
			}
		}

		public bool SectorClear
		{
			get
			{
				return sectorClear;
			}
		}

		public bool SectorClearCheckEnabled
		{
			get
			{
				return sectorClearCheckEnabled;
			}
			set
			{
				sectorClearCheckEnabled = value;
			}
		}

		public bool SectorClearProcessed
		{
			get
			{
				return sectorClearProcessed;
			}
			set
			{
				sectorClearProcessed = value;
			}
		}

		public int TurnsWithoutVisibleEnemies
		{
			get
			{
				return turnsWithoutVisibleEnemies;
			}
			set
			{
				turnsWithoutVisibleEnemies = value;
			}
		}

		#endregion


		public MissionModel() : base()
		{ }

		protected MissionModel(SerializationInfo info, StreamingContext context) : base(info, context)
		{ }

		public static MissionModel Instance
		{
			get
			{
				// Null when the current game model is not a MissionModel.
				return GameModel.Instance as MissionModel;
			}
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		protected override TileData NewTileData(int tileId)
		{
			var td = new JAFTileData(tileId);
			return td;
		}


		/// <summary>
		/// Initialize model using level file name as a reference.
		/// As of now, we assume that level file describes grid structue: tiles with their properties and individual tile description.
		/// Level file might also describe level features described by something called units (ammo cache, motorbike etc).
		/// </summary>
		/// <param name="levelFilename"></param>
		public void Init(string levelFilename, GameType gameType, GameDifficulty gameDifficulty)
		{
			Debug.Log(DebugLevel.Information, "Called model Init for level: " + levelFilename + "; Game type: " + gameType  + "; Game difficulty: " + gameDifficulty);

			CurrentGameType = gameType;
			CurrentGameDifficulty = gameDifficulty;

			levelName = levelFilename;

			// Single and P2P games run as a mission combat; every other game type counts as
			// multiplayer.
			if (CurrentGameType == GameType.Single || CurrentGameType == GameType.P2P)
			{
				combatType = CombatTypes.Mission;
			}
			else
			{
				combatType = CombatTypes.Multiplayer;
			}

			Debug.Log(DebugLevel.Information, "Game data is initialized");

			// The order matters. The grid must exist before level objects are attached to its
			// tiles, teams must exist before units are spawned for their players, and the turn
			// controller starts only after every unit has been placed.
			LoadLevel();
			LoadLevelObjects();
			LoadInitialData();
			InitState();

			Debug.Log(DebugLevel.Information, "Model is initialized");
		}

		public JAFUnit AddGameUnit(Player pl, UnitID shid, string name, string prefab, string uniqueId, MercData mercData)
		{
			var item = new JAFUnit(shid);

			item.OwnerId = pl.Id;
			item.UniqueId = uniqueId;
			// Only blue units are expected to carry a unique id, so an empty id is logged for blue
			// units only.
			if (item.UniqueId == string.Empty && pl.Faction == UnitFaction.BLUE)
			{
				Debug.LW("Adding unit with empty unique id: " + shid); // No worries as the ID has not been initialized
			}

			if (pl.Faction == UnitFaction.BLUE)
			{
				// For blue units the name passed in is ignored, and the player-unit name is used.
				item.Name = item.GetPlayerUnit().Name;
			}
			else if (pl.Faction == UnitFaction.RED)
			{
				item.Name = "Red Bastard";
			}
			else
			{
				item.Name = name;
			}

			// An empty prefab string keeps the unit's default prefab.
			if (prefab != string.Empty)
			{
				item.Prefab = prefab;
			}
			
			item.Controller = pl.Controller;
			item.Faction = pl.Faction;
			item.BlipId = -1;

			// The container is initialized and the unit registered before ResetIAP. Hp from
			// mercData is applied last, so it overrides whatever life the reset or container set.
			item.InitContainer(mercData);
			AddUnit(uniqueId, item);
			item.ResetIAP(nextTurn: false);
			if (mercData != null)
			{
				item.Life = mercData.Hp;
			}
			
			// Random NPCs replace any given name with a generated one, and keep the response so it
			// can be used later.
			if (item.UnitSpecID == UnitID.Npc_Random)
			{
				RandomNameResponse RandomNPC = TXC.RandomNameResponseManager.GetRandomNPC();
				item.Name = RandomNPC.Name;
				item.NameResponse = RandomNPC;
			}

			return item;
		}


		private void LoadInitialData()
		{
			Debug.Log(DebugLevel.Information, "Loading initial data.");

            LoadTeams();
            
			bool unitsSpawned = SpawnUnits();
			
			if (!unitsSpawned)
			{
				AddTestGreenUnits();  // debug classes
            }
			
			// Triggers are attached after units are placed, and only OnZoneEnter triggers are
			// added, to each tile they list. Other event types are not attached to tiles here.
			IntializeTriggers();
        }

		/// <summary>
		/// Spawns hidden units.
		/// </summary>
		private bool SpawnUnits()
		{
			// When no SpawnAsset exists in the scene, this returns false and LoadInitialData falls
			// back to the fixed test units.
			Object[] spawnPoints = UnityEngine.Object.FindObjectsOfType(typeof(SpawnAsset));
			if (spawnPoints.Length == 0)
			{
				Debug.LW("No spawn assets found");
				return false;
			}

			int merc1OfSection = 0;
			List<UnitID> spawnMercsIds = new List<UnitID>(TXC.WorldModel.MercsInPlay.Keys);
			foreach (SpawnAsset spawnAsset in spawnPoints)
			{
				// Every spawn point reads only its first block entry; a spawn asset with an empty
				// tileData array throws here.
				var tile = GetTile((int)spawnAsset.tileData[0].globalPositionInTileUnits.x,
								   (int)spawnAsset.tileData[0].globalPositionInTileUnits.z);
				Player player = TXI.PlayerManager.GetPlayerByFaction(spawnAsset.faction);

				string name;
				UnitID soldierId;
				if (spawnAsset.faction == UnitFaction.NI)
				{
					// NPCs are always assigned to the player with id 2, which is the NPC player
					// created in LoadTeams, whatever player the faction lookup above returned.
					Player playerNPC = TXI.PlayerManager.GetPlayerById(2);
					name = spawnAsset.npcName;
					soldierId = ParseUnitID(spawnAsset.unitID);
					// An npc unitID that fails to parse gives UnitID.None, and that spawn point is
					// skipped; ParseUnitID has already logged the error.
					if (soldierId == UnitID.None)  continue;
					
					// Unique ids are built from the tile id, for example "unit_npc_4031", so two
					// spawn points on the same tile would give two units the same unique id.
					var unit = AddGameUnit(playerNPC, soldierId, name, string.Empty, "unit_npc_" + tile.Id, null);
					tile.PoseUnit(unit);

					if (spawnAsset.randomDirection)
					{
						unit.Direction = DirectionHelper.RandomDirection;
						Debug.Log(DebugLevel.Trivial, "!!!!!!!! ");
					}
					else
					{
						unit.Direction = DirectionHelper
								.GetDirectionFromWorldspaceRotation(spawnAsset.transform.eulerAngles.y);
					}
					unit.OnClickTriggers = spawnAsset.onClickTriggers;
				}
				else if (spawnAsset.faction == UnitFaction.BLUE)
				{
					// The blue counter grows once per blue spawn point, even when the slot is
					// skipped further down, so the Nth blue spawn point always maps to the Nth
					// merc in MercsInPlay order. When there are more points than mercs, the extra
					// points get UnitID.None and stay empty.
					soldierId = GetFaction1Mercenary(spawnMercsIds, merc1OfSection++);
					if (soldierId == UnitID.None) continue;

					MercData mercData = TXC.WorldModel.MercsInPlay[soldierId];

					// A dead merc still uses up its slot, so its spawn point stays empty and the
					// next merc does not shift into it.
					if (!mercData.IsAlive) continue;
					var unit = AddGameUnit(player, soldierId, String.Empty, String.Empty, "unit_" + spawnAsset.faction + "_" + tile.Id, mercData);
					tile.PoseUnit(unit);

					if (spawnAsset.randomDirection)
					{
						unit.Direction = DirectionHelper.RandomDirection;
					}
					else
					{
						unit.Direction = DirectionHelper
									.GetDirectionFromWorldspaceRotation(spawnAsset.transform.eulerAngles.y);
					}
				}
				else  // Red
				{
					var unit = AddGameUnit(player, UnitID.Red_Soldier, "Red evil guy", String.Empty,
					                       "unit_" + spawnAsset.faction + "_" + tile.Id, null);
					tile.PoseUnit(unit);

					if (spawnAsset.randomDirection)
					{
						unit.Direction = DirectionHelper.RandomDirection;
					}
					else
					{
						unit.Direction = DirectionHelper
								.GetDirectionFromWorldspaceRotation(spawnAsset.transform.eulerAngles.y);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Initialize(create) triggers and add them to the right tiles
		/// </summary>
		private void IntializeTriggers()
		{
			TriggerView[] triggersViewsParents = Object.FindObjectsOfType<TriggerView>();

			foreach (var triggerView in triggersViewsParents)
			{
				if (triggerView.trigger.eventType == EventType.OnZoneEnter)
				{
					foreach (var tilePosition in triggerView.tilePositions)
					{
						var tilemodel = TXC.GameModel.GetTile(tilePosition.x, tilePosition.z);
						tilemodel.OnEnterTriggers.Add(triggerView.trigger);
					}
				}
			}

		}

		private UnitID GetFaction1Mercenary(List<UnitID> spawnMercsIds, int num)
		{
			// num is zero-based; any index at or past the end of the list gives UnitID.None
			// instead of throwing.
			if (num < spawnMercsIds.Count)
			{
				return spawnMercsIds[num];
			}
			else
			{
				return UnitID.None;
			}
		}

		private UnitID ParseUnitID(string id)
		{
			try
			{
				// Enum.Parse is case-sensitive and throws on null, empty or unknown names; every
				// such failure comes back as UnitID.None.
				return (UnitID)Enum.Parse(typeof(UnitID), id);
			}
			catch (Exception e)
			{
				Debug.LogError("Error parsing UnitID: [" + id + "]; Be sure the ID matches the list in UnitID.cs. Inner exception: " + e.Message + " "
				               + e.StackTrace);
				return UnitID.None;
			}
		}

		private void AddTestGreenUnits()
		{
			var player1 = TXI.PlayerManager.GetPlayerByFaction(UnitFaction.BLUE);

			var unit1 = AddGameUnit(player1, UnitID.Rudy_Roberts, String.Empty, String.Empty, "unit_1", null);
			var unit1SelectedTile = GetTile(4031);
			unit1SelectedTile.PoseUnit(unit1);
			unit1.Direction = UnitDirections.E;
			var unit2 = AddGameUnit(player1, UnitID.Robert_Sullivan, String.Empty, String.Empty, "unit_2", null);
			var unit3 = AddGameUnit(player1, UnitID.Ice_Williams, String.Empty, String.Empty, "unit_3", null);
			var unit2SelectedTile = GetTile(4238);
			var unit3SelectedTile = GetTile(4239);
			unit2SelectedTile.PoseUnit(unit2);
			unit2.Direction = UnitDirections.W;
			unit3SelectedTile.PoseUnit(unit3);
			unit3.Direction = UnitDirections.N;
		}

		private void AddTestRedUnits()
		{
			var player = TXI.PlayerManager.GetPlayerByFaction(UnitFaction.RED);

			var unit1 = AddGameUnit(player, UnitID.Red_Soldier, String.Empty, String.Empty, "redunit_1", null);
			var unit1SelectedTile = GetTile(4820);
			unit1SelectedTile.PoseUnit(unit1);
			unit1.Direction = UnitDirections.E;

			var unit2 = AddGameUnit(player, UnitID.Red_Soldier, String.Empty, String.Empty, "redunit_2", null);
			var unit3 = AddGameUnit(player, UnitID.Red_Soldier, String.Empty, String.Empty, "redunit_3", null);
			var unit2SelectedTile = GetTile(4720);
			var unit3SelectedTile = GetTile(4619);

			unit2SelectedTile.PoseUnit(unit2);
			unit2.Direction = UnitDirections.W;
			unit3SelectedTile.PoseUnit(unit3);
			unit3.Direction = UnitDirections.N;
		}

		/// <summary>
		/// Initialize state and turn controller.
		/// </summary>
		private void InitState()
		{
			State = CombatState.active;
			Debug.Log(DebugLevel.Information, "Initializing turn controller.");
			// Blue always takes the first turn.
			TurnController.Start(TXI.PlayerManager.GetPlayerByFaction(UnitFaction.BLUE));

			SetPhase(new GamePhase());
		}
        /// <summary>
        /// Initialize playerlist.
        /// </summary>
        private void LoadTeams()
		{
			Debug.Log(DebugLevel.Information, "Loading teams.");

			var playerList = new List<Player>();
				// Player ids 0, 1 and 2 are fixed, and SpawnUnits depends on the NPC player having
				// id 2.
				var player1 = new Player(0, "Soldiers", UnitFaction.BLUE, UnitControllerType.Network, "soldier", string.Empty);
				
				playerList.Add(player1);
				var player2 = new Player(1, "Enemies", UnitFaction.RED,
				    CurrentGameType == GameType.Single ? UnitControllerType.AI : UnitControllerType.Network, "enemy", string.Empty);
				playerList.Add(player2);
				var playerNPC = new Player(2, "NPC", UnitFaction.NI, UnitControllerType.LOCAL, "npc", string.Empty);
				playerList.Add(playerNPC);

				TXI.PlayerManager.SetPlayers(playerList);
		}

		/// <summary>
		/// Initialize grid and its tiles
		/// </summary>
		private void LoadLevel()
		{
			Debug.Log(DebugLevel.Information, "Loading level and mission control data.");

			var setup = LevelSetup.instance;

			int gridWidthMeters = setup.playingAreaWidth;
			int gridDepthMeters = setup.playingAreaDepth;


			Grid = new GridModel();
			// The grid is sized from the playing area in meters. Grid.M and Grid.N later bound the
			// valid tile coordinates.
			Grid.Init(gridWidthMeters, gridDepthMeters, typeof(JAFTileModel));

			TXI.RegisterEntity("Grid", grid);

			Debug.Log(DebugLevel.Information, "Grid initialized.");
			return;
		}

		protected override void OnUnregister()
		{
			if (grid != null) TXI.UnregisterEntity(grid);
		}


		/// <summary>
		/// Prepares already loaded tiles by attaching them requested assets.
		/// </summary>
		private void LoadLevelObjects()
		{
			AssetView[] tileObjects = Object.FindObjectsOfType<AssetView>();

			foreach (var tileObject in tileObjects)
			{
				foreach (BlockData blockData in tileObject.tileData)
				{
					// Something sent the tile out of the battle field bounds, so we do not lad it. Something like X = 401
					if (blockData.globalPositionInTileUnits.x < 0 ||
					    blockData.globalPositionInTileUnits.x >= Grid.M ||
					    blockData.globalPositionInTileUnits.z < 0 ||
					    blockData.globalPositionInTileUnits.z >= Grid.N)
					{
					}
					else
					{
						var tmodel = GetTile((int) blockData.globalPositionInTileUnits.x,
							(int) blockData.globalPositionInTileUnits.z);
						tmodel.LoadBlockData(tileObject, blockData);
					}
				}
			}

			//all the level objects are loaded, now everything is initialized as default play
			foreach (JAFTileModel tilemodel in Grid.Tiles)
			{
				tilemodel.CalculateStanceLevels();
			}
		}

		/// <summary>
		/// All the messages from clients are parsed here.
		/// </summary>
		/// <param name="message"></param>
		protected override void ProcessMessage(ClientMessage message)
		{
			TXC.EventManager.ProcessMessage(this, message);
		}

		public void SetPhase(IModelPhase phase)
		{
			Debug.LW("Setting model phase: " + phase);

			// The phase is stored before listeners are notified, so handlers that read Phase see
			// the new value.
			this.phase = phase;

			if (OnModelPhaseChanged != null)
			{
				OnModelPhaseChanged(this, new ModelPhaseEventArgs(phase));
			}
		}

		public bool IsPhase<T> () where T : IModelPhase
		{
			return phase is T;
		}


		public T GetPhase<T>() where T: class, IModelPhase
		{
			return phase as T;
		}

		public new JAFTileModel GetTile(int tileId)
		{
			// Returns null for a tile that is not a JAFTileModel.
			return base.GetTile(tileId) as JAFTileModel;
		}

		public JAFTileModel GetTile(int i, int j)
		{
			return base.GetTile(i, j) as JAFTileModel;
		}

		public new JAFUnit GetUnit(int id)
		{
			return base.GetUnit(id) as JAFUnit;
		}

		public JAFUnit GetUnitByUniqueId(string id)
		{
			// A linear scan that returns the first match, or null when nothing matches. Duplicate
			// ids return the earliest one added.
			foreach (JAFUnit u in Units)
				if (u.UniqueId == id)
					return u;
			return null;
		}

		public JAFUnit GetUnitByClass(UnitClassID classID)
		{
			foreach (JAFUnit u in Units)
				if (u.ClassID == classID)
					return u;
			return null;
		}

		public JAFUnit GetUnitBySHID(UnitID id)
		{
			foreach (JAFUnit u in Units)
				if (u.UnitSpecID == id)
					return u;
			return null;
		}


		/// <summary>
		/// Returns all the units assigned to a player.
		/// </summary>
		/// <param name="pl"></param>
		/// <returns></returns>
		public System.Collections.ArrayList GetGameUnitsByPlayer(Player pl)
		{
			var res = new System.Collections.ArrayList();

			foreach (JAFUnit u in Units)
			{
				if (u.OwnerId == pl.Id)
				{
					// Object units are left out, so the result holds only real combatants owned by
					// the player.
					if (u.ObjectUnit) //This need to look away from empty mercs and objects in container tiles 
						continue;

					res.Add(u);
				}
			}

			return res;
		}


		/// <summary>
		/// Returns all the alive units assigned to a player.
		/// </summary>
		/// <param name="pl"></param>
		/// <returns></returns>
		public System.Collections.ArrayList GetGameAliveUnitsByPlayer(Player pl)
		{
			var res = new System.Collections.ArrayList();

			foreach (JAFUnit u in Units)
			{
				if (u.OwnerId != pl.Id) continue;
				if (u.ObjectUnit) continue;     
				if (u.IsDead()) continue;
				res.Add(u);
			}

			return res;
		}
		
		public List<JAFUnit> GetAllAliveUnitsOnBoard()
		{
			List<JAFUnit> retUnits = new List<JAFUnit>();
			foreach (JAFUnit u in Units)
			{               
				if (u.IsDead()) continue;   
				// Free units are skipped, so only contained units are returned.
				if (u.IsFree()) continue;  // not contained
				retUnits.Add(u);
			}
			return retUnits;
		}

		public List<JAFUnit> GetAllAliveNPCOnBoard()
		{
			List<JAFUnit> retUnits = new List<JAFUnit>();
			foreach (JAFUnit u in Units)
			{               
				if (u.IsDead()) continue;   
				if (u.IsFree()) continue;   // not contained
				if (u.Faction != UnitFaction.NI) continue;
				if (u.ClassID != UnitClassID.NPC) continue;
				retUnits.Add(u);
			}
			return retUnits;
		}

		/// <summary>
		/// Resets the multiple selection flag of all the JAFUnits.
		/// </summary>
		public void ResetMultipleSelectedUnits()
		{
			foreach (JAFUnit u in Units)
				u.MultipleSelected = false;
		}

		public void CheckSectorClear()
		{
			// The clear state only ever becomes true here. Once it is set, this check does nothing
			// until SetSectorNotClear resets it.
			if (!sectorClearCheckEnabled) return;  // not prepeared for the final mission now
			if (sectorClear) return;  // already clear

			// The count covers all living red units and ignores line of sight.
			if (this.GetAliveUnitsForFaction(UnitFaction.RED).Count == 0)
			{
				Debug.LW("Set sector clear");
				// We think that sector is clear only if all the enemies have been killed or captured.
				// LOS check is ignored here, because no visible enemies means that all the enemies are surrended.
				sectorClear = true;
			}
		}

		public void SetSectorClearSilently()
		{
			// Marks the sector as already processed, so the clear is not handled again, and
			// refreshes the GUI at once.
			sectorClear = true;
			sectorClearProcessed = true;
			TXC.GUIManager.StrategicLayer.SectorClear();
			TXC.GUIManager.ToolsPanel.ToolsButtons.UpdateSectorClear();
		}

		public void SetSectorNotClear()
		{
			sectorClear = false;
			sectorClearProcessed = false;
			TXC.GUIManager.StrategicLayer.SectorUnclear();
			TXC.GUIManager.ToolsPanel.ToolsButtons.UpdateSectorClear();
		}

		public void CheckFinish()
		{
			// Game over is not checked while no red units are alive; that case is left to the
			// sector-clear flow.
			if (this.GetAliveUnitsForFaction(UnitFaction.RED).Count == 0) 
			{
				return;
			}

			CheckGameOver();
		}

		public override void BeforeCommand(Command command, Entity entity)
		{
			ResetSustainedFireBeforeCommand(command);
			// If this is a move unit command or a multiple mode select command, then multiple selected units are kept active
			if (!(command is MoveUnitCommand) && !((command is SelectUnitCommand) && (command as SelectUnitCommand).MultipleMode))
			{
                
				ResetMultipleSelectedUnits();
            }
		}

		/// <summary>
		/// Reset sustain fire if any command but a SelectUnitCommand or a AttackCommand targeting
		/// something else, than the sustained enemy <b>have</b> been issued for the acting unit.
		/// </summary>
		/// <param name="command"></param>
		private void ResetSustainedFireBeforeCommand(Command command)
		{
			// Omit select unit command, so user can select other units without losing sustained
			// fire (for instance for the designator).
			if (command is SelectUnitCommand)
			{
				return;
			}

			// Only process the commands that have been issued by an unit.
			var unit = command.GetEntity<JAFUnit>();
			if (unit == null)
			{
				return;
			}

			// Omit attacking sustained enemy so it does not break the sustain.
			var attackCommand = command as AttackCommand;
			// Only an attack on the same sustained enemy keeps sustained fire; an attack on any
			// other target resets it.
			if (attackCommand != null && attackCommand.Target == unit.SustainedEnemy)
			{
				return;
			}

			// In the other case, reset the sustained enemy.
			unit.SustainedEnemy = null;
		}

		public bool UnitsHaveEnemiesInLos(UnitFaction faction)
		{
			// Returns as soon as one living unit of the faction has spotted an enemy, and false
			// when the faction has no living units.
			foreach (JAFUnit unit in GetAliveUnitsForFaction(faction))
			{
				if (unit.HasSpottedEnemyInLoS())
				{
					return true;
				}
			}

			return false;
		}
	}
}

/*
 * Turns game objects into Lua local declarations and runs script with them in scope. NPC clicks
 * and tile entries build a locals string and hand it to each trigger's Activate. Dialog conditions
 * and effects put the same kind of locals in front of script text passed to LuaManager.
 * InitWrappers registers the game's Lua libraries by name in LuaManager's single Lua state.
 */
using UnityEngine;

using UniLua;
using EvteLio.Tx.GameMemory;
using EvteLio.Tx.Dialog;
using EvteLio.Tx.Quest;
using EvteLio.Tx.Story;
using EvteLio.Tx.Notification;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Entities.Grid;

namespace EvteLio.Lua
{
	/// <summary>
	/// JA lua handler, that is responsible for all the work with the 
	/// script data (lua).
	/// </summary>
	public class GameLuaHandler
	{
		public GameLuaHandler()
		{
		}

		private static GameLuaHandler instance = null;
		public static GameLuaHandler Instance
		{
			get
			{
				// The shared instance is created on first access. The public constructor still
				// allows separate instances.
				if (instance == null)
				{
					instance = new GameLuaHandler();
				}

				return instance;
			}
		}

		private string GetNpcClickLocals(JAFUnit unit, JAFUnit npc)
		{
			return AddPair("mercID", unit.UnitSpecID.ToString()) +
				AddPair("npcID", npc.UnitSpecID.ToString());
		}

		private string GetDialogLocals(UnitID npcID)
		{
			return AddPair("npcID", npcID.ToString());
		}

		private string GetTileEnterLocals(JAFUnit unit, JAFTileModel tile)
		{
			return AddPair("mercID", unit.UnitSpecID.ToString()) +
				AddPair("tileID", tile.Id.ToString());
		}

		private string AddPair(string variableName, string val)
		{
			// Values are wrapped in single quotes, so Lua receives strings, not numbers. For
			// example, AddPair("npcID", "7") yields "local npcID = '7';\n". The trailing newline
			// lets pairs be joined directly.
			return string.Format("local {0} = '{1}';\n", variableName, val);
		}

		public void InitWrappers()
		{
			LuaManager.Instance.Lua.L_RequireF("quest", QuestLuaWrapper.Map, true);
			LuaManager.Instance.Lua.L_RequireF("dialog", DialogLuaWrapper.Map, true);
			LuaManager.Instance.Lua.L_RequireF("memory", GameMemoryLuaWrapper.Map, true);
			LuaManager.Instance.Lua.L_RequireF("notification", NotificationLuaWrapper.Map, true);
			LuaManager.Instance.Lua.L_RequireF("story", StoryLuaWrapper.Map, true);
			LuaManager.Instance.Lua.L_RequireF("strategic", StrategicLayerLuaWrapper.Map, true);
			LuaManager.Instance.Lua.L_RequireF("tactical", TacticalLayerLuaWrapper.Map, true);
			LuaManager.Instance.Lua.L_RequireF("inventory", InventoryLuaWrapper.Map, true);
		}

		/// <summary>
		/// Called, when NPC is clicked.
		/// </summary>
		/// <param name="unit">Unit.</param>
		/// <param name="npc">Npc.</param>
		public void ExecuteNpcClicked(JAFUnit unit, JAFUnit npc)
		{
			// A null or empty trigger array only logs a warning and returns, so no locals are
			// built.
			if (npc.OnClickTriggers == null || npc.OnClickTriggers.Length == 0)
			{
				Debug.LW("No triggers setup on NPC");
				return;
			}

			string locals = GetNpcClickLocals(unit, npc);
			
			foreach (var t in npc.OnClickTriggers)
			{
				t.Activate(locals);
			}
		}

		public bool ExecuteDialogCondition(UnitID npcID, string condition)
		{
			string locals = GetDialogLocals(npcID);
			return LuaManager.Instance.RunCondition(locals, condition);
		}

		public void ExecuteDialogEffect(UnitID npcID, string effect)
		{
			string locals = GetDialogLocals(npcID);
			// The locals come first and are followed by a newline, so mercID/npcID-style variables
			// are declared before the effect code that reads them.
			LuaManager.Instance.RunScript(locals + "\n" + effect);
		}

		public void ExecuteTileEnter(JAFUnit unit, JAFTileModel tile)
		{
			string locals = GetTileEnterLocals(unit, tile);

			foreach (var t in tile.OnEnterTriggers)
			{
				// Triggers without executeOnNonFaction1 run only for Faction1 units.
				// All other units skip them.
				if ( !t.executeOnNonFaction1 && unit.Faction!=UnitFaction.Faction1) 
				{
					continue;
				}

				t.Activate(locals);
			}
		}
	}
}

/*
 * Exposes tactical-layer actions to Lua scripts. Each static function reads its arguments from the
 * Lua stack by position and acts on the mission, the console, scene objects or player units. It
 * then returns 0 because it pushes no results. Map packs the functions into a new table and
 * returns 1 so that table is the library's value.
 */
using System;
using EvteLio.Tx;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using GarroTix.NetworkedCombatSystem;
using UniLua;
using EvteLio.Lua;
using Newtonsoft.Json.Linq;
using UnityEngine;
using GarroTix;
using EvteLio;
using EvteLio.Tx.Core;

namespace EvteLio
{
	public class TacticalLayerLuaWrapper : MonoBehaviour
	{
	
		public const string LibName = "tactical";
		
		public static int SpawnNamedEnemy(ILuaState state)
		{
			var sectorId = (int)state.L_CheckInteger(1);
			var unit = (UnitID)Enum.Parse(typeof(UnitID), state.L_CheckString(2));
			var direction = UnitDirections.Random;
			// An empty third argument keeps the random facing. Any other value must be an exact
			// UnitDirections name, or Enum.Parse throws; a non-string argument raises a Lua error
			// in L_CheckString.
			if (state.L_CheckString(3) != string.Empty)
			{
				direction = (UnitDirections)Enum.Parse(typeof(UnitDirections), state.L_CheckString(3));
			}

			// Spawned units always join the CIA faction.
			TXC.GameManager.ExecuteCommand(new SpawnUnitCommand(sectorId, direction, UnitFaction.CIA, unit, "red"), MissionModel.Instance);
			
			return 0;
		}	
		
		public static int SpawnEnemy(ILuaState state)
		{
			var sectorId = (int)state.L_CheckInteger(1);
			var direction = UnitDirections.Random;
			if (state.L_CheckString(2) != string.Empty)
			{
				direction = (UnitDirections)Enum.Parse(typeof(UnitDirections), state.L_CheckString(2));
			}

			TXC.GameManager.ExecuteCommand(new SpawnUnitCommand(sectorId, direction, UnitFaction.CIA, UnitID.Red_Soldier, "red"), MissionModel.Instance);
			
			return 0;
		}

		public static int EnableSectorClearCheck(ILuaState state)
		{      
			MissionModel.Instance.SectorClearCheckEnabled = true;
			return 0;
		}

		public static int SetSectorClearFromStart(ILuaState state)
		{      
			MissionModel.Instance.SetSectorClearSilently();

		    return 0;
		}

		public static int SetSectorNotClear(ILuaState state)
		{
			MissionModel.Instance.SetSectorNotClear();

			return 0;
		}

		public static int RunCheatCommand(ILuaState state)
		{
			var cheat = (string)state.L_CheckString(1);

			ConsoleManager.Instance.Execute(cheat); 

		    return 0;
		}

		/// <summary>
		/// Enable multiple objects with same name
		/// </summary>
		public static int EnableObjects(ILuaState state)
		{
			var name = (string)state.L_CheckString(1);

			// FindObjectsOfTypeAll also returns inactive objects, which the active-only search
			// used in DisableObjects would not find.
			var objs = Resources.FindObjectsOfTypeAll(typeof(GameObject)) as GameObject[];

			foreach (var obj in objs)
			{
				if (obj.name == name && !obj.activeSelf)
				{
					obj.SetActive(true);
				}
			}
			
			return 0;
		}

		/// <summary>
		/// Disable multiple objects with same name
		/// </summary>
		public static int DisableObjects(ILuaState state)
		{
			var name = (string)state.L_CheckString(1);

			// FindObjectsOfType returns only active objects, which are the only ones that need
			// disabling.
			foreach (var obj in FindObjectsOfType<GameObject>())
			{
				if (obj.name == name)
				{
					obj.SetActive(false);					
				}
			}
			
			return 0;
		}


		public static int RewardMercXP(ILuaState state)
		{
			// The first argument must be a UnitID name that is also a key of PlayerUnits.
			var id = (UnitID) Enum.Parse(typeof (UnitID), state.L_CheckString(1));
			var unit = UnitsLoader.Instance.PlayerUnits[id];
			var xp = (int) state.L_CheckInteger(2);

			unit.Stats.Experience.AddMercXP(xp);

			return 0;
		}


		public static int RewardSkillXP(ILuaState state)
		{
			var id = (UnitID) Enum.Parse(typeof (UnitID), state.L_CheckString(1));
			var unit = UnitsLoader.Instance.PlayerUnits[id];
			// The skill is passed by name along with the unit's stats; no XP amount is read from
			// Lua.
			var skill = state.L_CheckString(2);

			unit.Stats.Experience.AddSkillXP(skill, unit.Stats);

			return 0;
		}

		public static int Map(ILuaState lua)
		{
            // The keys are the names Lua code calls; for example, RunCheat maps to
            // RunCheatCommand.
            NameFuncPair[] funcs = new NameFuncPair[] {
                new NameFuncPair("SpawnEnemy", SpawnEnemy),
                new NameFuncPair("SpawnNamedEnemy", SpawnNamedEnemy),
                new NameFuncPair("RunCheat", RunCheatCommand),
                new NameFuncPair("EnableSectorClearCheck", EnableSectorClearCheck),
                new NameFuncPair("SetSectorClearFromStart", SetSectorClearFromStart),
				new NameFuncPair("SetSectorNotClear", SetSectorNotClear),
                new NameFuncPair("EnableObjects", EnableObjects),
                new NameFuncPair("DisableObjects", DisableObjects),
                new NameFuncPair("RewardMercXP", RewardMercXP),
                new NameFuncPair("RewardSkillXP", RewardSkillXP),
            };

            lua.L_NewLib(funcs);
			return 1;
		}
		
	}
}

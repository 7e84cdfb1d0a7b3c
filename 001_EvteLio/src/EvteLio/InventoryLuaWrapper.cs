/*
 * Exposes inventory functions to Lua scripts through UniLua: Map builds a library table holding
 * AddItem and HasItem. Each function reads a unit ID and an item ID from the Lua stack, parses the
 * unit ID as a UnitID enum name and looks that unit up in the mission model. AddItem creates the
 * item from its item kit and passes it to the game manager as an add command for that unit.
 * HasItem reports whether the unit already holds an item with that ID.
 */
using UnityEngine;
using UniLua;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Entities;
using Evtelio.JAF.Items;
using System;
using EvteLio.Tx;
using EvteLio.Tx.Commands;

namespace EvteLio
{
	public class InventoryLuaWrapper : MonoBehaviour
    {
        public const string LibName = "inventory";

        // Add item to the specified character
        public static int AddItem(ILuaState state)
        {
            // L_CheckString raises a Lua error if argument 1 or 2 is not a string.
            var unitID = state.L_CheckString(1);
            var itemID = state.L_CheckString(2);

            UnitID id = UnitID.None;
            try
            {
                // Enum.Parse throws on a name that is not a UnitID member; the catch logs it and
                // returns zero results to Lua.
                id = (UnitID)Enum.Parse(typeof(UnitID), unitID);
            }
            catch
            {
                Debug.LogError("Cannot find unit with ID: " + unitID);
                return 0;
            }

            JAFUnit unit = MissionModel.Instance.GetUnitBySHID(id);

            if (unit == null)
            {
                Debug.LogError("Unit with ID: " + unitID + " is not present on the level");
                return 0;
            }

            ItemKit kit = ItemsLoader.Instance.GetItemKit(itemID);
            if (kit == null)
            {
                Debug.LogError("Cannot find item kit for item with id: " + itemID);
                return 0;
            }

            JAFUnitItem item = kit.CreateItem();
            if (item == null) return 0;

            TXC.GameManager.ExecuteCommand(new InventoryCommand(InventoryManipulation.Add, item, null), unit);
      

            // Zero return values, so Lua gets nothing back whether or not the command added the
            // item.
            return 0;
        }

        // Check if unit has an item
        public static int HasItem(ILuaState state)
        {
            var unitID = state.L_CheckString(1);
            var itemID = state.L_CheckString(2);

            bool result = false;

            UnitID id = UnitID.None;
            try
            {
                id = (UnitID)Enum.Parse(typeof(UnitID), unitID);
            }
            catch
            {
                Debug.LogError("Cannot find unit with ID: " + unitID);
                // Every failure path still pushes false, so Lua always receives exactly one
                // boolean.
                state.PushBoolean(result);
                return 1;
            }

            JAFUnit unit = MissionModel.Instance.GetUnitBySHID(id);

            if (unit == null)
            {
                Debug.LogError("Unit with ID: " + unitID + " is not present on the level");
                state.PushBoolean(result);
                return 1;
            }

            // True when the unit holds any item with this ID string.
            result = unit.GetItem(itemID) != null;
            state.PushBoolean(result);

            return 1;
        }

        /// <summary>
        /// Lua open function: it builds a table of the two functions and returns 1, so that table
        /// is its single result.
        /// </summary>
        public static int Map(ILuaState lua)
		{
			var libFuncs = new NameFuncPair[]
			{
                new NameFuncPair( "AddItem",			AddItem ),
                new NameFuncPair( "HasItem",			HasItem ),
			};
			lua.L_NewLib(libFuncs);  // create library table
			
			return 1;  // table at top of stack now
		}
	}
}

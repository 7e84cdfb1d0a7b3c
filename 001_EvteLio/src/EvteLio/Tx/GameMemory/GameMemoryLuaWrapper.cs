/*
 * Exposes TXC.GameMemoryManager's string key/value store to Lua as a library named "memory" with
 * Get, Set, Contains and Dump.
 */
using EvteLio.Tx.GameMemory;
using UniLua;
using UnityEngine;
using LuaMethod = UniLua.CSharpFunctionDelegate;

namespace EvteLio.Tx.GameMemory
{
	public class GameMemoryLuaWrapper : MonoBehaviour
	{
		public const string LibName = "memory";
		/// <summary>
		/// L_CheckString raises a Lua error for a missing or non-string argument; the return value
		/// counts the results pushed.
		/// </summary>
		public static int Get (ILuaState state)
		{
			var key = state.L_CheckString(1);
			
			state.PushString(TXC.GameMemoryManager.Get(key));
			
			return 1;
		}
		public static int Set (ILuaState state)
		{
			var key = state.L_CheckString(1);
			var value = state.L_CheckString(2);
			TXC.GameMemoryManager.Set(key, value);
			
			return 0;
		}
		public static int Contains (ILuaState state)
		{
			var key = state.L_CheckString(1);
			
			state.PushBoolean(TXC.GameMemoryManager.Contains(key));
			
			return 1;
		}
		public static int Dump (ILuaState state)
		{
			TXC.GameMemoryManager.Dump();
			
			return 0;
		}
		public static int Map (ILuaState lua)
		{
			var libs = new NameFuncPair[] {
				new NameFuncPair("Get", Get),
				new NameFuncPair("Set", Set),
				new NameFuncPair("Contains", Contains),
				new NameFuncPair("Dump", Dump),
			};
			
			// Leaves the new function table on the stack, hence return 1.
			lua.L_NewLib(libs);
			
			return 1;
		}
	}
}

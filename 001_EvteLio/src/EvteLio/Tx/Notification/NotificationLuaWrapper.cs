/*
 * Builds a Lua library table whose Display function takes two string arguments and queues them
 * through TXC.NotificationManager; Map leaves that table on the stack and returns one result.
 */
using UnityEngine;
using UniLua;

namespace EvteLio.Tx.Notification
{
	/// <summary>
	/// Exposes notification.Display(title, text) to Lua scripts.
	/// </summary>
	public class NotificationLuaWrapper : MonoBehaviour
	{
		public const string LibName = "notification";

		public static int Display(ILuaState state)
		{
			string title = state.L_CheckString(1);
			string text = state.L_CheckString(2);

			TXC.NotificationManager.Display(title, text);

			return 0;
		}

		public static int Map(ILuaState lua)
		{
			NameFuncPair[] funcs = {
				new NameFuncPair("Display", Display)
			};

			lua.L_NewLib(funcs);

			return 1;
		}
	}
}

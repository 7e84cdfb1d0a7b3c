using UnityEngine;
using UniLua;

namespace EvteLio.Tx.Dialog
{
	/// <summary>
	/// This class wraps exposes the interface between the dialog system and the lua user/system scripts.
	/// </summary>
	public class DialogLuaWrapper : MonoBehaviour
	{
		public const string LibName = "dialog";
		
		/// <summary>
		/// Starts a conversation in the dialog system with arg1 as conversation id
		/// and arg2 as npc identifier.
		/// </summary>
		public static int StartConversation(ILuaState state)
		{
			string convID = state.L_CheckString(1);
			string npcID = state.L_CheckString(2);

			TXC.DialogManager.StartConversation(convID, npcID);
			
			// Returns the number of values pushed back to Lua; these functions push none.
			return 0;
		}

		public static int EndConversation(ILuaState state)
		{
			TXC.DialogManager.EndConversation();
			
			return 0;	
		}
		
		/// <summary>
		/// Exposes dialog.Start and dialog.Close functions to lua.
		/// </summary>
		public static int Map(ILuaState lua)
		{	
			NameFuncPair[] funcs = {
				new NameFuncPair("Start", StartConversation),
				new NameFuncPair("Close", EndConversation)						       	
			};

			lua.L_NewLib(funcs);			
			
			return 1;
		}
	}
}

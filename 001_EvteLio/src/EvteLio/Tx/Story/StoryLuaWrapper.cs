/*
 * Exposes story control to Lua as the library "story". Start takes a story ID string as its first
 * argument, and Close ends the current story. Map returns 1 because it leaves the library table on
 * the Lua stack.
 */
using UnityEngine;
using UniLua;
using EvteLio.Tx;
using EvteLio.Lua;

namespace EvteLio.Tx.Story
{
	public class StoryLuaWrapper : MonoBehaviour
	{
		public const string LibName = "story";
        public static int StartStory(ILuaState state)
        {
            string storyID = state.L_CheckString(1);
            TXC.StoryManager.StartStory(storyID);
            return 0;
        }
        public static int EndStory(ILuaState state)
        {
            TXC.StoryManager.EndStory();
            return 0;
        }
        public static int Map(ILuaState lua)
        {
            NameFuncPair[] funcs = new NameFuncPair[]
            {
                new NameFuncPair("Start", StartStory),
                new NameFuncPair("Close", EndStory),
            };
            lua.L_NewLib(funcs);
            return 1;
        }
    }
}

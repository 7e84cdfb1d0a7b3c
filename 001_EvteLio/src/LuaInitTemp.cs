/*
 * Registers five Lua libraries on the shared Lua state in Awake. Each library is built by its
 * wrapper's Map and also set as a global. TXC.InitGlobal runs only after all of them exist.
 */
using EvteLio.Lua;
using EvteLio.Tx.Dialog;
using EvteLio.Tx.GameMemory;
using EvteLio.Tx.Notification;
using EvteLio.Tx.Quest;
using EvteLio.Tx.Story;
using EvteLio.Tx;
using UnityEngine;

public class LuaInitTemp : MonoBehaviour {

	// Use this for initialization
	void Awake () 
	{
		LuaManager.Instance.Lua.L_RequireF("quest", QuestLuaWrapper.Map, true);
		LuaManager.Instance.Lua.L_RequireF("dialog", DialogLuaWrapper.Map, true);
		LuaManager.Instance.Lua.L_RequireF("memory", GameMemoryLuaWrapper.Map, true);
		LuaManager.Instance.Lua.L_RequireF("notification", NotificationLuaWrapper.Map, true);
		LuaManager.Instance.Lua.L_RequireF("story", StoryLuaWrapper.Map, true);

		TXC.InitGlobal();
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}

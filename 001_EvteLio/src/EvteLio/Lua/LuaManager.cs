using UniLua;

namespace EvteLio.Lua
{
	/// <summary>
	/// Owns the one Lua state of the game. Scripts run with RunScript; a condition is a Lua expression,
	/// evaluated after its locals by RunCondition.
	/// </summary>
	public class LuaManager
	{
		private static LuaManager instance = null;
		public static LuaManager Instance
		{
			get
			{
				// Created on first use.
				if (instance == null)
				{
					instance = new LuaManager();
				}

				return instance;
			}
		}

		public ILuaState Lua { get; private set; }

		public LuaManager()
		{
			Lua = LuaAPI.NewState();
			Lua.L_OpenLibs();
		}

		public bool RunCondition(string locals, string script)
		{
			int top = Lua.GetTop();
			bool result = false;

			if (Lua.L_DoString(locals + "\nreturn " + script) == ThreadStatus.LUA_OK)
			{
				result = Lua.GetTop() > top && Lua.ToBoolean(-1);
			}
			else
			{
				Debug.LogError("Lua condition failed: " + Lua.ToString(-1) + "\n" + script);
			}

			Lua.SetTop(top);
			return result;
		}

		public void RunScript(string script)
		{
			int top = Lua.GetTop();

			if (Lua.L_DoString(script) != ThreadStatus.LUA_OK)
			{
				Debug.LogError("Lua script failed: " + Lua.ToString(-1) + "\n" + script);
			}

			Lua.SetTop(top);
		}
	}
}

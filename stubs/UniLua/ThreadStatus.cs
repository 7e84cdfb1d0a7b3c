// Stands in for UniLua's ThreadStatus; the statuses come from MoonSharp running the chunk (see LuaAPI.cs).
namespace UniLua
{
	/// <summary>
	/// Result of running a chunk.
	/// </summary>
	public enum ThreadStatus
	{
		LUA_OK = 0,
		LUA_ERRRUN = 2,
		LUA_ERRSYNTAX = 3,
	}
}

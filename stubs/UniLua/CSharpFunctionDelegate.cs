// Stands in for UniLua's CSharpFunctionDelegate; the functions it names are run by MoonSharp (see LuaAPI.cs).
namespace UniLua
{
	/// <summary>
	/// A C# function callable from Lua: reads its arguments from the state's stack, pushes its results and
	/// returns how many it pushed.
	/// </summary>
	public delegate int CSharpFunctionDelegate(ILuaState state);
}

// Stands in for UniLua's NameFuncPair; the libraries built from it are handed on to MoonSharp (see LuaAPI.cs).
namespace UniLua
{
	/// <summary>
	/// One entry of a library table: the Lua name and the C# function behind it.
	/// </summary>
	public struct NameFuncPair
	{
		public string Name;
		public CSharpFunctionDelegate Func;

		public NameFuncPair(string name, CSharpFunctionDelegate func)
		{
			Name = name;
			Func = func;
		}
	}
}

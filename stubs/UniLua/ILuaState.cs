// Stands in for UniLua's ILuaState; the state behind it hands on to MoonSharp (see LuaAPI.cs).
namespace UniLua
{
	/// <summary>
	/// The stack-based Lua API the game calls. Index 1 is the bottom of the current stack, -1 its top.
	/// </summary>
	public interface ILuaState
	{
		void L_OpenLibs();
		ThreadStatus L_DoString(string s);
		void L_NewLib(NameFuncPair[] define);
		void L_RequireF(string moduleName, CSharpFunctionDelegate openFunc, bool global);
		string L_CheckString(int narg);
		int L_CheckInteger(int narg);
		bool ToBoolean(int index);
		string ToString(int index);
		void PushString(string s);
		void PushBoolean(bool b);
		void PushInteger(int n);
		int GetTop();
		void SetTop(int index);
		void Pop(int n);
	}
}

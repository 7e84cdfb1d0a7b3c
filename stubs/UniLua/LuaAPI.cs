// Stands in for UniLua's LuaAPI and its state; it hands on to MoonSharp, which runs the scripts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using MoonSharp.Interpreter;

namespace UniLua
{
	/// <summary>
	/// Creates Lua states.
	/// </summary>
	public static class LuaAPI
	{
		public static ILuaState NewState()
		{
			return new LuaState();
		}
	}

	/// <summary>
	/// A MoonSharp script seen through UniLua's stack API. A C# function called from Lua gets a fresh stack
	/// holding its arguments; the values it pushes last are returned to Lua.
	/// </summary>
	internal class LuaState : ILuaState
	{
		private readonly Script script = new Script(CoreModules.None);
		private List<DynValue> stack = new List<DynValue>();

		static LuaState()
		{
			// MoonSharp takes the engine stand-in's UnityEngine.* types for Unity, and Script's type initializer then
			// builds a loader of Unity resources that fails and prints an error. The game loads no script files, so
			// that initializer runs with the console muted.
			TextWriter output = Console.Out;
			Console.SetOut(TextWriter.Null);
			try
			{
				RuntimeHelpers.RunClassConstructor(typeof(Script).TypeHandle);
			}
			finally
			{
				Console.SetOut(output);
			}
		}

		public void L_OpenLibs()
		{
			script.Globals.RegisterCoreModules(CoreModules.Preset_Complete);
		}

		public ThreadStatus L_DoString(string s)
		{
			try
			{
				Push(script.DoString(s));
				return ThreadStatus.LUA_OK;
			}
			catch (SyntaxErrorException e)
			{
				PushString(e.DecoratedMessage ?? e.Message);
				return ThreadStatus.LUA_ERRSYNTAX;
			}
			catch (InterpreterException e)
			{
				PushString(e.DecoratedMessage ?? e.Message);
				return ThreadStatus.LUA_ERRRUN;
			}
		}

		public void L_NewLib(NameFuncPair[] define)
		{
			var lib = new Table(script);
			foreach (var pair in define)
			{
				var func = pair.Func;
				lib[pair.Name] = DynValue.NewCallback((context, args) => Call(func, args.GetArray()), pair.Name);
			}
			stack.Add(DynValue.NewTable(lib));
		}

		public void L_RequireF(string moduleName, CSharpFunctionDelegate openFunc, bool global)
		{
			DynValue module = Call(openFunc, new[] { DynValue.NewString(moduleName) });
			DynValue package = script.Globals.Get("package");
			if (package.Type == DataType.Table && package.Table.Get("loaded").Type == DataType.Table)
			{
				package.Table.Get("loaded").Table[moduleName] = module;
			}
			if (global)
			{
				script.Globals[moduleName] = module;
			}
			stack.Add(module);
		}

		public string L_CheckString(int narg)
		{
			string s = At(narg).CastToString();
			if (s == null)
			{
				throw ArgError(narg, "string");
			}
			return s;
		}

		public int L_CheckInteger(int narg)
		{
			double? n = At(narg).CastToNumber();
			if (n == null)
			{
				throw ArgError(narg, "number");
			}
			return (int)n.Value;
		}

		public bool ToBoolean(int index)
		{
			return At(index).CastToBool();
		}

		public string ToString(int index)
		{
			return At(index).CastToString();
		}

		public void PushString(string s)
		{
			stack.Add(s == null ? DynValue.Nil : DynValue.NewString(s));
		}

		public void PushBoolean(bool b)
		{
			stack.Add(DynValue.NewBoolean(b));
		}

		public void PushInteger(int n)
		{
			stack.Add(DynValue.NewNumber(n));
		}

		public int GetTop()
		{
			return stack.Count;
		}

		public void SetTop(int index)
		{
			int count = index >= 0 ? index : stack.Count + index + 1;
			if (count < stack.Count)
			{
				stack.RemoveRange(count, stack.Count - count);
			}
			while (stack.Count < count)
			{
				stack.Add(DynValue.Nil);
			}
		}

		public void Pop(int n)
		{
			SetTop(-n - 1);
		}

		private DynValue At(int index)
		{
			int i = index > 0 ? index - 1 : stack.Count + index;
			return i >= 0 && i < stack.Count ? stack[i] : DynValue.Nil;
		}

		private void Push(DynValue value)
		{
			if (value.Type == DataType.Tuple)
			{
				stack.AddRange(value.Tuple);
			}
			else if (value.Type != DataType.Void)
			{
				stack.Add(value);
			}
		}

		/// <summary>
		/// Runs a C# function on a fresh stack; an exception it throws becomes a Lua error.
		/// </summary>
		private DynValue Call(CSharpFunctionDelegate func, DynValue[] args)
		{
			var saved = stack;
			stack = new List<DynValue>(args);
			try
			{
				int n = func(this);
				if (n == 0)
				{
					return DynValue.Void;
				}
				return n == 1 ? stack[stack.Count - 1] : DynValue.NewTuple(stack.GetRange(stack.Count - n, n).ToArray());
			}
			catch (InterpreterException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new ScriptRuntimeException(e);
			}
			finally
			{
				stack = saved;
			}
		}

		private ScriptRuntimeException ArgError(int narg, string expected)
		{
			return new ScriptRuntimeException(string.Format(CultureInfo.InvariantCulture,
				"bad argument #{0} ({1} expected, got {2})", narg, expected, At(narg).Type.ToLuaTypeString()));
		}
	}
}

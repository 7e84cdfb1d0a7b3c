/*
 * Answer of one AI decision: a command list of type Command, an Empty decision, or an EndTurn
 * decision. The two factories create no list, so Commands is null for them. The constructor stores
 * the caller's list itself, so inserting into Commands changes that same list.
 */
using System;
using System.Collections.Generic;

namespace EvteLio.Tx.AI
{
	/// <summary>
	/// The AI returns this answer to the TX controller
	/// </summary>
	public class Decision
	{
		private DecisionType type;
		
		private List<DecisionCommand> commands;
		
		public Decision(List<DecisionCommand> commands)
		{
			this.commands = commands;
			this.type = DecisionType.Command;
		}
		
		private Decision(){}
		
		public DecisionType Type
		{
			get
			{
				return this.type;
			}
		}
		
		public List<DecisionCommand> Commands
		{
			get
			{
				return this.commands;
			}
		}
		
		public static Decision CreateEmpty()
		{
			return new Decision() { type = DecisionType.Empty };
		}
		
		public static Decision CreateNextTurn()
		{
			return new Decision() { type = DecisionType.EndTurn };
		}
		
		public override string ToString ()
		{
			return string.Format ("[Decision: Type={0}, Commands={1}]", Type, ListCommands ());
		}

		private string ListCommands()
		{
			// Empty and EndTurn decisions have no list.
			if(commands == null) return "NULL";

			string text = string.Empty;

			foreach(var c in commands)
			{
				text += c.ToString() + "; ";
			}

			return text;
		}
	}
}

using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;

namespace EvteLio.Tx.AI
{
	/// <summary>
	/// A single command of a decision together with the entity it is issued on
	/// </summary>
	public class DecisionCommand
	{
		private Command command;
		private Entity entity;

		public DecisionCommand(Command command, Entity entity)
		{
			this.command = command;
			this.entity = entity;
		}

		public Command Command
		{
			get
			{
				return this.command;
			}
		}

		public Entity Entity
		{
			get
			{
				return this.entity;
			}
		}

		public override string ToString()
		{
			return string.Format("[{0} on {1}]", Command, Entity);
		}
	}
}

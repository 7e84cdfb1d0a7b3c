using System.Collections.Generic;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using GarroTix.NetworkedCombatSystem;

namespace EvteLio.Tx.AI
{
	/// <summary>
	/// A task that the AI is considering to perform
	/// </summary>
	public abstract class UnitTask
	{
		protected BasePlan plan;
		protected JAFUnit unit;
		protected double scoreModifier;
		
		public abstract bool Process();
		
		/// <summary>
		/// Filled by Process. A task whose Process returns false is never chosen, so its commands
		/// are not used.
		/// </summary>
		protected List<DecisionCommand> commands = new List<DecisionCommand>();
		protected string debugInfo = string.Empty;
		
		public UnitTask(BasePlan plan, JAFUnit unit)
		{
			this.plan = plan;
			this.unit = unit;
	    }
		
		public BasePlan Plan
		{
			get
			{
				return this.plan;
			}
		}
			
		public JAFUnit Unit
		{
			get
			{
				return this.unit;
			}
		}
		
		public virtual double GeneralScore
        {
            get
            {
				return 0;
            }
        }
		
		public double Score
        {
            get
            {
				return GeneralScore + scoreModifier;
			}
		}
		
        /// <summary>
		/// The order in which player must perform
		/// actions on the particular unit. Lower the value
		/// earlier does the action appear in the list of
		/// AI chosen actions
		/// </summary>
        public int Order
		{
			get
			{
				return 0;
			}
		}

        /// <summary>
	    /// In some cases this is not a unique ID. However it is used to 
        /// understand which tasks are the same except for the unit.
		/// </summary>
		public int GroupID
		{
			get
			{
                return -1;
			}
		}

		/// <summary>
		/// Whether no further tasks should be considered.
		/// </summary>
		public virtual bool IsFinal
		{
			get
			{
				return false;
			}
		}
		
		/// <summary>
		/// Commands to perform to realize the particular task
		/// </summary>
		public Decision GetDecision()
		{
			// A task with no commands ends the turn instead of doing nothing.
			Decision decision = commands.Count == 0 ? Decision.CreateNextTurn() : new Decision(commands);
			
			// When the acting unit is not the currently selected one, a select command on the
			// mission is put first so the later commands apply to that unit.
			if(unit != null && commands.Count > 0 && unit != TXC.TurnController.GetCurrentUnit())
			{
			    decision.Commands.Insert(0, new DecisionCommand(new SelectUnitCommand(unit), MissionModel.Instance));
			}
			
			return decision;
		}
		
		public override string ToString()
		{
			return GetType().Name + " @" + Order + " " + Score + " " + (unit != null ? unit.Dump() : string.Empty) + " " + debugInfo;
		}
	}
}

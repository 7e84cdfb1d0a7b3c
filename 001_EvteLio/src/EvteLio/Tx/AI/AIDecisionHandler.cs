/*
 * Runs a plan's decision-making on a background thread and exposes the outcome through fields that
 * callers can poll. The constructor stores the plan cast to JAFPlan and makes the newest handler
 * the static Instance. MakeDecision starts a worker that calls the plan's MakeDecision, stores the
 * Decision and then sets DecisionReady; if the plan throws, the exception is kept in
 * DecisionException instead. While a Decision is stored, MakeDecision does nothing, so
 * ClearDecision, ResetTurn or Interrupt has to run before the next decision can be made.
 */
using System;
using System.Threading;
using EvteLio.Tx.Entities.Units;
using GarroTix.NetworkedCombatSystem;

namespace EvteLio.Tx.AI
{
	/// <summary>
	/// This class acts as an interface between the TX controller and
	/// the TX AI to ask the AI about its possible decisions
	/// </summary>
	public class AIDecisionHandler
	{
		/// <summary>
		/// Each constructed handler overwrites this, so Instance, BasePlan.AI and JAFPlan.Instance
		/// all refer to the last one created.
		/// </summary>
		private static AIDecisionHandler instance = null;
        private static readonly Random random = new Random();
		
		private Exception decisionException = null;
		
		private JAFPlan plan;

		private bool decisionReady = false;
		private bool decisionMakerCalled = false;
 		private Decision decision = null;

        private Thread decisionThread = null;
		
		public AIDecisionHandler(BasePlan p)
		{
			// The "as" cast gives null for any plan that is not a JAFPlan, and Plan then returns
			// null.
			plan = p as JAFPlan;
			instance = this;
		}

		public static AIDecisionHandler Instance
		{
			get
			{
				return instance;
			}
		}

        public static Random Random
        {
            get
            {
                return random;
            }
        }

        public JAFPlan Plan
		{
			get
			{
				return plan;
			}
		}

		public bool DecisionReady
        {
            get
            {
                return this.decisionReady;
            }
        }

		public bool DecisionMakerCalled
		{
			get
			{
				return this.decisionMakerCalled;
			}
		}
		
		public Exception DecisionException
		{
			get
			{
				return this.decisionException;
			}
		}
		
		public Decision Decision
		{
			get
			{
				return this.decision;
			}
			set
			{
				this.decision = value;
			}
		}
		
		/// <summary>
		/// Determines whether an indicator must be displayed that AI
		/// is about to make a decision
		/// </summary>
		public bool NeedThinkingIndicator
		{
			get;
			set;
		}

		public bool IsAIPlayer(Player player)
		{
			// Only the Enemy faction is treated as AI-controlled.
			return player.Faction == UnitFaction.Enemy;
		}

        public void ClearDecision()
        {
            this.decisionReady = false;
            this.decisionMakerCalled = false;
			this.decisionException = null;
            this.decision = null;
        }

        public void ResetTurn()
        {
			this.NeedThinkingIndicator = true;
            ClearDecision();
            // Resets the plan after the handler's own state, which puts JAFPlan back into its
            // HiveMind phase so the next decision starts with a fresh estimate of the situation.
            this.Plan.ResetTurn();
        }

        public void MakeDecision()
        {
            // A stored decision stops a new worker from starting, whether or not it has been read
            // yet.
            if (this.decision != null)
            {
                return;
            }

            this.decisionThread = new Thread(new ThreadStart(this.MakeDecisionThread));
            this.decisionThread.Start();
            this.decisionMakerCalled = true;
        }
		
		public void Interrupt()
		{
			try
			{
				if (this.decisionThread != null)
				{
					this.decisionThread.Abort();
				}
				
				// Runs even when no worker exists, so Interrupt also serves as a plain reset of
				// the decision state.
				ClearDecision();
			}
			catch(Exception exc)
			{
				global::Debug.LogError("Exception interrupting decision: " + exc.Message + " " + exc.StackTrace);
			}
		}

        private void MakeDecisionThread()
        {
            try
            {
                // The decision is written before the ready flag, so DecisionReady is set only
                // after Decision has been assigned.
                this.decision = this.plan.MakeDecision();
                this.decisionReady = true;
                this.decisionThread = null;
            }
            catch (ThreadAbortException)
            {
				// An aborted run records no exception and leaves DecisionReady false, so an
				// interrupt is not reported as a failure.
				decisionException = null;
            }
            catch (Exception exc)
            {
                // DecisionReady stays false on failure, so a poller has to check DecisionException
                // as well to notice it.
                this.decisionException = exc;
            }
        }
	}
}

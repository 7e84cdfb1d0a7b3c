/*
 * Concrete plan that splits each turn into two phases. After ResetTurn, the HiveMind phase
 * refreshes the unit lists and the distance cache, creates no tasks and moves to the Actions
 * phase; CheckFinal then returns false, so that first decision is Empty rather than an end of
 * turn. In Actions, each listed AI unit that is idle and has no queued commands gets a move task
 * per reachable path node and an attack task per spotted enemy. The turn ends once no task is
 * chosen and no Enemy-faction unit is busy or has queued commands. Both unit lists are rebuilt on
 * every Prepare.
 */
using System.Collections.Generic;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using GarroTix.NetworkedCombatSystem;
using EvteLio.Tx.Pathfinding;
using Evtelio.JAF.Items;

namespace EvteLio.Tx.AI
{
	/// <summary>
	/// The JAF AI implementation. Holds the current decisions etc.
	/// </summary>
	public class JAFPlan : BasePlan
    {
        /// <summary>
        /// Set to HiveMind by ResetTurn and to Actions by the next CreateTasks; it stays in Actions
        /// until ResetTurn runs again.
        /// </summary>
        private AIPhase phase;
		private bool staticDataLoaded = false;

		private List<UnitTask> tasks = new List<UnitTask>();
		private List<JAFUnit> myUnits = new List<JAFUnit>();
		private List<JAFUnit> enemyUnits = new List<JAFUnit>();
        /// <summary>
        /// Set only by the HiveMind branch of CreateTasks and read by CheckFinal within the same
        /// MakeDecision call.
        /// </summary>
        private bool skipTasks;

		private Dictionary<int, double> distanceCache = new Dictionary<int, double>();

        public JAFPlan()
        {
        }
        
		/// <summary>
		/// Null when no handler has been created yet.
		/// </summary>
		public static JAFPlan Instance
		{
			get
			{
                if (AIDecisionHandler.Instance == null)
                {
                    // in certain cases AI is not initialized and there is no instance
                    return null;
                }
                else
                {
                    return AIDecisionHandler.Instance.Plan;
                }
			}
		}

        public List<JAFUnit> EnemyUnits
        {
            get
            {
                return this.enemyUnits;
            }
        }

        private void ResetDistanceCache()
        {
			distanceCache.Clear();
        }
		
        public override void ResetTurn()
        {
            this.phase = AIPhase.HiveMind;
        }

        protected override void Prepare()
        {
			CacheStaticData();
			PickEnemyUnits();
			
			// Prepare runs before CreateTasks switches the phase, so the HiveMind estimate happens
			// in the same call that moves on to Actions.
			switch (this.phase)
            {
                case AIPhase.HiveMind:
                {
                    EstimateSituation();
                    break;
                }
                case AIPhase.Actions:
                {
                    EstimateUnitSituation();
                    break;
                }
            }
        }

        protected override List<UnitTask> CreateTasks()
        {
            this.tasks.Clear();
            this.skipTasks = false;

            switch (this.phase)
            {
                case AIPhase.HiveMind:
                {
                    this.phase = AIPhase.Actions;
                    // Marks the empty task list as intended, so CheckFinal does not end the turn.
                    skipTasks = true;
                    break;
                }
                case AIPhase.Actions:
                {
                    PerformUnitActions();
                    break;
                }
            }

            return this.tasks;
        }

        private void CacheStaticData()
        {
            if (staticDataLoaded)
            {
                // once only!
                return;
            }

            // The flag is never cleared, so the method body past this point runs once per plan.
            staticDataLoaded = true;
        }

        private void EstimateSituation()
        {
            PickMyUnits();
			ResetDistanceCache();
        }

        private int GetGSCountOnBoard()
        {
            int count = 0;

            // Counts listed AI units for which IsFree is false.
            foreach (var unit in this.myUnits)
            {
                if (unit.IsFree())
                {
                    continue;
                }

                count++;
            }

            return count;
        }

        private void EstimateUnitSituation()
        {
            PickMyUnits();
        }

        private void PickMyUnits()
        {
            this.myUnits.Clear();
            
            // The AI's own units are the Enemy faction; units with no IAP left or not conscious
            // are left out because they get no tasks.
            foreach (JAFUnit unit in MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Enemy))
            {
                if (unit.IAP <= 0)
                {
                    continue;
                }

                if (!unit.Conscious)
                {
                    continue;
                }

                this.myUnits.Add(unit);
            }
        }

        private void PickEnemyUnits()
        {
            this.enemyUnits.Clear();
            
            // All alive Player units are kept, even unconscious ones; GetBoxDistanceToClosestEnemy
            // filters those out itself.
            foreach (JAFUnit unit in MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Player))
            {
                this.enemyUnits.Add(unit);
            }
        }

        private void PerformUnitActions()
        {
            // first free units
            foreach (var unit in this.myUnits)
            {
                // Busy units are skipped so that no new commands are planned for a unit that is
                // still executing or about to.
                if (unit.CurrentCommand != null)
                {
                    // it is performing now
                    continue;
                }

                if (unit.CommandQueue.Count > 0)
                {
                    // commands are copied from the queue for execution the same moment..
                    continue;
                }

                CreateTasksForUnit(unit);
            }
        }

        protected override bool CheckFinal()
        {
            if (skipTasks)
            {
                return false;
            }

            // Checks all alive Enemy-faction units, not just the listed ones, so a unit with no
            // IAP left that is still executing also holds back the end of the turn.
            foreach (JAFUnit unit in MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Enemy))
            {
                if (unit.CurrentCommand != null)
                {
                    // it is performing now
                    return false;
                }

                if (unit.CommandQueue.Count > 0)
                {
                    // commands are copied from the queue for execution the same moment..
                    return false;
                }
            }

            return true;
        }

        private void CreateTasksForUnit(JAFUnit unit)
        {
            // Units for which IsFree is true get no tasks here.
            if(unit.IsFree())
            {
                return;
            }

            // One move task per node the search reaches within the unit's IAP; UnitMoveTask itself
            // rejects the unit's current tile.
            List<WavePathNode> nodes = GetMoveNodes(unit);
            
            foreach (var n in nodes)
            {
                this.tasks.Add(new UnitMoveTask(this, unit, n));
            }

            List<JAFUnit> spottedEnemies = unit.GetSpottedEnemiesInLoS();

            foreach (var enemy in spottedEnemies)
            {
                // Targets the enemy's tile; AttackTask checks again that the unit there is a
                // conscious enemy.
                this.tasks.Add(new AttackTask(this, unit, enemy.SafeTile));
            }
        }

        private List<WavePathNode> GetMoveNodes(JAFUnit unit)
        {
            Dictionary<int, WavePathNode> allNodes;
            // The search fills allNodes through the out parameter; only its values are used.
            PathHelper.Instance.Search(unit, unit.SafeTile, unit.IAP, null, null, out allNodes);
            
            return new List<WavePathNode>(allNodes.Values);
        }

		/// <summary>
		/// Returns int.MaxValue when no opponent is conscious and alive, which makes the 1.0 /
		/// distance terms in UnitMoveTask close to zero. Example: opponents at box distances 5 and
		/// 3 give 3.
		/// </summary>
		public int GetBoxDistanceToClosestEnemy(JAFTileModel tile)
        {
            int closest = int.MaxValue;

            foreach (var enemy in enemyUnits)
            {
                if (enemy.Unconscious)
                {
                    continue;
                }

                if (enemy.IsDead())
                {
                    continue;
                }

                int distanceToUnit = enemy.SafeTile.GetBoxDistance(tile);

                if (distanceToUnit < closest)
                {
                    closest = distanceToUnit;
                }
            }

            return closest;
        }

        private void PerformBoardActions(JAFUnit unit)
        {
        }

        public double EstimateDistanceToClosestMarine(JAFTileModel tile)
        {
            return 0;
        }
    }
}

/*
 * Candidate task that moves a unit to one tile found by the path search. Process compares a
 * heuristic value of the unit's current tile with that of the target tile, and keeps the move only
 * when the target scores strictly higher and is a different tile. The target value then adds to
 * the fixed base score of 2.5. Both estimates reward nearness to the closest opponent and enough
 * IAP left for the equipped weapon.
 */
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Pathfinding;

namespace EvteLio.Tx.AI
{
	public class UnitMoveTask : UnitTask
	{
		private WavePathNode node;
		private JAFTileModel tile;

        public UnitMoveTask(JAFPlan plan, JAFUnit unit, WavePathNode node)
            : base(plan, unit)
        {
			this.node = node;
            this.tile = node.Tile;
        }

        public JAFPlan Plan
		{
			get
			{
				return base.Plan as JAFPlan;
			}
		}
		
		public override double GeneralScore
        {
            get
            {
				return 2.5;
            }
        }

        public override bool Process()
        {
			double baseValue = EstimateSelfTileValue(Plan, unit);
			double newValue = EstimateMoveTileValue(Plan, unit, node, tile);

			// Equal values are rejected, so a unit moves only for a strict gain.
			if (newValue <= baseValue)
			{
			    return false;
			}

			if (tile == unit.SafeTile)
			{
			    // stay
			    return false;
			}

			// Example: target value 6.5 gives a Score of 9.0.
			scoreModifier = newValue;
			commands.Add(new DecisionCommand(new MoveUnitCommand(tile, false), unit));
			return true;
        }

        public static double EstimateSelfTileValue(JAFPlan plan, JAFUnit unit)
        {
            double value = 0;

            JAFTileModel tile = unit.SafeTile;
            int closestEnemy = plan.GetBoxDistanceToClosestEnemy(tile);
            value += 1.0 / closestEnemy;

            // On the current tile nothing has been spent, so the unit's full IAP is compared with
            // the weapon cost.
            bool hasEnoughiap = unit.IAP >= unit.GetEquippedWeapon().IAPCost; // guaranteed OA?
            bool hasSpottedEnemy = unit.HasSpottedEnemyInLoS(); // guaranteed instant attack?

            if (hasEnoughiap)
            {
                value += 3;
            }

            if (hasSpottedEnemy)
            {
                value += 3;
            }

            // The current tile can reach 9 plus the distance term: 3 for IAP, 3 for a spotted
            // enemy and 3 for both.
            if (hasEnoughiap && hasSpottedEnemy)
            {
                value += 3;
            }

            return value;
        }

        public static double EstimateMoveTileValue(JAFPlan plan, JAFUnit unit, WavePathNode node, JAFTileModel tile)
        {
            double value = 0;

            int closestEnemy = plan.GetBoxDistanceToClosestEnemy(tile);
            value += 1.0 / closestEnemy;

            // Example: IAP 10, node cost 4 and weapon IAPCost 5 leave 6, which is enough, so +3.
            int restIap = unit.IAP - node.Cost; // estimate spent IAP
            bool hasEnoughiap = restIap >= unit.GetEquippedWeapon().IAPCost; // guaranteed instant attack?
            bool hasSpottedEnemy = unit.HasSpottedEnemyInLoS(); // guaranteed OA?

            if (hasEnoughiap)
            {
                value += 3;
            }

            // The spotted-enemy check looks from the unit's present position, and here it counts
            // only together with enough IAP, so a target tile reaches at most 6 plus distance.
            // Example: current tile at distance 4 with both gives 9.25, while a move to distance 2
            // with both gives 6.5 and is rejected.
            if (hasEnoughiap && hasSpottedEnemy)
            {
                value += 3;
            }

            return value;
        }
	}
}

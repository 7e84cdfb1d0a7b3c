/*
 * Candidate task that attacks the unit on one tile with the equipped weapon, using normal aiming
 * and no auto-fire. Process turns the task down unless the tile holds a conscious enemy and the
 * weapon can shoot with enough AP; otherwise it adds a bonus for near, weak targets to the fixed
 * base score of 10 and queues the attack command.
 */
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using GarroTix.NetworkedCombatSystem;
using Evtelio.JAF.Items;

namespace EvteLio.Tx.AI
{
	/// <summary>
	/// Attack unit on the neighboring square
	/// </summary>
	public class AttackTask : UnitTask
	{
		private JAFTileModel tile;
		
		public AttackTask(BasePlan plan, JAFUnit unit, JAFTileModel tile) : base(plan, unit)
		{
			this.tile = tile;
		}
		
		public override double GeneralScore
        {
            get
            {
				return 10.0;
            }
        }

        public override bool Process()
        {
			if (tile.IsEmpty())
			{
				return false;
			}
			
			JAFUnit target = tile.Unit;

			if (!target.IsEnemy(unit))
			{
				return false;
			}
			
			if (target.Unconscious)
			{
				return false;
			}

            var weapon = unit.GetEquippedWeapon();

            if (weapon == null)
            {
                return false;
            }
			
			if(!weapon.CanShoot())
			{
				return false;
			}
			
			// The AP cost is checked for the same aiming and fire modes the queued command uses.
			if(unit.AP < weapon.GetAPCost(AimingMode.Normal, AutoFireMode.None))
			{
				return false;
			}
			
			// Example: box distance 2 and target Life 4 give 0.5 + 0.5 = 1.0, so Score becomes 11.
			scoreModifier = EstimateAttackValue(unit, target);
			
			commands.Add(new DecisionCommand(new AttackCommand(weapon, target, AimingMode.Normal, AutoFireMode.None, UnitBodyPart.Random), unit));
			return true;
        }

        private static double EstimateAttackValue(JAFUnit unit, JAFUnit target)
        {
            double value = 0;
            // Both terms grow as distance or remaining life shrink, so closer and weaker targets
            // rank higher.
            value += 1.0 / unit.SafeTile.GetBoxDistance(target.SafeTile);
            value += 2.0 / target.Life;
            
            return value;
        }
	}
}

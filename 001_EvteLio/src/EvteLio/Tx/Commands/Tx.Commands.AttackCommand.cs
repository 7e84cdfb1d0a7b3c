/*
 * Carries out a unit's weapon attack as a command and defines the result objects it reports to the
 * client. StartCommand checks the attacker's AP, then fires one shot, a fixed-count burst or an
 * AP-limited auto stream through weapon.Activate. It sends the collected AttackResult objects to
 * the client, and a later FinishMessage completes the command. An AttackResult is written only
 * through its explicitly implemented IControlAttackResult methods, while its public members only
 * read. It holds one HitRecord per unit or scene object struck.
 */
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Entities.Grid;
using Evtelio.JAF.Items;
using EvteLio.Tx.Commands.Messages;
using EvteLio.Tx.Entities;
using UnityEngine;
using System.Collections.Generic;
using EvteLio.Tx.Combat;

namespace EvteLio.Tx.Commands
{
    public class AttackCommand : Command
    {
        /// <summary>
        /// The attacking unit comes from weapon.GetUnit(), not from the command's entity.
        /// </summary>
        private JAFWeapon weapon;
        private JAFUnit target;
        private AimingMode aimingMode;
        private AutoFireMode autoFireMode;
        /// <summary>
        /// Used only for a single shot; burst and auto shots aim at UnitBodyPart.Random.
        /// </summary>
        private UnitBodyPart bodyPart;

        public AttackCommand(JAFWeapon weapon, JAFUnit target, AimingMode mode, AutoFireMode autoFireMode, UnitBodyPart part)
        {
            this.weapon = weapon;
            this.target = target;
            this.aimingMode = mode;
            this.autoFireMode = autoFireMode;
            this.bodyPart = part;
        }

        public JAFUnit Target
        {
            get { return target; }
        }

        protected override void StartCommand()
        {
            JAFUnit unit = weapon.GetUnit();
            // Burst and auto attacks are forced to Normal aiming before the cost is computed, so
            // aimed modes never combine with automatic fire or change its price.
            if (autoFireMode != AutoFireMode.None)
                aimingMode = AimingMode.Normal;
            int apCost = weapon.GetAPCost(aimingMode, autoFireMode);
            // This check uses GetAPCost for every mode, including auto, which later charges per
            // shot instead. On failure the command ends with an error and no AP is spent.
            if (unit.AP < apCost)
            {
                Debug.LogError("Not enough AP to attack !");
                ApplyTransition(CommandTransitions.ToTerminatedWithError);
                FinishCommand();
                return;
            }
            // A single shot pays its AP before firing, uses shot index 0 and the chosen body part.
            if (autoFireMode == AutoFireMode.None)
            {
                unit.RemoveAP(apCost);
                AttackResult result = weapon.Activate(target, aimingMode, autoFireMode, 0, bodyPart);
                SendClientMessage(new AttackPerformed(result));
            }
            else if (autoFireMode == AutoFireMode.Burst)
            {
                if (!weapon.SupportsBurstFire())
                {
                    Debug.LogError("The weapon " + weapon.Id + " doesn't support burst fire !");
                    ApplyTransition(CommandTransitions.ToTerminatedWithError);
                    FinishCommand();
                    return;
                }
                // A burst pays its whole cost once before firing, so stopping early on a dead
                // target gives no AP back.
                unit.RemoveAP(apCost);
                List<AttackResult> results = new List<AttackResult>();
                // Fires up to BurstFireShotsCount shots with indexes 0, 1, 2 and so on. With a
                // count of 3 and the target dying on the second shot, results holds two entries.
                for (int i = 0; i < TXC.GameRulesSettings.Combat.BurstFireShotsCount; i++)
                {
                    AttackResult result = weapon.Activate(target, aimingMode, autoFireMode, i, UnitBodyPart.Random);
                    results.Add(result);
                    if (target.IsDead())
                        break;
                }
                SendClientMessage(new AutoAttackPerformed(autoFireMode, results));
            }
            else if (autoFireMode == AutoFireMode.Auto)
            {
                if (!weapon.SupportsAutoFire())
                {
                    Debug.LogError("The weapon " + weapon.Id + " doesn't support auto fire !");
                    ApplyTransition(CommandTransitions.ToTerminatedWithError);
                    FinishCommand();
                    return;
                }
                List<AttackResult> results = new List<AttackResult>();
                // The loop has no fixed bound. Shot i costs GetAutoFireAP(i), paid just before it
                // fires, and the loop ends when the unit can't pay the next shot or the target
                // dies. Example: with 7 AP and a cost of 3 per shot, two shots fire and 1 AP is
                // left.
                for (int i = 0; ; i++)
                {
                    int shotAP = weapon.GetAutoFireAP(i);
                    if (unit.AP < shotAP)
                        break;
                    unit.RemoveAP(shotAP);
                    AttackResult result = weapon.Activate(target, aimingMode, autoFireMode, i, UnitBodyPart.Random);
                    results.Add(result);
                    if (target.IsDead())
                        break;
                }
                SendClientMessage(new AutoAttackPerformed(autoFireMode, results));
            }
            else
            {
                Debug.LogError("Unsuported AutoFireMode: " + autoFireMode);
                ApplyTransition(CommandTransitions.ToTerminatedWithError);
                FinishCommand();
            }
            

        }

        /// <summary>
        /// The success paths of StartCommand do not call FinishCommand, so the command stays open
        /// until a FinishMessage arrives. That message marks it finished, lets MissionModel check
        /// whether the mission is over, then closes it. Other messages are ignored.
        /// </summary>
        protected override void ProcessMessage(CommandMessage message)
        {
            if (message is FinishMessage)
            {
                ApplyTransition(CommandTransitions.ToFinished);
                MissionModel.Instance.CheckFinish();
                FinishCommand();
            }
        }

        /// <summary>
        /// Client message for a single shot, wrapping its one AttackResult.
        /// </summary>
        public class AttackPerformed : ClientMessage
        {
            AttackResult result;

            public AttackPerformed(AttackResult result)
                : base()
            {
                this.result = result;
            }

            public AttackResult Result
            {
                get { return result; }
            }
        }

        /// <summary>
        /// Client message for burst or auto fire; Results holds one entry per shot actually fired,
        /// in firing order.
        /// </summary>
        public class AutoAttackPerformed : ClientMessage
        {
            private List<AttackResult> results;
            private AutoFireMode autoFireMode;

            public AutoAttackPerformed(AutoFireMode autoFireMode, List<AttackResult> results)
                : base()
            {
                this.results = results;
                this.autoFireMode = autoFireMode;
            }

            public List<AttackResult> Results
            {
                get { return results; }
            }

            public AutoFireMode AutoFireMode
            {
                get { return autoFireMode; }
            }
        }
    }

    /// <summary>
    /// Result stays None until a hit, a defence or a miss is recorded through IControlAttackResult.
    /// </summary>
    public class AttackResult : IControlAttackResult
    {
        public enum ResultType
        { None, Hit, Defended, Missed };

        private ResultType resultType;
        private JAFUnit attacker;
        private JAFUnit target;
        private JAFWeapon weapon;

        private Vector3 shotFrom;
        private Vector3 shotTo;

        private int attackerXP;

        /// <summary>
        /// One record per unit or object struck; the Hits getter returns this same list.
        /// </summary>
        private List<HitRecord> hits = new List<HitRecord>();

        /// <summary>
        /// Creates new attack result related with specified unit and weapon.
        /// </summary>
        public AttackResult(JAFUnit attacker, JAFWeapon weapon, JAFUnit target)
        {
            this.attacker = attacker;
            this.weapon = weapon;
            this.target = target;
        }

        void IControlAttackResult.AddHitRecord(HitRecord record)
        {
            hits.Add(record);
        }

        void IControlAttackResult.SetTargetHit(Vector3 startPosition, Vector3 endPosition)
        {
            shotFrom = startPosition;
            shotTo = endPosition;
            resultType = ResultType.Hit;
        }

        /// <summary>
        /// A defence leaves ShotFrom and ShotTo unchanged, which is zero unless they were set
        /// earlier.
        /// </summary>
        void IControlAttackResult.SetTargetDefended()
        {
            resultType = ResultType.Defended;
        }

        void IControlAttackResult.SetMissed(Vector3 startPosition, Vector3 endPosition)
        {
            shotFrom = startPosition;
            shotTo = endPosition;
            resultType = ResultType.Missed;
        }

        /// <summary>
        /// XP accumulates across calls, starting from 0.
        /// </summary>
        void IControlAttackResult.AddAttackerXP(int xp)
        {
            attackerXP += xp;
        }

        public JAFUnit Attacker
        {
            get { return this.attacker; }
        }

        public JAFUnit Target
        {
            get { return this.target; }
        }

        public JAFWeapon Weapon
        {
            get { return this.weapon; }
        }

        public ResultType Result
        {
            get { return resultType; }
        }

        public List<HitRecord> Hits
        {
            get { return hits; }
        }

        public Vector3 ShotFrom
        {
            get { return shotFrom; }
        }

        public Vector3 ShotTo
        {
            get { return shotTo; }
        }

        public int AttackerXP
        {
            get { return attackerXP; }
        }

        /// <summary>
        /// True when the result has no weapon, as in CheatCommand's fake attack. The cast to object
        /// compares the reference itself and bypasses any == overload on the weapon type.
        /// </summary>
        public bool CheatMode
        {
            get { return (object)this.Weapon == null; }
        }
    }

    /// <summary>
    /// Records one impact. The constructor used sets HitType, and only the matching Target or
    /// TargetObject is non-null.
    /// </summary>
    public class HitRecord
    {
        private JAFUnit target;
        private GameObject targetObject;

        private HitType hitType;

        private bool targetKilled;

        private int hp;

        private int lifeAfter;

        private RaycastHit hitInfo;
        private bool raycastInfoSet;

        private Vector3 hitPosition = Vector3.zero;

        public HitRecord(JAFUnit target)
        {
            this.target = target;
            this.hitType = HitType.Unit;
        }

        public HitRecord(GameObject obj)
        {
            this.targetObject = obj;
            this.hitType = HitType.Object;
        }

        public JAFUnit Target
        {
            get { return target; }
        }

        public GameObject TargetObject
        {
            get { return targetObject; }
        }

        public HitType HitType
        {
            get { return hitType; }
        }

        public int HP
        {
            get { return hp; }
        }

        public int LifeAfter
        {
            get { return lifeAfter; }
        }

        public bool TargetKilled
        {
            get { return targetKilled; }
        }

        public RaycastHit HitInfo
        {
            get { return hitInfo; }
        }

        public bool RaycastInfoSet
        {
            get { return raycastInfoSet; }
        }

        public Vector3 HitPosition
        {
            // The raycast point wins once SetRaycastHit has been called; otherwise the value
            // assigned here is returned, Vector3.zero by default.
            get { return raycastInfoSet ? hitInfo.point : hitPosition; }
            set { hitPosition = value; }
        }

        /// <summary>
        /// Reads target.Life, so call it after damage is applied and only on a unit record. For
        /// example, a unit left with Life 0 gives LifeAfter 0 and TargetKilled true.
        /// </summary>
        public void SetHit(int hp)
        {
            this.hp = hp;
            this.lifeAfter = target.Life;
            this.targetKilled = this.lifeAfter <= 0;
        }

        public void SetRaycastHit(RaycastHit hit)
        {
            hitInfo = hit;
            raycastInfoSet = true;
        }
    }
}

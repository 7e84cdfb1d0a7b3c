/*
 * Runs developer cheats as a command. KillEmAll builds a weaponless AttackResult and reports it
 * through the same client message as a real single shot.
 */
using EvteLio.Tx.Entities;
using System.Collections;
using EvteLio.Tx.Entities.Units;

namespace EvteLio.Tx.Commands
{
    /// <summary>
    /// Developer shortcut command. KillEmAll kills every unit in Enemies in one fake attack.
    /// </summary>
    public class CheatCommand : Command
    {
        private CheatType cheatType;

        public CheatCommand(CheatType cheatType)
        {
            this.cheatType = cheatType;
        }

        /// <summary>
        /// Each unit in Enemies takes damage equal to its current life and gets a HitRecord.
        /// Enemies must hold at least one element, since the result's target is its first entry,
        /// and every element must be a JAFUnit for the foreach cast.
        /// </summary>
        private AttackResult CheatKillAttack()
        {
            JAFUnit attacker = GetEntity<JAFUnit>();
            JAFUnit target = Enemies[0] as JAFUnit;

            // Passing a null weapon makes CheatMode true on the result, and all shot positions are
            // zero.
            IControlAttackResult attackResult = new AttackResult(attacker, null, target);
            attackResult.SetTargetHit(UnityEngine.Vector3.zero, UnityEngine.Vector3.zero);
            foreach (JAFUnit enemy in Enemies)
            {
                HitRecord hr = new HitRecord(enemy);
                hr.HitPosition = UnityEngine.Vector3.zero;
                // Damage is applied before SetHit so that the record reads the life left after the
                // hit.
                hr.Target.Hit(enemy.Life, attacker);
                hr.SetHit(enemy.Life);
                attackResult.AddHitRecord(hr);
            }
            return attackResult as AttackResult;
        }

        /// <summary>
        /// Must be filled by the caller before the command starts.
        /// </summary>
        public ArrayList Enemies
        {
            get; set;
        }

        protected override void StartCommand()
        {
            if (cheatType == CheatType.KillEmAll)
            {
                AttackResult attackResult = CheatKillAttack();
                SendClientMessage(new AttackCommand.AttackPerformed(attackResult));
            }
            else if (cheatType == CheatType.ShowBoobs)
            {
                Debug.LogError("Cannot find boobs in the game");
            }
        }

        /// <summary>
        /// As in AttackCommand, the command completes only when a FinishMessage arrives, after
        /// MissionModel checks whether the mission is over.
        /// </summary>
        protected override void ProcessMessage(EvteLio.Tx.Commands.Messages.CommandMessage message)
        {
            if (message is Command.FinishMessage)
            {
                ApplyTransition(CommandTransitions.ToFinished);
                EvteLio.Tx.Entities.MissionModel.Instance.CheckFinish();
                FinishCommand();
            }
        }
    }
}

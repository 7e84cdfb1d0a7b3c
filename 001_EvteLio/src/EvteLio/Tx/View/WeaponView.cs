/*
 * Base for weapon visuals. ProcessAttack and ProcessAutoAttack start the shot coroutines on the
 * GameManager, and the default coroutines only call FinishAttack, so a weapon without its own view
 * still completes its attack. Subclasses do their setup in OnAwake, which Awake calls.
 */
using System.Collections;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities.Items;
using static EvteLio.Tx.TXC;
using EvteLio.Tx.View.Entities;
using UnityEngine;

using AnimState = EvteLio.Tx.AnimationSystem.AnimationController.State;


namespace EvteLio.Tx.View
{
    public class WeaponView : MonoBehaviour
    {
        public WeaponView()
            : base()
        {
            
        }

        void Awake()
        {
            OnAwake();
        }

        protected virtual IEnumerator ProcessShot(AttackResult result)
        {
            result.Attacker.FinishAttack();
            yield break;
        }

        protected virtual IEnumerator ProcessAutoShot(AttackCommand.AutoAttackPerformed message)
        {
            // Uses the first result's attacker, so Results needs at least one entry.
            message.Results[0].Attacker.FinishAttack();
            yield break;
        }

        protected virtual void OnAwake()
        {
        }

        public void ProcessAttack(AttackResult result)
        {
            TXC.GameManager.StartCoroutine(ProcessShot(result));
        }

        public void ProcessAutoAttack(AttackCommand.AutoAttackPerformed message)
        {
            TXC.GameManager.StartCoroutine(ProcessAutoShot(message));            
        }
    }
}

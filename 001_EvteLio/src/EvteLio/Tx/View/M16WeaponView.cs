/*
 * Plays the M16's side of an attack. It drives the shooter's shooting animation and fires the
 * muzzle flash and shell through the M16FX on the same GameObject. ShotView then flies the bullet
 * and applies its hits, after which the code shows XP and miss popups and calls FinishAttack.
 * Single shots and bursts share StartShotAnimation and FinishShotAnimation; a burst restarts the
 * shot animation for each result but waits for the actor to go idle only once, at the end. The
 * coroutines are started on the GameManager, so their lifetime follows that object rather than
 * this view.
 */
using System.Collections;
using System.Collections.Generic;
using EvteLio.Tx.AnimationSystem;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using static EvteLio.Tx.TXC;
using EvteLio.Tx.View;
using EvteLio.Tx.View.Entities;
using EvteLio.JAF.UI;
using UnityEngine;
using AnimState = EvteLio.Tx.AnimationSystem.AnimationController.State;
using EvteLio.Tx.Entities.Items;


namespace EvteLio.Tx.View
{
	public class M16WeaponView : WeaponView
	{
		public GameObject M16Model;
		
		M16FX fx;

		public M16WeaponView() : base()
		{
		}
		protected override void OnAwake ()
		{
			fx = GetComponent<M16FX>();
			// The shot coroutines read fx without a check, so the M16FX component has to sit on
			// the same GameObject as this view.
			if (fx == null) {
				Debug.LogError ("Cannot find M16FX script attached to M16!");
			}
		}

		protected override IEnumerator ProcessShot(AttackResult attackResult)
		{
			JAFUnit attacker = attackResult.Attacker;
			UnitEntityView unitView = UnitEntityView.GetInstance(attacker);

			//
			// 1. Start the shooting animation and wait for it to construct.
			yield return TXC.GameManager.StartCoroutine(StartShotAnimation(unitView, attackResult));

			//
			// 2. Spawn bullet effect along with the other animation, but wait a little bit.
			yield return new WaitForEndOfFrame();

			// The spawn position is read after the end-of-frame wait, so the bullet starts from
			// the muzzle as posed by the animation already running.
			Vector3 projectile = fx.projectileSpawnTransform.position;
			fx.FireSingleShot(attackResult.ShotFrom, attackResult.ShotTo);
			// AnimateShot also hands each hit to its handler, so impacts are shown before the
			// popups below.
			yield return TXC.GameManager.StartCoroutine(ShotView.Instance.AnimateShot(attackResult, projectile));
			yield return TXC.GameManager.StartCoroutine(FinishShotAnimation(unitView));
			
			// Popups appear only after the actor is idle again; XP shows on the west side, a miss
			// on the east.
			if (attackResult.AttackerXP > 0)
			{
				TXC.GUIManager.UnitsPanel.GetUnitData(attacker.Id).PopupText("+ " + attackResult.AttackerXP + " xp", UnitData.PopupOrigin.West, UnitData.PopupType.Information, true);
			}

			if (attackResult.Result == AttackResult.ResultType.Missed)
			{
				TXC.GUIManager.UnitsPanel.GetUnitData(attacker.Id).PopupText("Miss", UnitData.PopupOrigin.East, UnitData.PopupType.Missed, true);
			}
			
			// Called only after every visual step and popup of the shot has run.
			attacker.FinishAttack();
		}

		protected override IEnumerator ProcessAutoShot(AttackCommand.AutoAttackPerformed message)
		{
            
			// Every result in the burst is treated as coming from the first result's attacker; an
			// empty Results collection throws here.
			JAFUnit attacker = message.Results[0].Attacker;
			UnitEntityView unitView = UnitEntityView.GetInstance(attacker);
			
            // Each round replays the start of the shot animation and fires its own bullet, with
            // popups per round.
            foreach (AttackResult attackResult in message.Results)
			{
				//
				// 1. Start the shooting animation and wait for it.
				yield return TXC.GameManager.StartCoroutine(StartShotAnimation(unitView, attackResult));
				
				//
				// 2. Spawn bullet effect along with the other animation, but wait a little bit.
				yield return new WaitForEndOfFrame();
                
				Vector3 projectile = fx.projectileSpawnTransform.position;
				fx.FireSingleShot(attackResult.ShotFrom, attackResult.ShotTo);
				yield return TXC.GameManager.StartCoroutine(ShotView.Instance.AnimateShot(attackResult, projectile));

				if (attackResult.AttackerXP > 0)
				{
					TXC.GUIManager.UnitsPanel.GetUnitData(attacker.Id).PopupText("+ " + attackResult.AttackerXP + " xp",
						UnitData.PopupOrigin.West, UnitData.PopupType.Information, true);
				}

				if (attackResult.Result == AttackResult.ResultType.Missed)
				{
					TXC.GUIManager.UnitsPanel.GetUnitData(attacker.Id).PopupText("Miss",
						UnitData.PopupOrigin.East, UnitData.PopupType.Missed, true);
				}
			}


            //
            // 3. Wait until the animation has finished.
            yield return TXC.GameManager.StartCoroutine(FinishShotAnimation(unitView));
			
			attacker.FinishAttack();
		}

		IEnumerator StartShotAnimation(UnitEntityView unitView, AttackResult result)
		{
			ActorControllerInplace actorController = unitView.ActorController;

			actorController.Shoot(result.ShotTo);
			
			// Gives the animator four seconds to reach the shot-playing state; after that, the
			// diagnostics below are logged and the wait ends, so the shot goes ahead anyway.
			float t = Time.time + 4.0f;
			
			while (actorController.currentStateName != "stateShootUpdateShotPlaying")
			{
				if (Time.time > t)
				{
					Debug.LogError(
					"IsShoot==" + !actorController.animator.GetCurrentAnimatorStateInfo(1).IsName("shoot") + "\n" +
					"InTransition==" + actorController.animator.IsInTransition(1) + "\n" +"state = "+actorController.GetCurrentState().Method.Name+"\n" +
								   "Actor="+unitView.Unit.Name, unitView.gameObject);
					break; //failure.                    
				}
				// Yielding an ordinary value resumes the coroutine on the next frame, so the state
				// name is polled once per frame.
				yield return 1;
			}
			
			//wait 2 frames to make sure we're in the "playing" state
			yield return 2;

			// The caller fires the effects only after this extra 0.3 s pause.
			yield return new WaitForSeconds(0.3f);
		}
		
		IEnumerator FinishShotAnimation(UnitEntityView unitView)
		{
			// Polls once per frame with no timeout, so the caller waits for as long as the actor
			// doesn't report idle.
			ActorControllerInplace actorController = unitView.ActorController;

			//wait for animation to finish.
			while (!actorController.IsIdle)
				yield return 1;
		}
	}
}

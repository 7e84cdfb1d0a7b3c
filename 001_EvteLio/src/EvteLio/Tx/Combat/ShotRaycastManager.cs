using System;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.View;
using EvteLio.Tx.View.Entities;
using Evtelio.JAF.Items;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvteLio.Tx.View.Handlers;


namespace EvteLio.Tx.Combat{
	public class ShotRaycastManager {
		//raycastingsetup
		static readonly float raycastRange = 200f;

		#region Singleton

		static ShotRaycastManager instance = null;

		private ShotRaycastManager(){}

		public static ShotRaycastManager Instance
		{
			get{
				if (instance==null)
					instance = new ShotRaycastManager();
				return instance;
			}
		}
		#endregion

		private Vector3 UpdateEndPoint(Vector3 endPoint, Vector3 startPoint, Vector3 candidate) {
			// take the point which is farther away (further the raycast hits)
			float dist1 = Vector3.Distance(endPoint, startPoint);
			float dist2 = Vector3.Distance(candidate, startPoint);
			if (dist2 > dist1) {
				return candidate;
			} else {
				return endPoint;
			}
		}

		/// <summary>
		/// [ShotCommand] Casts the unit hit.
		/// </summary>
		/// <param name="attacker">Attacker.</param>
		/// <param name="weapon">Weapon.</param>
		/// <param name="target">Target.</param>
		/// <param name="targetBodyPart">TargetBodyPart.</param>
		/// <param name="hitTargets">HitTargets.</param>
		/// <param name="startPoint">StartPoint.</param>
		/// <param name="endPoint">EndPoint.</param>
		public void CastUnitHit(JAFUnit attacker, JAFWeapon weapon, JAFUnit target, UnitBodyPart targetBodyPart, out List<HitRecord> hitTargets, out Vector3 startPoint, out Vector3 endPoint) {
			// Process the results
			hitTargets = new List<HitRecord>();

			var attackerUnitView = attacker.View;
			var targetUnitView = target.View;

			// gunshot starting point
			float startHeightRatio = GetShotStartHeight(attacker);
			startPoint = attackerUnitView.transform.position + Vector3.up * TXSetup.blockSize.y * startHeightRatio;
			endPoint = targetUnitView.HitHandler.GetRandomHitPoint(targetBodyPart);

			// raycast
			Vector3 ray = endPoint - startPoint;
			RaycastHit[] hits = Physics.RaycastAll(startPoint, ray, raycastRange, 512);
			bool isHit = false;

			var alreadyMet = new Hashtable();

			// hits order by distance
			Array.Sort(hits, new DistanceComparer(startPoint));

			foreach (var hit in hits) {
				var hitTransform = hit.collider.gameObject;
				var unitView = hitTransform.GetComponentInParents<UnitEntityView> ();
				if (unitView == null) {
					Debug.LogError ("CastUnitHit hit something else than unit: " + hitTransform);
					continue;
				}

				JAFUnit defender = unitView.Unit;
				// ignore shooter
				if (defender == attacker) {
					// The ray starts at the shooter's own position, so its own colliders can be
					// met and are skipped here.
					continue;
				}
				// ignoring dead ones
				if (defender.IsDead()) {
					continue;
				}

				if (defender == target) {
					// This is set before the duplicate check so any collider of the target counts.
					// The ray runs the full range, so units behind the target are recorded too and
					// the end point moves out to the farthest one.
					isHit = true;
				}

				// processing only first hit per unit
				if (alreadyMet[defender.Id] != null) {
					continue;
				}
				alreadyMet [defender.Id] = defender;

				HitRecord hitRecord = new HitRecord (defender);
				hitRecord.SetRaycastHit (hit);
				hitTargets.Add (hitRecord);

				endPoint = this.UpdateEndPoint (endPoint, startPoint, hit.point);
			}

			if (!isHit) {
				// If no collider of the target was met, the target is still recorded at 1.5 block
				// heights above its position, without raycast data.
				Debug.LW ("CastUnitHit didn't hit target unit. Check the colliders are setup properly on the unit. Workarounding issue. Unit: " + target.Dump ());
				var pointHit = targetUnitView.transform.position + Vector3.up * TXSetup.blockSize.y * 1.5f;
				endPoint = this.UpdateEndPoint (endPoint, startPoint, pointHit);
				HitRecord hitRecordLastTry = new HitRecord (target);
				hitRecordLastTry.HitPosition = pointHit;
				hitTargets.Add (hitRecordLastTry);
			}
		}

		/// <summary>
		/// [ShotCommand] Casts the unit miss.
		/// </summary>
		/// <param name="attacker">Attacker.</param>
		/// <param name="weapon">Weapon.</param>
		/// <param name="target">Target.</param>
		/// <param name="hitTargets">OutParam HitTargets.</param>
		/// <param name="startPoint">OutParam start.</param>
		/// <param name="endPoint">OutParam end.</param>
		public void CastUnitMiss(JAFUnit attacker, JAFWeapon weapon, JAFUnit target, out List<HitRecord> hitTargets, out Vector3 startPoint, out Vector3 endPoint) {
			// Process the results
			hitTargets = new List<HitRecord>();

			var attackerUnitView = attacker.View;
			var targetUnitView = target.View;

			// gunshot starting point
			var startHeightRatio = GetShotStartHeight (attacker);
			startPoint = attackerUnitView.transform.position + Vector3.up * TXSetup.blockSize.y * startHeightRatio;

			endPoint = targetUnitView.HitHandler.GetRandomMissPoint(attackerUnitView);

			// raycast
			Vector3 ray = endPoint - startPoint;
			// This mask adds layer 0 to the 512 mask used for hits. Any hit without a
			// UnitEntityView ends the shot at that point.
			RaycastHit[] hits = Physics.RaycastAll(startPoint, ray, raycastRange, 513);

			// hits order by distance
			Array.Sort(hits, new DistanceComparer(startPoint));

			Hashtable alreadyMet = new Hashtable();
			Hashtable metUnits = new Hashtable();

			foreach (var hit in hits) {
				var hitTransform = hit.collider.gameObject;

				// Hits are keyed by GameObject here; units are also tracked below so a unit with
				// colliders on several objects is recorded only once.
				if (alreadyMet[hitTransform.GetInstanceID()] != null) {
					continue;
				}
				alreadyMet [hitTransform.GetInstanceID()] = hitTransform;

				var unitView = hitTransform.GetComponentInParents<UnitEntityView> ();
				if (unitView != null) {
					var defender = unitView.Unit;
					// ignore shooter
					if (defender == attacker) {
						continue;
					}
					// ignore target
					if (defender == target) {
						Debug.LW ("Hit target during the miss raycast. Igntoring, but check your parameters.");
						continue;
					}
					// ignoring dead ones
					if (defender.IsDead ()) {
						continue;
					}
					// processing only first hit per unit
					if (metUnits[defender.Id] != null) {
						continue;
					}
					metUnits [defender.Id] = defender;
					HitRecord hitRecord = new HitRecord (defender);
					hitRecord.SetRaycastHit (hit);
					hitTargets.Add (hitRecord);
				} else {
					HitRecord hitRecord = new HitRecord (hitTransform);
					hitRecord.SetRaycastHit (hit);
					hitTargets.Add (hitRecord);
					endPoint = hit.point;
					break;
				}
				endPoint = UpdateEndPoint (endPoint, startPoint, hit.point);
			}
			if (hitTargets.Count == 0) {
				// If nothing was met, the end point is set to the start plus 200 times the
				// start-to-miss-point vector.
				endPoint = startPoint + (ray * raycastRange);
			}
		}

		/// <summary>
		/// Gets the shot start height.
		/// </summary>
		/// <returns>The shot start height.</returns>
		/// <param name="attacker">Attacker.</param>
		public static float GetShotStartHeight(JAFUnit attacker) {
			// Returns a ratio of block height above the unit's position. A crouching unit with a
			// block height of 2 fires from 3 above its position.
			if (attacker.Stance == UnitStance.Proning) {
				return 0.5f;
			} else if (attacker.Stance == UnitStance.Crouching) {
				return 1.5f;
			} else {
				return 2f;
			}
		}

		class DistanceComparer : IComparer<RaycastHit>
		{
			Vector3 startPoint;

            public DistanceComparer(Vector3 startPoint) {
                this.startPoint = startPoint;
			}

			public int Compare(RaycastHit x, RaycastHit y)
			{
				float distX = Vector3.Distance (startPoint, x.point);
				float distY = Vector3.Distance (startPoint, y.point);
				// Orders by ascending distance from the start. Equal distances compare as 0, and
				// since Array.Sort is unstable, their order is unspecified.
				if (distX > distY) {
					return 1;
				} else if (distX < distY) {
					return -1;
				} else {
					return 0;
				}
			}
		}
	}
}

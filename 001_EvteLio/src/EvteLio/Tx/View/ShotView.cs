/*
 * Flies a bullet object from the muzzle through each hit position of an attack and hands every hit
 * to its handler as the bullet reaches it. Object hits go to EnvironmentHitHandler, and all other
 * hits go to the target view's hit handler. Other code reaches it through Instance, which Awake
 * sets.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvteLio.Tx.Commands;
using static EvteLio.Tx.TXC;

namespace EvteLio.Tx.View
{
	public class ShotView : MonoBehaviour
	{
		/// <summary>
		/// Speed in scene units per second; for example, a 9-unit leg takes 9 / 45 = 0.2 s.
		/// </summary>
		public static readonly float bulletSpeed = 45.0f;
		public GameObject bulletPrefab;

		public GameObject bloodSprayPrefab; //The blood in the air

		public static ShotView Instance { get; private set; }

		void Awake ()
		{
			Instance = this;
		}

		void ProcessHit (HitRecord hit, AttackResult result)
		{	
			if (hit.HitType == HitType.Object) {
				EnvironmentHitHandler.Instance.ProcessHit (hit);
			} else {
				hit.Target.View.HitHandler.ProcessHit (hit, result);
			}
		}

		IEnumerator MoveBullet (Transform bulletTransform, Vector3 startPos, Vector3 nextPos, bool destroyAfter)
		{
			float lerpValue = 0.0f;
			float distance = Vector3.Distance (startPos, nextPos);
			// Legs per second; a zero distance makes this infinite, so the loop ends after its
			// first frame.
			float frequency = ShotView.bulletSpeed / distance;
			while (lerpValue <= 1.0f) {
				Vector3 currentPos = Vector3.Lerp (startPos, nextPos, lerpValue);
				bulletTransform.position = currentPos;
				yield return new WaitForEndOfFrame ();

				//For the next lerp
				lerpValue += Time.deltaTime * frequency;
			}
			// The loop stops once lerpValue passes 1, so the bullet is snapped onto the exact end
			// point.
			bulletTransform.position = nextPos;
			if (destroyAfter)
				Destroy (bulletTransform.gameObject);
		}

		public IEnumerator AnimateShot (AttackResult result, Vector3 projectile)
		{
			Vector3 direction = (result.ShotTo - projectile).normalized;

			GameObject bullet = Instantiate (bulletPrefab, projectile, Quaternion.LookRotation(direction)) as GameObject;
			Transform bulletTransform = bullet.transform;
			Vector3 startPos = projectile;
			Vector3 nextPos;
            
			// With no hits, the bullet flies to ShotTo on its own and destroys itself there; this
			// coroutine waits a fixed 0.5 s rather than for the flight.
			if (result.Hits.Count == 0) {
				nextPos = result.ShotTo;
				TXC.GameManager.StartCoroutine (MoveBullet (bulletTransform, startPos, nextPos, true));
                yield return new WaitForSeconds(0.5f);
			}

			foreach (HitRecord hit in result.Hits) {
				nextPos = hit.HitPosition;
				// Each leg starts where the previous hit was, and the hit is processed only after
				// the bullet arrives.
				yield return TXC.GameManager.StartCoroutine (MoveBullet (bulletTransform, startPos, nextPos, false));

				startPos = nextPos;
				ProcessHit(hit, result);				
			}

			// When there are hits, the bullet stays alive across all legs and is removed here.
			if (result.Hits.Count > 0) {
                Destroy(bullet);
			}
			yield break;
		}
	}
}

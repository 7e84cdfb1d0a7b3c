/*
 * Records an attack's outcome: a hit or a miss with the ray's start and end points, individual hit
 * records, a defended target and the XP the attacker earns.
 */
using UnityEngine;

namespace EvteLio.Tx.Commands
{
	public interface IControlAttackResult
	{
		void SetTargetHit(Vector3 startPosition, Vector3 endPosition);
		void SetMissed(Vector3 startPosition, Vector3 endPosition);
		void AddHitRecord(HitRecord record);
		void SetTargetDefended();

		void AddAttackerXP(int xp);
	}
}

using System.Collections.Generic;
using EvteLio.Tx.Commands;
using EvteLio.Tx.View.Entities;
using UnityEngine;

namespace EvteLio.Tx.View.Handlers
{
	/// <summary>
	/// Where a unit can be hit: its body colliders (every collider of the unit but the interactive
	/// ones such as the select plane), the body part under the cursor or behind a collider, aim
	/// points for hits and misses, and the body's reaction when a shot lands.
	/// </summary>
	public class UnitHitHandler : MonoBehaviour
	{
		private UnitEntityView unitView;
		private List<Collider> bodyColliders = new List<Collider>();

		public List<Collider> BodyColliders
		{
			get { return bodyColliders; }
		}

		public void Init(UnitEntityView unitView)
		{
			this.unitView = unitView;
			bodyColliders.Clear();
			foreach (Collider col in GetComponentsInChildren<Collider>())
			{
				if (col.GetComponent<Interaction.InteractiveEntity>() == null)
				{
					bodyColliders.Add(col);
				}
			}
		}

		/// <summary>
		/// The body part under the mouse, or Random when the cursor is on no part of this unit.
		/// </summary>
		public UnitBodyPart GetHoveredBodyPart()
		{
			Camera cam = CameraManager.Instance.GetActiveCamera();
			Ray ray = cam.ScreenPointToRay(Input.mousePosition);
			float nearest = Mathf.Infinity;
			UnitBodyPart part = UnitBodyPart.Random;
			foreach (RaycastHit hit in Physics.RaycastAll(ray, Mathf.Infinity))
			{
				if (hit.distance < nearest && bodyColliders.Contains(hit.collider))
				{
					nearest = hit.distance;
					part = GetBodyPartFromCollider(hit.collider);
				}
			}
			return part;
		}

		/// <summary>
		/// Read from the collider's name (head, legs, else torso); Undefined for a collider that is
		/// not this unit's.
		/// </summary>
		public UnitBodyPart GetBodyPartFromCollider(Collider col)
		{
			if (col == null || !bodyColliders.Contains(col))
			{
				return UnitBodyPart.None;
			}
			string name = col.name.ToLower();
			if (name.Contains("head") || name.Contains("neck"))
			{
				return UnitBodyPart.Head;
			}
			if (name.Contains("leg") || name.Contains("thigh") || name.Contains("calf") || name.Contains("knee") || name.Contains("foot"))
			{
				return UnitBodyPart.Legs;
			}
			return UnitBodyPart.Torso;
		}

		/// <summary>
		/// A collider of the wanted part picked at random; without one, a point at that part's
		/// height above the unit.
		/// </summary>
		public Vector3 GetRandomHitPoint(UnitBodyPart bodyPart)
		{
			var candidates = new List<Collider>();
			foreach (var col in bodyColliders)
			{
				if (bodyPart == UnitBodyPart.Random || GetBodyPartFromCollider(col) == bodyPart)
				{
					candidates.Add(col);
				}
			}
			if (candidates.Count > 0)
			{
				return candidates[Random.Range(0, candidates.Count)].transform.position;
			}
			float height = 1.2f;
			if (bodyPart == UnitBodyPart.Head)
			{
				height = 1.7f;
			}
			else if (bodyPart == UnitBodyPart.Legs)
			{
				height = 0.5f;
			}
			return transform.position + Vector3.up * TXSetup.blockSize.y * height;
		}

		/// <summary>
		/// A point beside the unit as seen from the attacker, half to one block to the left or the
		/// right, so the shot passes it.
		/// </summary>
		public Vector3 GetRandomMissPoint(UnitEntityView attackerView)
		{
			Vector3 target = transform.position + Vector3.up * TXSetup.blockSize.y * 1.2f;
			Vector3 direction = target - attackerView.transform.position;
			direction.y = 0;
			Vector3 side = Vector3.Cross(Vector3.up, direction.normalized);
			float sign = Random.Range(0, 2) == 0 ? -1f : 1f;
			return target + side * sign * Random.Range(0.5f, 1f) * TXSetup.blockSize.x + Vector3.up * Random.Range(-0.3f, 0.6f);
		}

		/// <summary>
		/// Blood at the hit point, then the body flinches, or falls when this shot killed the unit.
		/// </summary>
		public void ProcessHit(HitRecord hit, AttackResult result)
		{
			if (ShotView.Instance != null && ShotView.Instance.bloodSprayPrefab != null)
			{
				GameObject blood = Instantiate(ShotView.Instance.bloodSprayPrefab, hit.HitPosition, Quaternion.identity) as GameObject;
				Destroy(blood, 2f);
			}

			var actor = unitView.ActorController;
			if (actor == null || !actor.enabled)
			{
				return;
			}
			if (hit.TargetKilled)
			{
				Vector3 force = (hit.HitPosition - result.Attacker.View.transform.position).normalized;
				actor.Die(unitView, force, hit);
			}
			else
			{
				actor.Hit();
			}
		}
	}
}

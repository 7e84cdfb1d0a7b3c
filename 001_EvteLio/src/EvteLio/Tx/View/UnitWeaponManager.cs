/*
 * Creates, tracks and destroys the weapon models attached to a unit's view, and routes attack
 * results to the weapon's view component. Init stores the UnitEntityView, and UpdateView rebuilds
 * the model from the unit's equipped weapon. Models hang under weaponParent or secondWeaponParent,
 * one per slot, and instantiatedObjects maps weapon ids to them. The FX lookups and attack
 * handlers search that map, so they find a weapon only after it has been instantiated.
 */
using UnityEngine;
using Evtelio.JAF.Items;
using System.Collections.Generic;
using EvteLio.Tx.View;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.AnimationSystem;
using EvteLio.Tx.Commands;

namespace EvteLio.Tx.View
{
	using EvteLio.Tx.View.Entities;

	public class UnitWeaponManager : MonoBehaviour
	{
		public Transform weaponParent;
		public Transform secondWeaponParent;

		private bool weaponVisible = true;

		/// <summary>
		/// Keyed by weapon id; a second copy of the same id is stored under id + "_2".
		/// </summary>
		private Dictionary<string, GameObject> instantiatedObjects = new Dictionary<string, GameObject>();

		private UnitEntityView um;

		private global::PlayerUnit playerUnit;

		/// <summary>
		/// Stops coroutines and destroys every tracked weapon object, skipping entries Unity
		/// already destroyed, then empties the map.
		/// </summary>
		public void Cleanup()
		{
			StopAllCoroutines();
			foreach(GameObject o in instantiatedObjects.Values)
			{
				if(o != null)
				{
					Destroy(o);
				}
			}
			instantiatedObjects.Clear();
		}

		/// <summary>
		/// Must be called before UpdateView or the FX and attack lookups, since they read um.
		/// </summary>
		public void Init(UnitEntityView um)
		{
			this.um = um;
			this.UpdateView();
		}

		/// <summary>
		/// Does nothing when HasWeapon says the current state already matches. Otherwise the
		/// highlight handler is disabled while the model is swapped, and the actor controller
		/// switches to Rifle for any weapon id or to None for an empty one.
		/// </summary>
		private void UpdateWeapons(string weaponId)
		{
			if(this.HasWeapon(weaponId))
			{
				return;
			}

			um.DisableHighlightHandler();
			DestroyOldWeapon();
			UpdateWeaponsInternal(weaponId, string.Empty, string.Empty, 1);
			um.EnableHighlightHandler();

			if (weaponId != string.Empty)
			{
				um.ActorController.ChangeWeapon(ActorControllerInplace.WeaponChosen.Rifle);
			}
			else
			{
				um.ActorController.ChangeWeapon(ActorControllerInplace.WeaponChosen.None);
			}
		}

		/// <summary>
		/// An empty id stands for "no weapon equipped" throughout this class.
		/// </summary>
		public void UpdateView()
		{
			string id = string.Empty;
			JAFUnitItem weapon = um.Unit.GetEquippedWeapon();
			if (weapon != null)
			{
				id = weapon.Id;
			}
			this.UpdateWeapons(id);
		}

		/// <summary>
		/// Only MeshRenderers under the primary slot are changed. Reading renderer.material gives
		/// each renderer its own material instance.
		/// </summary>
		public void SetWeaponShader(Shader shader)
		{
			if (weaponParent == null)
			{
				return;
			}
			Component[] renderers = weaponParent.GetComponentsInChildren(typeof(MeshRenderer));
			foreach (Renderer renderer in renderers)
			{
				renderer.material.shader = shader;
			}
		}

		public T GetWeaponFX<T>(JAFWeapon weapon) where T : MonoBehaviour
		{
			GameObject obj = this.GetWeaponObject(weapon);
			if (obj == null)
			{
				return null;
			}
			return obj.GetComponent<T>();
		}

		/// <summary>
		/// Scans every tracked object in both slots and collects each one that has a T component.
		/// </summary>
		public List<T> GetAllWeaponFX<T>(JAFWeapon weapon) where T : MonoBehaviour
		{
			List<T> weaponFX = new List<T>();
			foreach (GameObject go in instantiatedObjects.Values)
			{
				T fx = go.GetComponent<T>();
				if (fx == null)
				{
					continue;
				}
				weaponFX.Add(fx);
			}
			return weaponFX;
		}

		private GameObject GetWeaponObject(JAFWeapon weapon)
		{
			if (weapon == null)
			{
				return null;
			}

			if (instantiatedObjects == null)
			{
				return null;
			}
			GameObject weaponObj;
			if (!instantiatedObjects.TryGetValue(weapon.Id, out weaponObj))
			{
				return null;
			}
			return weaponObj;
		}

		/// <summary>
		/// Falls back to the unit's GetItem&lt;JAFWeapon&gt; result when nothing is equipped.
		/// </summary>
		public GameObject GetWeaponObject()
		{
			JAFWeapon weapon = um.Unit.GetEquippedWeapon();

			if (weapon == null)
			{
				weapon = um.Unit.GetItem<JAFWeapon>();
			}
			return GetWeaponObject(weapon);
		}

		public void SetPlayerUnit(global::PlayerUnit playerUnit)
		{
			this.playerUnit = playerUnit;
		}

		/// <summary>
		/// A unit set through SetPlayerUnit takes precedence over the one the entity reports.
		/// </summary>
		private global::PlayerUnit GetPlayerUnit()
		{
			if (this.playerUnit != null)
			{
				return this.playerUnit;
			}
			return um.Unit.GetPlayerUnit();
		}

		/// <summary>
		/// The second slot takes weaponId2 if given, otherwise shieldId. In this class it is always
		/// called with empty second and shield ids and scale 1.
		/// </summary>
		private void UpdateWeaponsInternal(string weaponId1, string weaponId2, string shieldId, float scale)
		{
			DestroyOldWeapon();

			if (weaponId1 != string.Empty)
			{
				this.InstantiateWeaponPrefab(weaponId1, this.weaponParent, scale);
			}

			if (weaponId2 != string.Empty)
			{
				this.InstantiateWeaponPrefab(weaponId2, this.secondWeaponParent, scale);
			}
			else if (shieldId != string.Empty)
			{
				this.InstantiateWeaponPrefab(shieldId, this.secondWeaponParent, scale);
			}

			this.UpdateWeaponVisibleState();
		}

		/// <summary>
		/// Spawns a model only into an empty slot, so each slot holds at most one weapon. The model
		/// is placed at the slot origin, rotated 90 degrees on X and scaled uniformly. The prefab
		/// must carry an M16WeaponView, whose model gets a layer chosen by the unit's faction.
		/// </summary>
		private void InstantiateWeaponPrefab(string weaponId, Transform parentTransform, float scale)
		{
			if (parentTransform == null)
			{
				return;
			}
			if (parentTransform.childCount == 0)
			{
				string prefabId = this.GetPrefabId(weaponId);
				GameObject weaponPrefab = global::WeaponPrefabs.Instance.GetPrefab(prefabId);

				if(weaponPrefab == null)
				{
					global::Debug.LogError("Weapon prefab not found for weaponId " + weaponId);
					return;
				}

				GameObject weaponObj = (GameObject)Instantiate(weaponPrefab);
				weaponObj.name = prefabId;
				weaponObj.transform.parent = parentTransform;
				weaponObj.transform.localPosition = Vector3.zero;
				weaponObj.transform.localEulerAngles = new Vector3(90, 0, 0);
				weaponObj.transform.localScale = Vector3.one * scale;
				global::ActionViewHelper.SetLayerRecursively(weaponObj, 15);

				GameObject weaponModel = weaponObj.GetComponent<M16WeaponView>().M16Model;

				if (um.Unit.Faction == UnitFaction.PMC)
				{
					global::ActionViewHelper.SetLayerRecursively(weaponModel, 21); //WeaponPMC
				}
				else if (um.Unit.Faction == UnitFaction.OPFOR)
				{
					global::ActionViewHelper.SetLayerRecursively(weaponModel, 22); //WeaponOPF
				}
				else
				{
					global::ActionViewHelper.SetLayerRecursively(weaponModel, 23); //WeaponBLU
				}

				if(!this.instantiatedObjects.ContainsKey(weaponId))
				{
					this.instantiatedObjects[weaponId] = weaponObj;
				}
				else
				{
					this.instantiatedObjects[weaponId + "_2"] = weaponObj;
				}
			}
		}

		private string GetPrefabId(string weaponId)
		{
			return weaponId;
		}

		public void UpdateWeaponVisibleState()
		{
			UpdateWeaponVisibleStateSingle(weaponParent);
			UpdateWeaponVisibleStateSingle(secondWeaponParent);
		}

		/// <summary>
		/// Only the slot's first child is considered, and all of its renderers are switched to
		/// weaponVisible.
		/// </summary>
		private void UpdateWeaponVisibleStateSingle(Transform parentTransform)
		{
			if (parentTransform == null || parentTransform.childCount == 0)
			{
				return;
			}
			Transform weapon = parentTransform.GetChild(0);
			Component[] renderers = weapon.GetComponentsInChildren(typeof(Renderer));
			foreach (Renderer renderer in renderers)
			{
				renderer.enabled = this.weaponVisible;
			}
		}

		/// <summary>
		/// For an empty id this is true when nothing is instantiated. For any other id it is true
		/// when that id is tracked. For example, with "rifle" tracked, HasWeapon("rifle") is true
		/// and HasWeapon("") is false.
		/// </summary>
		private bool HasWeapon(string id)
		{
			if(id == string.Empty)
			{
				return this.instantiatedObjects.Count == 0;
			}
			else
			{
				return this.instantiatedObjects.Count > 0 && this.instantiatedObjects.ContainsKey(id);
			}
		}

		/// <summary>
		/// Clears the id map as well, so lookups miss until a new weapon is instantiated.
		/// </summary>
		private void DestroyOldWeapon()
		{
			DestroyOldWeaponSingle(weaponParent);
			DestroyOldWeaponSingle(secondWeaponParent);
			this.instantiatedObjects.Clear();
		}

		private void DestroyOldWeaponSingle(Transform parentTransform)
		{
			if (parentTransform == null)
			{
				return;
			}
			if (parentTransform.transform.childCount > 0)
			{
				Transform oldWeapon = parentTransform.GetChild(0);
				// Destroy is deferred to the end of the frame, so unparenting first empties the
				// slot at once. This lets InstantiateWeaponPrefab's childCount check pass in the
				// same call.
				oldWeapon.parent = null;
				Destroy(oldWeapon.gameObject);
			}
		}

		/// <summary>
		/// An attack without a weapon goes to the cheat path. If the weapon has no WeaponView,
		/// FinishAttack is called right away so the attack still completes.
		/// </summary>
		public void HandleAttack(AttackResult result)
		{
			var weapon = result.Weapon;
			if(weapon == null)
			{
				//Cheat attack
				this.ProcessCheatAttack(result);
				return;
			}

			WeaponView view = this.GetWeaponFX<WeaponView>(weapon);
			if (view == null)
			{
				result.Attacker.FinishAttack();
			}
			else
			{
				view.ProcessAttack(result);
			}
		}

		/// <summary>
		/// Only the first result's weapon and attacker are used.
		/// </summary>
		public void HandleAutoAttack(AttackCommand.AutoAttackPerformed message)
		{
			var weapon = message.Results[0].Weapon;
			if (weapon == null)
			{
				Debug.LogError("Weapon is null for auto attack !");
				return;
			}
			
			WeaponView view = this.GetWeaponFX<WeaponView>(weapon);
			if (view == null)
			{
				message.Results[0].Attacker.FinishAttack();
			}
			else
			{
				view.ProcessAutoAttack(message);
			}
		}

		/// <summary>
		/// Only hits on units reach the defender's HitHandler, and FinishAttack is called once
		/// after all hits.
		/// </summary>
		private void ProcessCheatAttack(AttackResult result)
		{
			foreach (var hitResult in result.Hits)
			{
				if (hitResult.HitType != HitType.Unit)
				{
					continue;
				}
				var defender = hitResult.Target;
				defender.View.HitHandler.ProcessHit(hitResult, result);
			}
			result.Attacker.FinishAttack();
		}
	}
}

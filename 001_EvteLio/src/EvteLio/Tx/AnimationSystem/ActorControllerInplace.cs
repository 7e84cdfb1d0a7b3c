/*
 * Drives a unit's Animator and transform through a state machine held as a delegate. Each
 * LateUpdate runs the current state method, which either waits for the animator to reach a named
 * state or moves on to the next state, often running it in the same frame. The public commands
 * ChangeStance, ChangeWeapon, ReadyWeaponToggle, Shoot and Hit act only while idle, and each just
 * picks a first state. stateIdle starts path following when waypoints exist, or an in-place turn
 * when currentDirection differs from endDirection. A path is a linked list of Waypoint objects
 * walked tile by tile, and the movement handler is told of each tile switch and of completion.
 * InitHandler must be called before anything runs, and Die hands the body over to physics.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.View;
using EvteLio.Tx.View.Entities;
using EvteLio.Tx.View.Handlers;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Helpers;

namespace EvteLio.Tx.AnimationSystem
{
	public class ActorControllerInplace : MonoBehaviour
	{

		/// <summary>
		/// Hashed animator parameter IDs shared by every controller. Init returns at once after its
		/// first run, so each Awake can call it.
		/// </summary>
		protected static class AnimatorIDs
		{
			public const int layerCombat = 2;
			public const int layerCombatRifle = 3;
			public static int layerWeapon = 1;

			public static int forward;
			public static int turnAngle;
			public static int absTurnAngle;
			public static int instantTurnAngle;
			public static int absInstantTurnAngle;
			public static int unitStance;
			public static int playOnce;
			public static int weaponState;
			public static int weaponChosen;
			public static int weaponReady;
			public static int hit;
			static bool initted;

			public static void Init()
			{
				if(initted) return;
				forward = Animator.StringToHash("forward");
				turnAngle = Animator.StringToHash("turnAngle");
				absTurnAngle = Animator.StringToHash("absTurnAngle");
				instantTurnAngle = Animator.StringToHash("instantTurnAngle");
				absInstantTurnAngle = Animator.StringToHash("absInstantTurnAngle");
				unitStance = Animator.StringToHash("unitStance");
				playOnce = Animator.StringToHash("playOnce");
				weaponState = Animator.StringToHash("weaponState");
				weaponChosen = Animator.StringToHash("weaponChosen");
				weaponReady = Animator.StringToHash("weaponReady");
				hit = Animator.StringToHash("hit");
				initted = true;
			}
		}
		/// <summary>
		/// Must be assigned before Start, since Start and every state call it directly.
		/// </summary>
		public UnityEngine.Animator animator;
		protected UnitMovementHandler movementHandler;
		protected bool initted;

		/// <summary>
		/// Degrees per second, set by RotateSetup from the turn size and stance, and used by
		/// RotateInplace.
		/// </summary>
		float rotationSpeed;
		/// <summary>
		/// endDirection is the facing wanted once the current action ends; currentDirection is the
		/// facing the state machine believes it has. stateIdle starts a turn whenever they differ.
		/// </summary>
		Direction endDirection;
		Direction currentDirection;

		public bool IsIdle { get; private set; }
		public bool weaponReady { get; protected set; }
		protected Rigidbody weaponRigidbody;

		/// <summary>
		/// nextWeapon holds ChangeWeapon's request until stateChangeWeaponUpdate1 commits it to
		/// currentWeapon.
		/// </summary>
		protected WeaponChosen currentWeapon = WeaponChosen.Rifle;
		protected WeaponChosen nextWeapon;
		public enum WeaponChosen
		{
			None,
			Rifle
		}

		public enum WeaponState
		{
			idle,
			shoot,
			reload,
			changeWeapon,
		}

		/// <summary>
		/// States chain calls within one LateUpdate, so stateUpdateTile can be reached twice in a
		/// frame; this frame stamp keeps a waypoint from being advanced twice.
		/// </summary>
		int lastFrame = -1;

		protected UnityEngine.Transform adjustedAimTarget;
		protected UnityEngine.Transform aimTarget;
		/// <summary>
		/// Shared by all controllers; each non-NPC controller eases its own currentCombatLayerValue
		/// toward it.
		/// </summary>
		public static float combatLayerValue;
		private float currentCombatLayerValue;
		float weaponBlendWeight = 1;
		float weaponBlendTarget = 1;

		bool IsNPC;
		/// <summary>
		/// Written to the "forward" float; IsRunning maps true to 2 and false to 1.
		/// </summary>
		protected float forwardSpeed = 1f;

		System.Action _currentState;
		#region DEBUG VALUES

		private static readonly float deathForce = 10f;
		public string currentStateName { get; private set; }
		/// <summary>
		/// Assigning null would throw, because the setter reads value.Method. IsIdle is only
		/// updated here.
		/// </summary>
		private System.Action currentState
		{
			get { return _currentState; }
			set
			{
				currentStateName = value.Method.Name;
				if(_currentState != null) {
					Debug.Log(10," - state changed: "+_currentState.Method.Name+" -> "+currentStateName,gameObject);
				} else {
					Debug.Log(10, " - state changed: none -> " + currentStateName, gameObject);
				}

			    // Delegates made from the same instance method on the same object compare equal,
			    // so this check holds even though each assignment creates a new delegate.
			    if(value == stateIdle) IsIdle = true;
			    else IsIdle = false;
			    _currentState = value;
			}
		}
		#endregion

		#region MAIN WAYPOINT LIST VARS
		protected Waypoint _currentWaypoint;
		/// <summary>
		/// Head of the path list; the setter ignores assigning the value it already holds.
		/// </summary>
		Waypoint currentWaypoint
		{
			get { return _currentWaypoint; }
			set
			{
				if(_currentWaypoint == value) return;
				if(_currentWaypoint != null)
				{
					if(value != null) Debug.Log(10,"waypoint changed to ",gameObject);
					else Debug.Log(10,"waypoint changed to null");
				}
				else
				{
					if(value != null) Debug.Log(10,"waypoint changed to ", gameObject);
					else Debug.Log(10,"waypoint changed to null");
				}

				_currentWaypoint = value;

			
			}
		}
		#endregion

		protected void Awake()
		{
			AnimatorIDs.Init();

			currentWaypoint = null;
			// The state is set before InitHandler runs, but LateUpdate ignores it until initted is
			// true.
			currentState = stateIdle;

			adjustedAimTarget = new GameObject("adjustedAimTarget").transform;
			// Parented to the parent rather than this transform, so they do not inherit the
			// rotations this controller applies.
			adjustedAimTarget.parent = transform.parent;
			aimTarget = new GameObject("aimTarget").transform;
			aimTarget.parent = transform.parent;
		}

		void Start()
		{
			// Each unit starts idle at a random normalized time, so units spawned together do not
			// animate in step.
			animator.CrossFade("idle", 0, 0, UnityEngine.Random.Range(0f, 1f));
			IsRunning = true;
		}


		#region API FUNCTIONS

		public float lookAtWeight;
		public float lookAtWeightTarget;

		/// <summary>
		/// Until this is called, initted stays false and LateUpdate does nothing.
		/// </summary>
		public void InitHandler(UnitMovementHandler movementHandler)
		{
			this.movementHandler = movementHandler;
			Init();
		}
		/// <summary>
		/// Runs once. It aligns yaw to the unit's stored angle and zeroes the local position, so
		/// the controller sits at its parent's origin.
		/// </summary>
		void Init()
		{
			if (!initted)
			{
				transform.eulerAngles = new Vector3(0, (float)movementHandler.GetUnitView().Unit.Angle,0);
				transform.localPosition = Vector3.zero;

				// The yaw is snapped to the nearest of eight 45 degree directions. For example, a
				// yaw of 130 gives 130/45 = 2.89, which rounds to 3; above 337.5 it wraps to 0.
				endDirection = currentDirection = (Direction)(Mathf.RoundToInt(transform.eulerAngles.y / 45f) % 8);

				IsNPC = movementHandler.GetUnitView().Unit.Faction == UnitFaction.NPC;
				// NPCs start with the weapon layer at weight 0, and LateUpdate also skips their
				// combat and look-at layers.
				if(IsNPC) weaponBlendTarget = weaponBlendWeight = 0;
				else weaponBlendTarget = weaponBlendWeight = 1;

				initted = true;
			}
		}

		/// <summary>
		/// Cuts the path after the current waypoint, so the unit finishes only the tile it is on.
		/// endDirection is replaced by that waypoint's end direction, discarding any earlier Turn
		/// call.
		/// </summary>
		public void ClearWaypoints()
		{
			Debug.Log(10, "ClearWaypoints()");
			if (currentWaypoint != null)
			{
				//First waypoint can only go forward
				currentWaypoint.nextWaypoint = null;
				currentWaypoint.Init(currentWaypoint.startPosition, stance, IsRunning);

				endDirection = currentWaypoint.endDirection;
			}
		}

		/// <summary>
		/// Builds waypoints into a linked list. An empty array throws at waypoints[0]. When a path
		/// already exists, a first point within 0.2 of the current waypoint is dropped: current at
		/// (1,0,1) with input [(1.1,0,1),(2,0,1)] appends only (2,0,1), and a single near point
		/// returns with no change.
		/// </summary>
		public void AppendWayPoints(Vector3[] waypoints)
		{
			Debug.Log(10, "-- AppendWayPoints (Vector3[] waypoints) : " + waypoints.Length);

			Waypoint waypoint = new Waypoint(this);

			waypoint.worldPosition = waypoints[0];
			int beginAt = 1;

			if(currentWaypoint==null)
			{
				Debug.Log(10,"currentWaypoint==null");
				currentWaypoint = waypoint;
			}
			else
			{
				if (Vector3.Distance(currentWaypoint.worldPosition,waypoint.worldPosition)<0.2f)
				{
					if(waypoints.Length<2) return;
					waypoint.worldPosition = waypoints[1];
					beginAt = 2;
				}
				// New points are linked after the tail, so a path being walked keeps its remaining
				// waypoints.
				currentWaypoint.GetLastWaypoint().nextWaypoint = waypoint;
			}
		


			for(int i=beginAt; i<waypoints.Length; ++i)
			{
				Waypoint w = new Waypoint(this);
				w.worldPosition = waypoints[i];
				waypoint.nextWaypoint = w;
				waypoint = w;
			}

			//First waypoint can only go forward
			currentWaypoint.Init(transform.position, stance, IsRunning);

			//Update the start angle based on real position
			currentWaypoint.startAngle = transform.eulerAngles.y;
			// The final facing comes from the tail waypoint, replacing any earlier Turn call.
			endDirection = currentWaypoint.GetLastWaypoint().endDirection;

		}

		public System.Action GetCurrentState()
		{
			return currentState;
		}

		public WeaponChosen GetCurrentWeapon()
		{
			return currentWeapon;
		}

		//After completion of path, controller faces this direction
		public void Turn(Direction direction)
		{
			endDirection = direction;
		}
		/// <summary>
		/// Only sets endDirection. The rotation happens later, when stateIdle or the shoot states
		/// see the mismatch.
		/// </summary>
		public void TurnTowards(Vector3 worldPosition)
		{
			// The world angle is rounded to one of the 45 degree sectors. For example, 100 degrees
			// gives 100/45 = 2.22, which becomes direction 2; above 337.5 it wraps to 0.
			Vector3 target = (worldPosition - transform.position);
			float angle = AngleHelper.AngleFromVector(target.z, target.x);
			float degrees = AngleHelper.NormalizeDegrees(angle * Mathf.Rad2Deg);

			int direction = Mathf.RoundToInt(degrees / 45) % 8;

			Turn((Direction)direction);
		}


		public virtual void Reload()
		{

		}

		/// <summary>
		/// The stance parameter is written at once, so the stance property reports the new stance
		/// before the animation finishes. The weapon is lowered as part of the change.
		/// </summary>
		public void ChangeStance(UnitStance stance)
		{
			if (currentState != stateIdle) return;

			animator.SetInteger(AnimatorIDs.unitStance, (int)stance);

			weaponReady = false;
			animator.SetBool(AnimatorIDs.weaponReady, false);

			currentState = stateChangeStance;
		}
		/// <summary>
		/// The animator's integer parameter is the only store of stance.
		/// </summary>
		public UnitStance stance
		{
			get { return (UnitStance)(animator.GetInteger(AnimatorIDs.unitStance)); }
		}


		public bool IsRunning
		{
			get{return forwardSpeed==2;}

			set{forwardSpeed=value?2:1;}
		}

		public void ChangeWeapon(WeaponChosen weapon)
		{
			if (currentState != stateIdle) return;

			nextWeapon = weapon;
			currentState = stateChangeWeapon;
		}

		/// <summary>
		/// Only records the wanted flag; stateReadyWeapon pushes it to the animator and waits for
		/// the matching idle state.
		/// </summary>
		public void ReadyWeaponToggle(bool ready)
		{
			if(currentState != stateIdle) return;

			weaponReady = ready;
			currentState = stateReadyWeapon;
		}

		/// <summary>
		/// The target's angle is measured in local space. If its centered value is more than 45 in
		/// magnitude (e.g. -60), endDirection is turned toward the target; at 30, the unit shoots
		/// without turning.
		/// </summary>
		public void Shoot(Vector3 targetWorldPosition)
		{
			if (currentState != stateIdle) return;

			Vector3 relativeTarget = transform.InverseTransformPoint(targetWorldPosition);

			float angle = AngleHelper.AngleFromVector(relativeTarget.z, relativeTarget.x);
			float deltaAngle = AngleHelper.CenterDegrees(angle * Mathf.Rad2Deg);

			if (Mathf.Abs(deltaAngle) > 45) TurnTowards (targetWorldPosition);

			// The return value is unused here. The call places adjustedAimTarget, which LateUpdate
			// feeds to the look-at.
			GetAdjustedAimTarget(targetWorldPosition);

			currentState = stateShoot;
		}

		/// <summary>
		/// Any exception is caught and logged, so a failure partway leaves whatever steps already
		/// ran. Without body colliders, it returns with the animator already disabled and no
		/// ragdoll.
		/// </summary>
		public void Die(UnitEntityView targetView,Vector3 force,HitRecord hitRecord)
		{
			try
			{

				// The death state plays its events (the death sound) before the animator stops.
				animator.CrossFade("death", 0, 0, 0f);
				// A zero-length update applies the death crossfade before the animator is
				// disabled.
				animator.Update(0f);
				// Disabling the component stops LateUpdate, so the state machine no longer moves
				// the transform.
				enabled = false;
				animator.enabled = false;


				if(targetView.HitHandler.BodyColliders == null || targetView.HitHandler.BodyColliders.Count==0)
				{
					Debug.LogError(10,"Unit does not have ragdoll setup!!", gameObject);
					return;
				}
				foreach(Collider col in targetView.HitHandler.BodyColliders)
				{

					if(col.rigidbody == null)
						continue;

					// Velocities are cleared before the impulse, so only the death force moves the
					// body.
					col.rigidbody.velocity = Vector3.zero;
				}

				weaponRigidbody = targetView.WeaponManager.GetWeaponObject().AddComponent<Rigidbody>();
			  M16WeaponView weaponView = weaponRigidbody.GetComponent<M16WeaponView>();

				ActionViewHelper.SetLayerRecursively(weaponView.M16Model, 15);

				Rigidbody hitBone;
				// The raycast's hit rigidbody takes the force when there is one; otherwise the
				// pelvis bone does. Either way the freeze coroutine runs after 5 seconds.
				if(hitRecord.RaycastInfoSet && hitRecord.HitInfo.rigidbody != null)
				{
					hitBone = hitRecord.HitInfo.rigidbody;
					TXC.GameManager.StartCoroutine(FreezeRagdoll(targetView,5f,hitBone));
				}else {
					//shooting air don't knock in back
					hitBone = transform.FindChild("Bones/MarinePelvis").rigidbody;
					TXC.GameManager.StartCoroutine(FreezeRagdoll(targetView,5f,hitBone));
				}
				//Setup rag doll
				ActionViewHelper.SetLayerRecursively(transform.parent.gameObject, 9);
				// Force is scaled by deathForce: a force of (0,0,2) gives an impulse of (0,0,20).
				hitBone.AddForce(force * deathForce, ForceMode.Impulse);

				//Setup gun
				weaponRigidbody.isKinematic = false;
				weaponRigidbody.transform.parent = null;
				weaponRigidbody.useGravity = true;
			}
			catch(System.Exception e)
			{
				Debug.LogError("Error when calling Die on unit: "+e.Message+" "+e.StackTrace+" (probably harmless)");
			}

		}

		/// <summary>
		/// Started on TXC.GameManager. After the delay it freezes every body rigidbody, places a
		/// random blood decal under the hit bone, maybe spawns flies, and reparents the weapon.
		/// </summary>
		IEnumerator FreezeRagdoll(UnitEntityView targetView,float time,Rigidbody hitBone)
		{
			
			yield return new WaitForSeconds(time);
			//Freeze in place
			foreach(Collider col in targetView.HitHandler.BodyColliders)
			{
				
				Rigidbody r = col.rigidbody;
				if(r==null) continue; // this check for die() being called twice
				r.constraints = RigidbodyConstraints.FreezeAll;
			}
			// Random.Range with ints excludes the upper bound, so the index stays inside a
			// non-empty array; an empty array would throw.
			GameObject bloodSplatter = ViewManager.Instance.bloodSplatterDeathPrefab[UnityEngine.Random.Range(0,ViewManager.Instance.bloodSplatterDeathPrefab.Length)];
			// The decal takes the hit bone's x and z and sits 0.01 above the grid plane.
			GameObject blood = Instantiate(bloodSplatter,new Vector3(hitBone.position.x,TXC.Grid.position.y + 0.01f,hitBone.position.z),Quaternion.identity) as GameObject;
			
			blood.tag = GameTags.Decals.ToString();
			Vector3 tempEuler = new Vector3(0,UnityEngine.Random.Range(0,360),0);
			blood.transform.eulerAngles = tempEuler;
			float randomRoll = UnityEngine.Random.Range(0f,1f);
			// With ChanceToSpawnFliesOnDeath at 0.25, about one death in four spawns flies, placed
			// at the unit's x and z on y = 0.
			if(randomRoll < TXC.GameRulesSettings.Combat.ChanceToSpawnFliesOnDeath)
			{
				GameObject[] fliesPrefabs = ViewManager.Instance.fliesDeathPrefab;
				Vector3 ground = new Vector3(targetView.transform.position.x,0f,targetView.transform.position.z);
				GameObject flies = Instantiate(fliesPrefabs[UnityEngine.Random.Range(0,fliesPrefabs.Length)], ground, Quaternion.identity) as GameObject;
				
				flies.tag = GameTags.Decals.ToString();
				flies.name = "Death Flies";
			}

			weaponRigidbody.transform.parent = transform;

		}


		/// <summary>
		/// Runs stateHitStart immediately, so the hit trigger is set in the same frame.
		/// </summary>
		public void Hit()
		{
			if (currentState != stateIdle) return;

			currentState = stateHitStart;
			currentState();
		}
		#endregion



		#region ANIMATOR / STATE MACHINE


		/// <summary>
		/// Runs after the animator's update each frame, so the states read the animator state just
		/// evaluated.
		/// </summary>
		void LateUpdate()
		{
			if(!initted) return;

			currentState();
			// Eases by deltaTime*4. At 60 fps that is about 0.067 per frame, so a weight going
			// from 1 to 0 is near 0.5 after ten frames.
			weaponBlendWeight = Mathf.Lerp(weaponBlendWeight,weaponBlendTarget,Time.deltaTime*4);
			animator.SetLayerWeight(AnimatorIDs.layerWeapon,weaponBlendWeight);

			if(!IsNPC)
			{
				currentCombatLayerValue = Mathf.Lerp(currentCombatLayerValue,combatLayerValue,Time.deltaTime*6);
				animator.SetLayerWeight(AnimatorIDs.layerCombat,currentCombatLayerValue);
				// The rifle combat layer is scaled by the weapon weight, so it fades out as the
				// weapon is put away.
				animator.SetLayerWeight(AnimatorIDs.layerCombatRifle,currentCombatLayerValue*weaponBlendWeight);

				// Look-at calls are made only while the weight is still moving toward its target.
				if(!Mathf.Approximately(lookAtWeight,lookAtWeightTarget))
				{
					lookAtWeight = Mathf.Lerp(lookAtWeight,lookAtWeightTarget,Time.deltaTime*4);

					animator.SetLookAtPosition(adjustedAimTarget.position);
					animator.SetLookAtWeight(lookAtWeight,1f,1f,1f,0.5f);
				}
			}
		}
		#endregion





		#region DEBUG FUNCTIONS
		void OnDrawGizmos()
		{
			if(currentWaypoint != null)
			{
				Gizmos.DrawWireSphere(currentWaypoint.worldPosition, 0.1f);
				// Walks the whole list from the current waypoint, drawing each segment.
				for(Waypoint current=currentWaypoint; current != null; current = current.nextWaypoint)
				{
					current.DrawPath();
				}
			}
		}

		#endregion



		#region STATE MACHINE COMMANDS
		/// <summary>
		/// A pending path takes priority over a pending turn. currentDirection is set before
		/// turning because stateTurnInplace rotates toward it.
		/// </summary>
		void stateIdle()
		{
			if(currentWaypoint != null)
			{
				currentState = stateStartPath;
				currentState();
			}

			else if(currentDirection != endDirection)
			{
				currentDirection = endDirection;
				currentState = stateTurnInplace;
				currentState();
			}
			
		}

		/// <summary>
		/// A raised weapon is lowered first. stateReadyWeapon then returns to stateIdle, which
		/// re-enters here because the waypoint is still set.
		/// </summary>
		void stateStartPath()
		{
			if(weaponReady)
			{
				weaponReady = false;
				currentState = stateReadyWeapon;
				return;
			}

			animator.SetFloat(AnimatorIDs.forward, forwardSpeed);

			if(currentWaypoint.endPosition != currentDirection)
			{
				// Standing or crouching units snap to the first waypoint's direction; proning
				// units turn in place with forward at 0.
				if (stance != UnitStance.Proning)
				{
					currentDirection = currentWaypoint.endPosition;
					// Directions are multiples of 45, so direction 3 sets a yaw of 135.
					transform.eulerAngles = new Vector3(0, (int)currentDirection * 45, 0);
					currentWaypoint.startAngle = (int)currentDirection * 45;
					animator.SetInteger(AnimatorIDs.instantTurnAngle, 0);
				}
				else
				{
					animator.SetFloat(AnimatorIDs.forward, 0);
					//Turning
					currentState = stateTurnInplace;
					currentState();
					return;
				}
			}
			currentState = stateStartTile;
		}

		void stateStartTile()
		{
			// A waypoint whose progress is already 1 ends at once, without an update frame.
			if (currentWaypoint.progress < 1f)
			{
				animator.SetFloat(AnimatorIDs.forward, forwardSpeed);
				currentState = stateUpdateTile;
				currentState();
			}
			else
			{
				currentState = stateTileEnded;
				currentState();
			}
		}
		
		/// <summary>
		/// The waypoint computes the position and yaw for this frame's time step. When progress
		/// reaches 1, the turn parameters are zeroed and the tile ends in the same frame.
		/// </summary>
		void stateUpdateTile()
		{
			if (lastFrame == Time.frameCount)
				return;
			lastFrame = Time.frameCount;

			Vector3 position;
			float angle;

			currentWaypoint.Update(Time.deltaTime, out position, out angle);

			transform.position = position;
			transform.eulerAngles = new Vector3(0, angle, 0);
			animator.SetFloat(AnimatorIDs.turnAngle, angle); //Needed for IK smooth resetting
			animator.SetFloat(AnimatorIDs.forward, forwardSpeed);

			if (currentWaypoint.progress < 1f)
			{
				return;
			}
			animator.SetFloat(AnimatorIDs.turnAngle, 0); //Needed for IK smooth resetting
			animator.SetInteger(AnimatorIDs.instantTurnAngle, 0);
			currentState = stateTileEnded;
			currentState();
		}


		/// <summary>
		/// Takes the finished waypoint's direction as the facing, then moves to the next waypoint.
		/// The next tile's update waits one frame because of the lastFrame guard.
		/// </summary>
		void stateTileEnded()
		{
			currentDirection = currentWaypoint.endDirection;

			currentWaypoint = currentWaypoint.nextWaypoint;

			if (currentWaypoint == null)
			{
				// At the path end, forward drops to 0, and a rotation runs first if the facing
				// differs from endDirection.
				animator.SetFloat(AnimatorIDs.forward, 0);
				if (endDirection == currentDirection)
				{
					currentState = statePathEnded;
				}
				else
				{
					currentState = stateRotateAtEndOfPath;
				}
				currentState();

				return;
			}

			movementHandler.SwitchToNextTile();
			currentState = stateStartTile;
			currentState();
		}

		void stateRotateAtEndOfPath()
		{
			if (RotateInplace((int)endDirection * 45))
			{
				currentState = statePathEnded;
				currentState();
				return;
			}
		}


		/// <summary>
		/// Waits until layer 0 is settled in "idle". The state is set to idle before
		/// CompleteMovement, so calls it makes into this controller find it idle.
		/// </summary>
		void statePathEnded()
		{


			if (animator.IsInTransition(0))
			{
				return;
			}

			if (!animator.GetCurrentAnimatorStateInfo(0).IsName("idle"))
			{
				return;
			}
			currentDirection = endDirection;
			currentState = stateIdle;

			movementHandler.CompleteMovement();
		}

		/// <summary>
		/// A raised weapon is lowered first. With a waypoint, the target is that waypoint's end
		/// direction; otherwise it is the endDirection stateIdle copied in.
		/// </summary>
		void stateTurnInplace()
		{
			if (weaponReady)
			{
				currentState = stateTurnInplaceUnready;
				currentState();
				return;
			}

			if(currentWaypoint != null)
			{
				currentDirection = currentWaypoint.endDirection;
			}


			RotateSetup(currentDirection);


			currentState = stateTurnInplaceUpdate;
		}

		/// <summary>
		/// RotateSetup's turn angle stays in the animator only until this first update, which sets
		/// it back to 0.
		/// </summary>
		void stateTurnInplaceUpdate()
		{
			animator.SetInteger(AnimatorIDs.instantTurnAngle, 0);
			animator.SetFloat(AnimatorIDs.forward, 0);

			if (RotateInplace((int)currentDirection * 45))
			{
				animator.SetInteger(AnimatorIDs.instantTurnAngle, 0);
				// With more waypoints, the path restarts from the turned pose. Otherwise the
				// waypoint is dropped, so a one-waypoint path ends with only the turn.
				if(currentWaypoint != null && currentWaypoint.nextWaypoint != null)
				{
					currentWaypoint.startAngle = transform.eulerAngles.y;
					currentWaypoint.Init(transform.position, stance, IsRunning);

					currentState = stateStartPath;
				}
				else
				{
					animator.SetFloat(AnimatorIDs.forward, 0);
					currentWaypoint = null;
					currentState = stateIdle;
				}
				
			}
		}

		/// <summary>
		/// Holds the weapon flag down until the animator is in plain "idle", then resumes the turn
		/// in the same frame.
		/// </summary>
		void stateTurnInplaceUnready()
		{
			animator.SetBool(AnimatorIDs.weaponReady, false);

			if (animator.IsInTransition(0))
			{
				return;
			}

			if (!animator.GetCurrentAnimatorStateInfo(0).IsName("idle"))
			{
				return;
			}
			weaponReady = false;
			currentState = stateTurnInplace;
			currentState();
		}

		/// <summary>
		/// Waits until layer 0 is out of transition, in "idle", and tagged with the current stance.
		/// </summary>
		void stateChangeStance()
		{
			if (animator.IsInTransition(0))
				return;

			if (!animator.GetCurrentAnimatorStateInfo(0).IsName("idle"))
				return;


			if (stance == UnitStance.Standing && !animator.GetCurrentAnimatorStateInfo(0).IsTag("Standing"))
			{
				return;
			}

			if (stance == UnitStance.Proning && !animator.GetCurrentAnimatorStateInfo(0).IsTag("Proning"))
			{
				return;
			}

			if (stance == UnitStance.Crouching && !animator.GetCurrentAnimatorStateInfo(0).IsTag("Crouching"))
			{
				return;
			}

			currentState = stateIdle;

			//WEIRD WAY OF REFRESHING
			UnitEntityView view = movementHandler.GetUnitView();

			TXI.CommandManager.SendCommandMessage (view.Unit, new Command.FinishMessage ());
			TXC.GameManager.SoftUpdateView(view);
		}



		/// <summary>
		/// The change runs over three states: set changeWeapon here, commit the weapon once the
		/// transition ends, then wait for "idle".
		/// </summary>
		void stateChangeWeapon()
		{
			animator.SetInteger(AnimatorIDs.weaponState, (int)WeaponState.changeWeapon);
			currentState = stateChangeWeaponUpdate1;
		}

		void stateChangeWeaponUpdate1()
		{
			//Wait until we are back in the idle state
			if (animator.IsInTransition(0))
			{
				return;
			}

			currentWeapon = nextWeapon;
			
			// Choosing None fades the weapon layer to 0; any weapon fades it back to 1.
			if(nextWeapon == WeaponChosen.None) weaponBlendTarget = 0;
			else weaponBlendTarget = 1;
			
			animator.SetInteger(AnimatorIDs.weaponState, (int)WeaponState.idle);
			currentState = stateChangeWeaponUpdate2;

			currentState();
		}

		void stateChangeWeaponUpdate2()
		{
			//Wait until we are back in the idle state
			if (animator.IsInTransition(0))
			{
				return;
			}

			if (!animator.GetCurrentAnimatorStateInfo(0).IsName("idle"))
			{
				return;
			}
			currentState = stateIdle;
		}



		/// <summary>
		/// Keeps pushing the wanted flag, and returns to idle only when the animator shows
		/// "ready_idle" for raised or "idle" for lowered.
		/// </summary>
		void stateReadyWeapon()
		{
			animator.SetBool(AnimatorIDs.weaponReady, weaponReady);

			if (animator.IsInTransition(0))
			{
				return;
			}
			if (weaponReady)
			{
				if (!animator.GetCurrentAnimatorStateInfo(0).IsName("ready_idle"))
				{
					return;
				}
			}
			else
			{
				if (!animator.GetCurrentAnimatorStateInfo(0).IsName("idle"))
				{
					return;
				}
			}
			currentState = stateIdle;
		}

		/// <summary>
		/// endDirection here comes from Shoot's TurnTowards. If it differs from the facing, the
		/// weapon is lowered and the unit turns before shooting.
		/// </summary>
		void stateShoot()
		{
			
			if(currentDirection != endDirection)
			{
				if(weaponReady) currentState = stateShootUnready;
				else currentState = stateShootTurn;
			}
			else
			{
				currentState = stateShootStart;
			}
			currentState();
		}

		/// <summary>
		/// The weapon is raised and the look-at fades in while the shot plays.
		/// </summary>
		void stateShootStart()
		{

			lookAtWeightTarget = 1;
			weaponReady = true;
			animator.SetBool(AnimatorIDs.weaponReady, true);

			animator.SetInteger(AnimatorIDs.weaponState, (int)WeaponState.shoot);
			currentState = stateShootUpdate;
		}
		
		void stateShootUpdate()
		{
			//Wait until we are back in the idle state
			if (animator.IsInTransition(0))
			{
				return;
			}


			if (!animator.GetCurrentAnimatorStateInfo(0).IsName("shoot"))
			{
				return;
			}

			// weaponState is reset once "shoot" is reached, so the shot plays only once.
			animator.SetInteger(AnimatorIDs.weaponState, (int)WeaponState.idle);
			currentState = stateShootUpdateShotPlaying;
		}

		void stateShootUpdateShotPlaying()
		{
			// The unit stays weapon-ready afterward; only the look-at target drops to 0.
			if (!animator.GetCurrentAnimatorStateInfo(0).IsName("ready_idle"))
			{
				return;
			}
			lookAtWeightTarget = 0;


			currentState = stateIdle;
		}

		void stateShootUnready()
		{
			animator.SetBool(AnimatorIDs.weaponReady, false);

			if (animator.IsInTransition(0))
			{
				return;
			}

			if (!animator.GetCurrentAnimatorStateInfo(0).IsName("idle"))
			{
				return;
			}
			weaponReady = false;
			currentState = stateShootTurn;
			currentState();
		}

		void stateShootTurn()
		{
			// The state is set before RotateSetup so the update can run in this frame.
			currentState = stateShootTurnUpdate;
			RotateSetup(endDirection);

			currentState();
		}

		void stateShootTurnUpdate()
		{
			if (RotateInplace((int)endDirection * 45))
			{
				animator.SetInteger(AnimatorIDs.instantTurnAngle, 0);//temporary
				currentDirection = endDirection;
				currentState = stateShootStart;
			}
		}



		void stateHitStart()
		{
			animator.SetTrigger(AnimatorIDs.hit);
			currentState = stateHitUpdate;
		}

		/// <summary>
		/// Returns to idle at the first frame that is out of transition and not in a state tagged
		/// "hit".
		/// </summary>
		void stateHitUpdate()
		{
			if (animator.IsInTransition(0))
			{
				return;
			}

			if(!animator.GetCurrentAnimatorStateInfo(0).IsTag("hit")) 
			{
				currentState = stateIdle;
			}
		}
		#endregion



		#region UTIL COMMANDS

		/// <summary>
		/// Sends the signed turn as a rounded integer, and takes a rotation speed for its rounded
		/// size and the current stance.
		/// </summary>
		void RotateSetup(Direction direction)
		{
			float angle = AngleHelper.CenterDegrees((int)direction * 45 - transform.eulerAngles.y);
			animator.SetInteger(AnimatorIDs.instantTurnAngle, Mathf.RoundToInt(angle));

			rotationSpeed = RootMotionTiming.GetRotationSpeed(Mathf.RoundToInt(Mathf.Abs(angle)), stance);
		}
		/// <summary>
		/// Steps are capped at the remaining angle. With a speed of 180 and deltaTime 0.02, the
		/// step is 3.6; once the remaining angle is under 2, the yaw snaps to the target and true
		/// is returned.
		/// </summary>
		bool RotateInplace(float targetAngle)
		{
			float deltaAngle = AngleHelper.CenterDegrees(targetAngle - transform.eulerAngles.y);

			float speedThisFrame = Time.deltaTime * rotationSpeed;
			if (speedThisFrame > Mathf.Abs(deltaAngle))
				speedThisFrame = Mathf.Abs(deltaAngle);


			//Close enough
			if (Mathf.Abs(deltaAngle) < 2)
			{
				transform.eulerAngles = new Vector3(0, targetAngle, 0);
				return true;
			}

			speedThisFrame *= Mathf.Sign(deltaAngle);

			transform.Rotate(0, (float)speedThisFrame, 0);

			return false;
		}

		/// <summary>
		/// Returns true only once the animator sits in the state matching toReady; weaponReady is
		/// committed at that point.
		/// </summary>
		bool SetReadyUpdate(bool toReady)
		{
			animator.SetBool(AnimatorIDs.weaponReady, toReady);

			if (animator.IsInTransition(0))
			{
				return false;
			}
			if (toReady)
			{
				if (!animator.GetCurrentAnimatorStateInfo(0).IsName("ready_idle"))
				{
					return false;
				}
			}
			else
			{
				if (!animator.GetCurrentAnimatorStateInfo(0).IsName("idle"))
				{
					return false;
				}
			}
			weaponReady = toReady;
			return true;
		}

		/// <summary>
		/// aimTarget holds the raw point. adjustedAimTarget is that point rotated 8 degrees about
		/// the vertical axis through the unit, so a point 10 units away shifts about 1.4 sideways.
		/// </summary>
		Vector3 GetAdjustedAimTarget (Vector3 position)
		{
			aimTarget.position = position;

			adjustedAimTarget.position = position;

			adjustedAimTarget.RotateAround(transform.position, Vector3.up, 8);

			return adjustedAimTarget.position;
		}
		#endregion
	}
}

/*
 * Keeps a unit's scene object in step with its game-model unit. InitView parks the object at
 * ViewManager.FarPosition, then wires up the customizer, hit, highlight, weapon, movement and
 * interaction components and a world-space panel chosen by faction. Each UpdateView call refreshes
 * the portrait and, while movement is idle, snaps the object to the unit's tile. The first time it
 * sees the unit dead it runs ProcessDeath, which sets alive to false so later updates stop early.
 * FixedUpdate polls enemy and NPC visibility about once a second. Turning is eased in LateUpdate
 * toward either a fixed yaw or a look point, while SmoothLookCoroutine offers a coroutine form
 * capped at two seconds.
 */
using UnityEngine;
using System.Collections;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Entities.Grid;
using Evtelio.JAF.Items;
using System.Collections.Generic;
using EvteLio.Tx.AnimationSystem;
using EvteLio.Tx.View.Interaction;
using EvteLio.Tx.View.Handlers;

namespace EvteLio.Tx.View.Entities {
	public class UnitEntityView : EntityView {
		public GameObject unitModel;
		
		/// <summary>
		/// Cached by InitValues and used by the position and rotation code; it is unset until
		/// InitView has run.
		/// </summary>
		private Transform thisTransform;
		// needed to get actions callbacks
		private ActorControllerInplace actorController;
		/// <summary>
		/// Created in InitViewObjects; the visibility poll fades its sprite and ProcessDeath
		/// deactivates it.
		/// </summary>
		private UIWidget worldspacePanel;
		private UnitInteractionView interactionView;
		private UnitMovementHandler movementHandler;
		private UnitHitHandler hitHandler;
		private CustomizedCharacter customizer;
		private EvteLio.Tx.View.UnitWeaponManager weaponManager = null;
		private EvteLio.Tx.View.Interaction.DeadInventoryPackInteractiveEntity deadInventoryPack = null;
		private HighlightableObject highlightHandler;
		/// <summary>
		/// Records whether the renderers are currently off, so the visibility poll only acts when
		/// visibility changes.
		/// </summary>
		private bool unitHidden = false;
		/// <summary>
		/// Set to false once by ProcessDeath; UpdateView and TempUpdateVisibility then return
		/// early, so death handling runs a single time.
		/// </summary>
		private bool alive = true;
		/// <summary>
		/// Starts at -1 so the first FixedUpdate polls at once; after each poll it is reset to one
		/// second.
		/// </summary>
		private float updateVisibilityTimer = -1;
		
	#region SmoothTurnAndLook
		/// <summary>
		/// Used as Time.deltaTime * 6 for the Slerp fraction. At 60 fps that is 0.1, so each frame
		/// closes about a tenth of the remaining angle.
		/// </summary>
		public static readonly float smoothLookDamping = 6;
		//should the body be smoothly turning now
		private bool smoothTurning = false;
		//helper field for smmoothLook method - used to store the target rotation into
		private Quaternion targetTurn = Quaternion.identity;
		/// <summary>
		/// Yaw-only rotation toward lookPoint, computed once when a look starts and used by
		/// LateUpdate and both yaw-only helpers.
		/// </summary>
		private Quaternion lookRotation = new Quaternion();
		/// <summary>
		/// Vector3.zero means no look is pending: LateUpdate tests for it and StopSmoothLook writes
		/// it back.
		/// </summary>
		private Vector3 lookPoint = Vector3.zero;
		
	#endregion SmoothTurnAndLook
		
		public UnitMovementHandler MovementHandler { get { return movementHandler; } }
		public UnitHitHandler HitHandler { get { return hitHandler; } }
		public CustomizedCharacter Customizer { get { return customizer; } }
		
		public JAFUnit Unit {
			// Fetched through GetEntity on every access rather than cached.
			get {return GetEntity<JAFUnit>();}
		}
		
		public UnitWeaponManager WeaponManager { get { return weaponManager; } }
		public DeadInventoryPackInteractiveEntity DeadInventoryPack { get { return deadInventoryPack; } }
		
	#region StaticMethods
		public static UnitEntityView GetInstance(JAFUnit unit) {
			return TXC.GetUnitView(unit);
		}
	#endregion StaticMethods
		
		public ActorControllerInplace ActorController { get { return actorController; } }
		

		private void Awake() {
		}
		
		
		protected override void InitView() {
			// Parking far away first keeps the model out of sight until UpdatePosition places it
			// on its tile.
			transform.position = ViewManager.FarPosition;
			// InitValues runs first so thisTransform is cached before anything can use it.
			InitValues();
			InitViewObjects();
			InitBehaviours();
		}
		
		
	#region UpdateView
		public override void UpdateView () {
			if(!enabled) {
				return;
			}
			if(Unit == null) {
				Debug.LogError("Called update unit on the non-init or garbage UnitManager! Check the code!");
				return;
			}
			// Runs before the movement check, so the portrait refreshes even while the unit is
			// moving.
			TXC.GUIManager.UnitsPanel.UpdatePortrait(Unit);
			// if begin movement - do not process other updates
			if(movementHandler.State != UnitMovementHandler.MovementState.Idle) {
				return;
			}
			UpdatePosition();
			// A SafeTileId of -1 stops the update here, after positioning but before death,
			// selection and equipment are handled.
			if(Unit.SafeTileId == -1) {
				return;
			}
			
			if(!alive) {
				return;
			}
			
			// ProcessDeath clears alive, so this branch fires once; after that the check at the
			// alive test returns first.
			if(Unit.IsDead()) {
				ProcessDeath();
				return;
			}
			
			UpdateAnimation();
			
			UpdateSelectedState();
			
			if(weaponManager != null) {
				weaponManager.UpdateView();
			}
			
			if(customizer != null) {
				// Re-applies equipped items on every update whenever a customizer exists, even one
				// that was not initialised because it was disabled.
				customizer.UpdateFromEquippedItems(Unit);
			}
		}
		
		
	#endregion UpdateView
		
		// опрос видимости лоченных врагов вместо срабатывания события
		void TempUpdateVisibility() {
			if(!alive || !enabled || Unit == null) {
				return;
			}
			
			if(Unit.IsDead()) {
				return;
			}
			
			// BAD HACK FOR THE DEMO!
			if(Unit.Faction == UnitFaction.Enemies || Unit.Faction == UnitFaction.NPC) {
				// The unitHidden checks make each branch fire once per change. A change switches
				// every child renderer and the panel sprite alpha, and tells the interaction view.
				if(Unit.IsVisibleByEnemy() && unitHidden) {
					foreach(var smr in unitModel.GetComponentsInChildren<Renderer>()) {
						smr.enabled = true;
					}
					unitHidden = false;
					worldspacePanel.GetComponentInChildren<UISprite>().alpha = 1;
					interactionView.OnUnitShow();
				}
				else if(!Unit.IsVisibleByEnemy() && !unitHidden) {
					foreach(var smr in unitModel.GetComponentsInChildren<Renderer>()) {
						smr.enabled = false;
					}
					unitHidden = true;
					worldspacePanel.GetComponentInChildren<UISprite>().alpha = 0;
					interactionView.OnUnitHide();
				}
			}
		}
		
		void FixedUpdate() {
			// temp!
			if(updateVisibilityTimer <= 0) {
				TempUpdateVisibility();
				updateVisibilityTimer = 1;
			} else {
				updateVisibilityTimer -= Time.fixedDeltaTime;
			}
		}
		
		public void Grayout(bool isGrayedOut) {
			// Convert.ToInt32 maps true to 1 and false to 0, so _OOLOS is set to 1.0 or 0.0.
			float grayValue = System.Convert.ToInt32(isGrayedOut);
			// A fresh block is built on each call and applied only to SkinnedMeshRenderers;
			// SetPropertyBlock replaces whatever block each renderer had before.
			MaterialPropertyBlock block = new MaterialPropertyBlock();
       		block.AddFloat("_OOLOS", grayValue);
       		foreach(var smr in unitModel.GetComponentsInChildren<SkinnedMeshRenderer>()) {
				smr.SetPropertyBlock(block);
			}
			TXC.GUIManager.UnitsPanel.SetWorldSpacePanelGrayout(Unit.Id, isGrayedOut);	
		}
		
		public void DisableHighlightHandler() {
			highlightHandler.enabled = false;
		}
		
		public void EnableHighlightHandler() {
			highlightHandler.enabled = true;
		}
		
		public void SetWallOutlineColor(GameLayers unitLayer) {
			// Expects a child named Bones directly under unitModel.
			var unitBones = unitModel.transform.FindChild("Bones").gameObject;
			// Order matters: the whole model gets the given layer first, then the Bones subtree is
			// moved to WallTransparent. Reversed, the recursive call would overwrite Bones.
			ActionViewHelper.SetLayerRecursively(unitModel, (int)unitLayer);
			ActionViewHelper.SetLayerRecursively(unitBones, (int)GameLayers.WallTransparent);
		}
		
	#region CleanMethods
		public override void Clear() {
			movementHandler.Cleanup();
			if(weaponManager != null) {
				weaponManager.Cleanup();
			}
		}
		
	#endregion CleanMethods
		
		public void AutoPanCamera() {
			// Pans only for player-controlled units for which IsVisibleByEnemy returns true.
			if(Unit.Controller == UnitControllerType.Player) {
				if(Unit.IsVisibleByEnemy()) {
					TXC.CameraController.PanTo(transform.position, false);
				}
			}
		}
		
	#region Init methods
		private void InitViewObjects() {
			// Any faction other than Friendlies or Enemies falls through to the NPC layer and
			// color.
			if(Unit.Faction == UnitFaction.Friendlies) {
				// Friendlies outline - Green
				SetWallOutlineColor(GameLayers.HighlightFriends);
				worldspacePanel = TXC.GUIManager.UnitsPanel.AddWorldSpacePanel(Unit, new Color(0.0f, 160f, 0.0f));
			}
			else if(Unit.Faction == UnitFaction.Enemies) {
				// Enemy outline - RED
				SetWallOutlineColor(GameLayers.HighlightEnemies);
				worldspacePanel = TXC.GUIManager.UnitsPanel.AddWorldSpacePanel(Unit, new Color(144f, 0.0f, 0.0f));
			}
			else {
				// NPC outline - Blue
				SetWallOutlineColor(GameLayers.HighlightNPCs);
				worldspacePanel = TXC.GUIManager.UnitsPanel.AddWorldSpacePanel(Unit, new Color(0.0f, 0.0f, 160f));
			}
		}
		
		private void InitCommonBehaviours() {
			// The customizer is stored even if disabled; it is initialised only when it is present
			// and enabled.
			customizer = GetComponent<CustomizedCharacter>();
			if(customizer != null && customizer.enabled == true) {
				customizer.Init(this);
			}
			// Both handlers are added as new components, so each extra call would add another
			// copy.
			hitHandler = gameObject.AddComponent<UnitHitHandler>();
			hitHandler.Init(this);
			highlightHandler = gameObject.AddComponent<HighlightableObject>();
			// The weapon manager is optional; every use in this class checks it for null.
			weaponManager = GetComponent(typeof(EvteLio.Tx.View.UnitWeaponManager)) as EvteLio.Tx.View.UnitWeaponManager;
			// Found among this object and its children; the position and death code use it without
			// a null check, so it must exist.
			actorController = GetComponentInChildren<ActorControllerInplace>();
			
			// The select plane is parented to unitModel at zero local offset and rotation, so it
			// follows the model. Its UnitInteractionView receives hover, selection, death and
			// visibility calls.
			GameObject selectPlane = Instantiate(ViewManager.Instance.unitSelectPlanePrefab) as GameObject;
			interactionView = selectPlane.GetComponentInChildren<UnitInteractionView>();
			selectPlane.transform.parent = unitModel.transform;
			selectPlane.transform.localPosition = Vector3.zero;
			selectPlane.transform.localRotation = Quaternion.identity;
			selectPlane.name = "SelectPlane";
			interactionView.Init(this);
			
			TXC.GUIManager.UnitsPanel.AddUnitData(Unit, unitModel.transform);
			
			// Fetched, not added, so the prefab must already carry a UnitMovementHandler;
			// UpdateView and Clear use it unchecked.
			movementHandler = GetComponent<UnitMovementHandler>();
			movementHandler.Init (this);
			
			if(weaponManager != null) {
				weaponManager.Init(this);
			}
		}
		
		private void InitBehaviours() {
			InitCommonBehaviours();
		}
		
		private void InitValues() {
			thisTransform = transform;
		}
		
		
	#endregion
		
		// on turn
		public void SmoothTurnInAngle() {
			// Turns to the model's Unit.Angle after converting it with
			// ActionViewHelper.GetViewAngle.
			SmoothTurnInAngle(ActionViewHelper.GetViewAngle(Unit.Angle));	
		}
		
		public void SmoothTurnInAngle(float angle) {
			// Clearing any pending look point keeps an old look from resuming once this turn ends
			// in LateUpdate.
			StopSmoothLook();
			
			targetTurn = Quaternion.Euler(new Vector3(0, angle, 0));
			smoothTurning = true;
		}
		
		private Vector3 GetPosInAngle(float ang) {
			// Free and dead units have no tile to measure from, so this logs and returns the far
			// position.
			if(Unit.IsFree() || Unit.IsDead()) {
				Debug.LogError("Called GetPosInAngle for free or dead unit !");
				return ViewManager.FarPosition;
			}
			
			var grid = TXC.Grid;
			Vector3 tileCenter = grid.GetTile(Unit.SafeTileId).GetObjectPosition();
			// The factor is π/180, converting degrees to radians.
			float angleRad = 0.0174532924f * ang;
			// Cosine drives x and minus sine drives z. An angle of 0 gives one step along +x; 90
			// gives one step along -z. The step length is grid.scale.
			Vector3 dirDelta = Vector3.right * Mathf.Cos(angleRad)  - Vector3.forward * Mathf.Sin(angleRad);
			return (tileCenter + dirDelta * grid.scale);
		}
		
		public Vector3 GetPosInDirection(UnitDirections dir) {
			var grid = TXC.Grid;
			var unitPos = transform.position;
			// North is -z, South +z, East -x and West +x, one grid.scale step from the current
			// transform position, not the tile center. Any other value is logged and the position
			// is returned unchanged.
			if(dir == UnitDirections.North) {
				unitPos -= Vector3.forward * grid.scale;
			} else if(dir == UnitDirections.South) {
				unitPos += Vector3.forward * grid.scale;
			} else if(dir == UnitDirections.East) {
				unitPos -= Vector3.right * grid.scale;
			} else if (dir == UnitDirections.West) {
				unitPos += Vector3.right * grid.scale;
			} else {
				Debug.LogError("GetPosInDirection: wrong UnitDirection passed: " + dir);
			}
			return unitPos;
		}

		
		
	#region UpdateMethods
		
		private void UpdateAnimation() {
			// RED флаг! У нас нет анимаций!
		}
		
		private void UpdatePosition(JAFTileModel t) {
			var newTile = TXC.Grid.GetTile(t.Id);
			// The actor controller's world position is saved before the root moves and written
			// back after, so while enabled it keeps its place instead of being carried along.
			var ccOffset = Vector3.zero;
			if(actorController.enabled) {
				ccOffset = actorController.transform.position;
			}
			thisTransform.position = newTile.GetObjectPosition();
			if(actorController.enabled) {
				actorController.transform.position = ccOffset;
			}
		}
		
		public void ForceUpdatePosition() {
			// Unlike UpdatePosition, this has no dead or free checks and does not preserve the
			// actor controller's position.
			var newTile = TXC.Grid.GetTile(Unit.SafeTileId);
			thisTransform.position = newTile.GetObjectPosition();
		}
		
		private void UpdatePosition() {
			// special cases
			if(Unit.IsDead()) {
				return;
			}
			if(Unit.IsFree()) {
				thisTransform.position = ViewManager.FarPosition;
				return;
			}
			
			UpdatePosition(Unit.SafeTile);
		}
		
		
		private void ProcessDeath() {
			// Waypoints are cleared before the controller is disabled.
			if(actorController.enabled) {
				actorController.ClearWaypoints();
				actorController.enabled = false;
			}
			gameObject.layer = (int)GameLayers.DeadUnitsLayer;
			interactionView.SetDead();
			TXC.GUIManager.UnitsPanel.SetUnitDead(Unit);
			worldspacePanel.gameObject.SetActive(false);
			SpawnLootObject();
			// Stop all death anims
			StopAllCoroutines();
			
			alive = false;
		}
		
		private void SpawnLootObject() {
			// Inventory is empty, don't spawn lootobject
			if(Unit.Container.IsEmpty()) {
				return;
			}
			
			// The box prefab is loaded from Resources on each death and placed 0.2 above the tile.
			// It is tagged with the unit id so the box can refer back to its owner.
			var lootPrefab = Resources.Load<GameObject>("LevelObjects/inventoryBox");
			GameObject go = (GameObject)Instantiate(lootPrefab);
			go.transform.position = Unit.SafeTile.View.GetObjectPosition() + Vector3.up * 0.2f;
			deadInventoryPack = go.GetComponent<DeadInventoryPackInteractiveEntity>();
			deadInventoryPack.unitId = Unit.Id;
		}
		
		public void RemoveLootObject() {
			// Requires a spawned loot box, since deadInventoryPack is dereferenced directly.
			Destroy(deadInventoryPack.gameObject);
			deadInventoryPack = null;
			
			if(weaponManager != null) {
				weaponManager.Cleanup();
			}
		}
		
		// Hit event
		public void Hit(JAFUnit attacker, JAFWeapon weapon) {
			// Both short overloads funnel into the Hashtable form; the int overload stores its
			// value under the key "variant".
			Hit(attacker, weapon, new Hashtable());
		}
		
		public void Hit(JAFUnit attacker, JAFWeapon weapon, int variant) {
			Hashtable h = new Hashtable();
			h["variant"] = variant;
			Hit(attacker, weapon, h);
		}
		
		public void Hit(JAFUnit attacker, JAFWeapon weapon, Hashtable arguments) {
		}
		
		private void UpdateSelectedState() {
			// This only ever sets the selected state; clearing it is left to SetDeselected.
			if(Unit.MultipleSelected ||
               TXC.TurnController.GetCurrentUnit() == Unit) {
				interactionView.SetUnitSelected();
			}
		}
		
		public void SetDeselected() {
			interactionView.SetUnitDeselected();
		}
		
		private void UpdateAngle() {
			UpdateAngle(Unit.Angle);
		}
		
		private void UpdateAngle(double angle) {
		}
		
		public IEnumerator SmoothLookCoroutine(Vector3 lookPoint, float damping) {
			Debug.Log(4, "SmoothLookCoroutine(Vector3 lookPoint, float damping)");
			StopSmoothLook();
			
			// Rotation toward lookPoint with y flattened, so only the yaw changes.
			Quaternion targetRot = GetLookRotation(lookPoint);
			
			float rotationTimer = 0f;
			// The two-second cap ends the loop even if the unit never gets within 2 degrees of the
			// target.
			float rotationSafeTime = 2;
			while(! IsEqualRotation(targetRot, thisTransform.rotation) && rotationTimer < rotationSafeTime) {
				// With damping 3 at 60 fps, each step closes about 5% of the remaining angle.
				thisTransform.rotation = Quaternion.Slerp(thisTransform.rotation, targetRot, Time.deltaTime * damping);
				yield return new WaitForEndOfFrame();
				rotationTimer += Time.deltaTime;
				
				// Recomputed after every frame because GetLookRotation depends on the unit's own
				// current position.
				targetRot = GetLookRotation(lookPoint);
			}
			if(rotationTimer >= rotationSafeTime) {
				Debug.LW("Rotation timer elapsed");
			}
		}
		
		public IEnumerator SmoothTurnBeforeAttack(JAFTileModel targetTile) {
			Vector3 pos = targetTile.View.GetObjectPosition();
			// Yielding StartCoroutine waits for the nested look to finish, so the caller resumes
			// only once the unit faces the tile or the cap elapses.
			yield return StartCoroutine(SmoothLookCoroutine(pos, 3));
		}
		
		public IEnumerator SmoothTurnAfterAttack() {
			// Turns back toward the tile one step away in the unit's stored Direction.
			Vector3 pos = GetPosInDirection(Unit.Direction);
			yield return StartCoroutine(SmoothLookCoroutine(pos, 3));
		}
		
		// DEPRECATED
		private Transform GetRotationTransform(Vector3 lookPoint) {
			// A single scene object named DummyRotationObject is found or created and shared by
			// every caller. Its pose is overwritten on each call.
			GameObject dummyRotation = GameObject.Find("DummyRotationObject");
			if(dummyRotation == null) {
				dummyRotation = new GameObject("DummyRotationObject");
			}
			Transform dummyTransform = dummyRotation.transform;
			dummyTransform.position = transform.position;
			dummyTransform.rotation = transform.rotation;
			
			Quaternion targetRot = GetLookRotation(lookPoint);
			
			if(! IsEqualRotation(targetRot, thisTransform.rotation)) {
				dummyTransform.rotation = targetRot;
			}
			
			return dummyTransform;
		}
		
		public void SmoothTurnInDirection() {
			Vector3 pos = GetPosInDirection(Unit.Direction);
			SmoothLookAt(pos);
		}
		
		// точка назначения, к которой поварачивает персонаж
		public void SmoothLookAt(Vector3 lookPoint){
			Debug.LogError(4, "public void SmoothLookAt(Vector3 lookPoint)");
			StopSmoothLook();
			
			this.lookPoint = lookPoint;
			lookRotation = GetLookRotation();
		}
		
		public void SmoothLookAngle(float angle) {
			Debug.LogError(4, "public void SmoothLookAt(Vector3 lookPoint)");
			StopSmoothLook();
			
			// The target is one tile step from the unit's tile center at the given angle.
			lookPoint = GetPosInAngle(angle);
			lookRotation = GetLookRotation();
		}
		
		public void UnitHovered() {
			interactionView.OnHover();
		}
		
		public void UnitUnhovered() {
			interactionView.OnUnhover();
		}
		
		private bool IsEqualRotation() {
			// Compares only yaw against lookRotation, within 2 degrees.
			float curAngle = Mathf.Abs(Mathf.DeltaAngle(thisTransform.rotation.eulerAngles.y, lookRotation.eulerAngles.y));
			return curAngle < 2;
		}
		
		private bool IsEqualRotation(Quaternion rot1, Quaternion rot2) {
			// Compares whole orientations, unlike the parameterless overload, which checks only
			// the y angle.
			float angleDelta = Quaternion.Angle(rot1, rot2);
			return angleDelta < 2;//is the delta smaller 2 Degrees
		}
		
		private bool ClockwiseRotation() {
			// Mathf.DeltaAngle gives the shortest signed difference, so a result of 170 means
			// positive while 190 wraps to -170.
			float deltaAngle = Mathf.DeltaAngle(thisTransform.rotation.eulerAngles.y, lookRotation.eulerAngles.y);
			return deltaAngle > 0;
		}

		// lookPoint, animated
		private Quaternion GetLookRotation() {
			return GetLookRotation(lookPoint);
		}

		// lookPoint, static
		private Quaternion GetLookRotation(Vector3 targetPoint) {
			// Using the unit's own y keeps the resulting rotation level.
			Vector3 lookAtVector = new Vector3(targetPoint.x, thisTransform.position.y, targetPoint.z);
			return Quaternion.LookRotation(lookAtVector - thisTransform.position);
		}

		public void StopSmoothLook() {
			// Clears both turning modes, so LateUpdate does nothing until a new turn or look
			// begins.
			lookPoint = Vector3.zero;
			smoothTurning = false;
		}
		
		private void LateUpdate(){
			// A fixed-angle turn takes priority over a look. Each branch eases per frame and then
			// snaps exactly once within 2 degrees.
			if(smoothTurning) {
				Debug.LogError(4, "smoothTurning");
				thisTransform.rotation = Quaternion.Slerp(thisTransform.rotation, targetTurn, Time.deltaTime * smoothLookDamping);
				if(IsEqualRotation(targetTurn, thisTransform.rotation)) {
					thisTransform.rotation = targetTurn;
					smoothTurning = false;
				}
			}
			else if(lookPoint != Vector3.zero) {
				Debug.LogError(4, "smoothTurning");
				thisTransform.rotation = Quaternion.Slerp(thisTransform.rotation, lookRotation, Time.deltaTime * smoothLookDamping);
				if(IsEqualRotation()) {
					thisTransform.rotation = lookRotation;
					// Transform.LookAt aims at the point itself, height included, after the level
					// snap.
					thisTransform.LookAt(lookPoint);
					StopSmoothLook();
				}
			}
		}
		
	#endregion
	}
}

/*
 * Handles per-frame mouse and keyboard input for the mission view. Update passes only in the
 * OutOfControl or Normal state, runs the UI hotkeys, counts down a short sleep, and then runs
 * camera control. When the camera uses the frame, nothing else runs. Otherwise, with controls
 * enabled, the Normal state and combat running, unit hotkeys run first and then tile input through
 * GameInputHelper raycasts. Drag, key-pan, hold and mouse-delta fields carry state from one frame
 * to the next.
 */
using System;
using System.Collections;
using System.Linq;
using EvteLio.Tx.View.Entities;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.View.InputSystem;
using GarroTix.NetworkedCombatSystem;
using UnityEngine;

namespace EvteLio.Tx.View
{
    public class TempInputController : InputManager
    {
	    [SerializeField]
        private Camera rayCamera;

        [SerializeField]
        private CameraController cameraController;

        [SerializeField]
        private Camera primaryCamera;

        /// <summary>
        /// Set when a middle-button press hits something within 100 units, and cleared on
        /// middle-button release.
        /// </summary>
        private bool isDragging;

        /// <summary>
        /// Last key-pan step; it is applied once more, with the false flag, on the frame the keys
        /// are released.
        /// </summary>
        private Vector3 lastPanDelta = Vector3.zero;
        private bool isPanningByKeys;

        /// <summary>
        /// Horizontal plane through the point first hit by the drag; each later ray meets this
        /// plane to measure how far the drag has moved.
        /// </summary>
        private Plane dragPlane;
        private Vector3 dragWorldPosition;
        /// <summary>
        /// Offset measured on the most recent drag frame; on release it is applied again, scaled by
        /// 4.
        /// </summary>
        private Vector3 lastDragDelta;

        /// <summary>
        /// Limits hold handling to one successful Hold raycast per press; the left button's release
        /// turns it back on.
        /// </summary>
        private bool holdEnabled = true;

        private UnitEntityView currentUnit;

        public float keyPanSpeed = 4.0f;
        public float edgePanSpeed = 4.0f;
        private Vector3 lastMousePosition = Vector3.zero;
        /// <summary>
        /// False after OnInit, so the next GetMouseDelta returns Vector3.one and a hover raycast
        /// happens even before the mouse moves.
        /// </summary>
        private bool mouseDeltaInit = false;
        /// <summary>
        /// Fetched once in OnInit and indexed by keys 1-3, so those keys check IsDead; Tab fetches
        /// the list again on each press.
        /// </summary>
        private ArrayList unitsFaction1;

        /// <summary>
        /// Sleep sets this to 2, so the next two passes of Update skip camera and unit input while
        /// UI hotkeys still run.
        /// </summary>
        private int sleepTimer = 0;

        /// <summary>
        /// Replaces the inspector defaults for pan speed with the values from game settings.
        /// </summary>
        protected void Start()
        {
	        keyPanSpeed = TXC.GameSettings.Camera.keyPanSpeed;
	        edgePanSpeed = TXC.GameSettings.Camera.edgePanSpeed;
        }
		
        public bool ControlsEnabled { get; set; }

        public void Sleep()
        {
	        sleepTimer = 2;
        }

        protected override void OnInit()
        {
            ControlsEnabled = true;
            isDragging = false;
            holdEnabled = true;
            mouseDeltaInit = false;
            unitsFaction1 = MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.France1);
        }
        /// <summary>
        /// Order matters: a right-click that hits a tile ends the frame, a left release re-enables
        /// hold, then Hold, Down and Click are checked. Hover runs only if no hold succeeded.
        /// Exceptions are logged and not rethrown, so Update keeps running on later frames.
        /// </summary>
        private void CheckControls()
        {
            try
            {
                // check if above tile is clicked
                if (CheckTileClick(1)) return;

                if (Input.GetMouseButtonUp(0))
                {
                    holdEnabled = true;
                }
                bool holdOver = false;
                if (CheckTileHold(0)) {
	                GameInputHelper.Instance.ResetLastOverTile();
	                holdOver = true;
                } 
                // The result is ignored, so a Down hit does not stop the Click and hover checks
                // that follow.
                CheckTileDownClick(0);
                if (CheckTileClick(0)) {
	                GameInputHelper.Instance.ResetLastOverTile();
	                return;
                }
                // Hover is skipped on a frame where a hold just succeeded.
                if (!holdOver && CheckMouseOver(0)) return;
                
            }
            catch (Exception e)
            {
                Debug.LogError("Exception in InputManager: " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// Returns true only on the first frame, while the button is held, that the Hold raycast
        /// succeeds; after that holdEnabled stays false until the button is released.
        /// </summary>
        private bool CheckTileHold(int mb)
        {
	        if (!holdEnabled) return false;
	        if (Input.GetMouseButton(mb))
	        {
		        if (GameInputHelper.Instance.RaycastTile(mb, TileClickType.Hold)) {
			        holdEnabled = false;
			        return true;
		        }
		        return false;
	        }
	        return false;
        }

        private bool CheckTileClick(int mb)
        {
	        if (Input.GetMouseButtonUp(mb) && GameInputHelper.Instance.RaycastTile(mb, TileClickType.Click))
	        {
		        return true;
	        }
	        return false;
        }
        private bool CheckTileDownClick(int mb)
        {
	        if (Input.GetMouseButtonDown(mb) && GameInputHelper.Instance.RaycastTile(mb, TileClickType.Down))
	        {
		        return true;
	        }
	        return false;
        }

        /// <summary>
        /// GetMouseDelta is called only here and only when this point is reached, so the delta
        /// covers the time since the previous hover check, not since the previous frame.
        /// </summary>
        private bool CheckMouseOver(int mb)
        {
	        //to prevent constant hovering on all frames send hover tile on first frame
	        if (GetMouseDelta() == Vector3.zero) return false;
	        if (GameInputHelper.Instance.RaycastTile(mb, TileClickType.Over))
	        {
		        return true;
	        }
	        return false;
        }

        /// <summary>
        /// Looks the unit up again from the turn controller on each call instead of keeping an
        /// earlier result.
        /// </summary>
        private void EnsureCurrentUnit()
        {
	        currentUnit = TXC.GetUnitView(TXC.TurnController.GetCurrentUnit());
        }

        /// <summary>
        /// Runs before the sleep and camera checks, so I (stats for the current unit) and M
        /// (minimap size) still work during sleep.
        /// </summary>
        private void UnitControlUI() {
	        if (Input.GetKeyDown(KeyCode.I))
	        {
		        EnsureCurrentUnit();
		        TXC.GUIManager.Stats.TriggerStatsOpenClose(currentUnit.Unit);
	        } else if (Input.GetKeyDown(KeyCode.M)) {
		        TXC.GUIManager.ToolsPanel.Minimap.ToggleSize();
	        }
        }
        
        /// <summary>
        /// The else-if chain handles at most one of these keys per frame.
        /// </summary>
        private void UnitControlTemp()
        {
	        if (Input.GetKeyDown(KeyCode.Alpha5))
	        {
		        // Toggles the LOS gizmos and always turns the path gizmos on.
		        TXC.GameManager.LosGizmos = !TXC.GameManager.LosGizmos;
		        TXC.GameManager.PathGizmos = true;
	        }
	        else if (Input.GetKeyDown(KeyCode.Alpha4))
	        {
		        TXC.GameManager.PathGizmos = !TXC.GameManager.PathGizmos;
	        }
	        else if (Input.GetKeyDown(KeyCode.Alpha1))
	        {
		        // Keys 1-3 select list index 0-2; nothing happens if the list is too short, the
		        // unit is dead, or the input state is not Normal.
		        if (unitsFaction1.Count < 1) return;
				EnsureCurrentUnit();
		        JAFUnit switchUnit = (JAFUnit)unitsFaction1[0];
		        if (switchUnit.IsDead() || TXI.InputManager.State != InputManager.BaseStates.Normal)
		        {
			        return;
		        }
		        TXC.GUIManager.UnitsPanel.SelectUnit(switchUnit);
	        }
	        else if (Input.GetKeyDown(KeyCode.Alpha2))
	        {
		        if (unitsFaction1.Count < 2) return;
		        EnsureCurrentUnit();
		        JAFUnit switchUnit = (JAFUnit)unitsFaction1[1];
		        if (switchUnit.IsDead() || TXI.InputManager.State != InputManager.BaseStates.Normal)
		        {
			        return;
		        }
		        TXC.GUIManager.UnitsPanel.SelectUnit(switchUnit);
	        }
			else if (Input.GetKeyDown(KeyCode.Alpha3))
	        {
				if (unitsFaction1.Count < 3) return;
		        EnsureCurrentUnit();
		        JAFUnit switchUnit = (JAFUnit)unitsFaction1[2];
		        if (switchUnit.IsDead() || TXI.InputManager.State != InputManager.BaseStates.Normal)
		        {
			        return;
		        }
		        TXC.GUIManager.UnitsPanel.SelectUnit(switchUnit);
	        }
	        else if (Input.GetKeyDown(KeyCode.PageUp))
	        {
		        EnsureCurrentUnit();
		        // The target stance is the enum value plus one, so it depends on the order of
		        // UnitStance members; no command is sent when the unit is already Standing.
		        if (currentUnit.Unit.Stance == UnitStance.Standing) return;
		        TXC.InteractionManager.PerformCommand<ChangeStanceCommand>(currentUnit.Unit.Stance + 1);
	        }
	        else if (Input.GetKeyDown(KeyCode.PageDown))
	        {
		        EnsureCurrentUnit();
		        if (currentUnit.Unit.Stance == UnitStance.Proning) return;
		        // The opposite step: the enum value minus one, stopping at Proning.
		        TXC.InteractionManager.PerformCommand<ChangeStanceCommand>(currentUnit.Unit.Stance - 1);
	        }
	        else if (Input.GetKeyDown(KeyCode.R))
	        {
		        EnsureCurrentUnit();
		        if (currentUnit.Unit.Stance == UnitStance.Standing) return;
		        TXC.InteractionManager.PerformCommand<ChangeStanceCommand>(UnitStance.Standing);
	        }
	        else if (Input.GetKeyDown(KeyCode.C))
	        {
		        EnsureCurrentUnit();
		        if (currentUnit.Unit.Stance == UnitStance.Crouching) return;
		        TXC.InteractionManager.PerformCommand<ChangeStanceCommand>(UnitStance.Crouching);
	        }
	        else if (Input.GetKeyDown(KeyCode.P))
	        {
		        EnsureCurrentUnit();
		        if (currentUnit.Unit.Stance == UnitStance.Proning) return;
		        // Sends Proning, the member the guard above compares against.
		        TXC.InteractionManager.PerformCommand<ChangeStanceCommand>(UnitStance.Proning);
	        }
	        else if (Input.GetKeyDown(KeyCode.Tab))
	        {
		        // Shift+Tab moves back through the alive France1 units and plain Tab moves
		        // forward; both wrap around. If the current unit is not in the list, nothing is
		        // selected.
		        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
		        {
			        if (TXI.InputManager.State != InputManager.BaseStates.Normal)
			        {
				        return;
			        }
			        EnsureCurrentUnit();
			        ArrayList units = MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.France1);
			        for (int i = 0; i < units.Count; ++i)
			        {
				        if (((JAFUnit)units[i]) == currentUnit.Unit)
				        {
					        // Adding Count keeps the left side non-negative before the modulo.
					        // Example with 3 units and the current unit at 0: (0+3-1)%3 = 2, the
					        // last unit. The break stops the changed i from driving the loop
					        // further.
					        i = (i + units.Count - 1) % units.Count; // subtract by 1
					        TXC.GUIManager.UnitsPanel.SelectUnit((JAFUnit)units[i]);
					        break;
				        }
			        }
		        }
		        else
		        {
					if (TXI.InputManager.State != InputManager.BaseStates.Normal)
					{
						return;
					}
					EnsureCurrentUnit();
					ArrayList units = MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.France1);
					for (int i = 0; i < units.Count; ++i)
					{
						if (((JAFUnit)units[i]) == currentUnit.Unit)
						{
							// Example with 3 units and the current unit at 2: (2+1)%3 = 0, which
							// wraps to the first unit.
							i = (i + 1) % units.Count;
							TXC.GUIManager.UnitsPanel.SelectUnit((JAFUnit)units[i]);
							break;
						}
					} 
		        }
	        }
	        else if (Input.GetKeyDown(KeyCode.Space))
	        {
		        EnsureCurrentUnit();
		        // Centres the camera on the current unit's view position.
		        TXC.CameraController.PanTo(currentUnit.transform.position, false);
	        }
        }

        /// <summary>
        /// Returns true when camera input used the frame, which makes Update skip unit hotkeys and
        /// tile input. Q and E rotate and return at once, so zoom and pan are skipped on that
        /// frame.
        /// </summary>
        private bool CameraControl()
        {
	        if (Input.GetKeyDown(KeyCode.Q))
	        {
				cameraController.Rotate(1, false);
				return true;
	        }
	        else if (Input.GetKeyDown(KeyCode.E))
	        {	
				cameraController.Rotate(-1, false);
				return true;
		}
			
	        // Scrolling changes Distance. Mathf.Lerp clamps its t to 0..1, so the field of view
	        // tracks Distance within that range: 0.5 gives the midpoint, and values outside it pin
	        // to the min or max.
	        cameraController.Distance -= Input.GetAxis("Mouse ScrollWheel")*TXC.GameSettings.Camera.zoomSpeed;
	        cameraController.FieldOfView = Mathf.Lerp(TXC.GameSettings.Camera.cameraFOVMin, TXC.GameSettings.Camera.cameraFOVMax,
		        cameraController.Distance);
				
	        // Scaled by deltaTime, so key-pan speed is per second and does not depend on frame
	        // rate.
	        var keyDelta = new Vector3(Input.GetAxisRaw("Horizontal"), 0, Input.GetAxisRaw("Vertical"))*
	                       Time.deltaTime*keyPanSpeed;
	               
	        if (Input.GetMouseButtonDown(2) && ControlsEnabled) // middle mouse button
	        {
		        var ray = rayCamera.ScreenPointToRay(Input.mousePosition);
		        RaycastHit hit;
		        if (Physics.Raycast(ray, out hit, 100f))
		        {
			        dragPlane.SetNormalAndPosition(Vector3.up, hit.point);
			        dragWorldPosition = hit.point;
			        isDragging = true;
		        }
	        }
	        else if (Input.GetMouseButtonUp(2) && ControlsEnabled)
	        {
		        if (isDragging) {
			        cameraController.PanBy(lastDragDelta*4f, false);
		        }
				isDragging = false;
	        }
	        Vector3 edgeDelta = Vector3.zero;
	        // Edge pan works only in fullscreen. Example at width 1920: x below 1 pans left and x
	        // above 1918 pans right. The edge step is not scaled by deltaTime.
	        if (Screen.fullScreen && ControlsEnabled) {
		        if (Input.mousePosition.x < 1)
			        edgeDelta.x = -edgePanSpeed;
		        else if (Input.mousePosition.x > Screen.width - 2)
			        edgeDelta.x = edgePanSpeed;
		        if (Input.mousePosition.y < 1)
			        edgeDelta.z = -edgePanSpeed;
		        else if (Input.mousePosition.y > Screen.height - 2)
			        edgeDelta.z = edgePanSpeed;
	        }
	        
	        // The offset runs from the anchor point to the point now under the cursor on the fixed
	        // plane. The frame counts as used even when the ray misses the plane.
	        if (isDragging && ControlsEnabled)
	        {
		        var ray = rayCamera.ScreenPointToRay(Input.mousePosition);
		        float dist;
		        if (dragPlane.Raycast(ray, out dist))
		        {
			        Vector3 hit = ray.GetPoint(dist);
			        lastDragDelta = dragWorldPosition - hit;
			        cameraController.PanBy(lastDragDelta, true);
		        }
		        return true;
	        } 
	        // While keys are held, each frame pans with the true flag and stores the step. On the
	        // first frame with no keys, the stored step is applied once with the false flag and
	        // key panning ends; that frame also counts as used.
	        if (isPanningByKeys) {
				if (keyDelta != Vector3.zero) {
					cameraController.PanByCameraSpace(keyDelta, true);
					lastPanDelta = keyDelta;
					return true;
				} else {
					isPanningByKeys = false;
					cameraController.PanByCameraSpace(lastPanDelta, false);
					return true;
				}
			} else {
				if (keyDelta != Vector3.zero) {
					isPanningByKeys = true;
		            lastPanDelta = keyDelta;
					cameraController.PanByCameraSpace(keyDelta, true);
					return true;
				} else if (Screen.fullScreen && edgeDelta != Vector3.zero && ControlsEnabled) {
		            cameraController.PanByCameraSpace(edgeDelta, false);
					return true;
				} else if (isDragging) {
					return true;
				}
			}
			return false;
        }

        /// <summary>
        /// Returns how far the mouse moved since the previous call. The first call after OnInit
        /// returns Vector3.one so the caller sees movement.
        /// </summary>
        private Vector3 GetMouseDelta()
        {
	        if (!mouseDeltaInit)
	        {
		        mouseDeltaInit = true;
		        lastMousePosition = Input.mousePosition;
		        return Vector3.one;
	        }
	        Vector3 delta = Input.mousePosition - lastMousePosition;
	        lastMousePosition = Input.mousePosition;
	        return delta;
        }

        private void Update()
        {
	        // Input stops entirely in any state other than OutOfControl or Normal. Further down,
	        // unit and tile input also need the Normal state, enabled controls and a Running
	        // combat state.
	        if (State != BaseStates.OutOfControl && State != BaseStates.Normal)
			    return;
	        UnitControlUI();
	        if (sleepTimer > 0) {
		        sleepTimer--;
		        return;
	        }
	        if (CameraControl()) {
		        return;
	        }
	        if (!ControlsEnabled) return;
			if (State != BaseStates.Normal)
			    return;
	        if (TXC.GameModel.State != CombatState.Running) return;
            UnitControlTemp();
            CheckControls();
        }
    }
}

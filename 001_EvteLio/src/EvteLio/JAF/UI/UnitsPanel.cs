/*
 * Owns the combat HUD pieces for units, all keyed by unit id: portraits for living player units,
 * per-unit UnitData overlays, and world-space panels anchored to each unit's model.
 * AddWorldSpacePanel and AddUnitData fill their dictionaries from outside. Init then builds the
 * portrait row, which reads each player unit's world-space panel, and subscribes to hover
 * messages. Hovering an enemy fills the target's overlay with hit chance, AP cost, fire mode and
 * body part, and FixedUpdate repeats that while hoveredEnemyState is set. Clear destroys
 * everything and unsubscribes, so Init must run again before reuse.
 */
using System.Collections;
using System.Collections.Generic;
using Evtelio.JAF.Items;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.Messages;
using EvteLio.Tx.View;
using EvteLio.Tx.View.Entities;
using EvteLio.Tx.View.Interaction;
using UnityEngine;
using TXC = EvteLio.Tx.TXC;
using TXI = EvteLio.Tx.TXI;

namespace EvteLio.JAF.UI
{
	public class UnitsPanel : MonoBehaviour
	{
		//--------------------
		//Inspector fields
		//--------------------
		[SerializeField]
		private GameObject UnitPortraitPrefab;
		
		[SerializeField]
		private GameObject UnitDataPrefab;
		
		[SerializeField]
		private GameObject worldspacePanelPrefab;

		//---------------
		//Private fields
		//---------------
		private Dictionary<int, UnitData> unitDatas;
		private Dictionary<int, Unit> portraits;
		private Dictionary<int, UIWidget> worldSpacePanels;
		private UIRoot uiRoot;
		/// <summary>
		/// While true, FixedUpdate recomputes the hover figures for selectedUnit against
		/// hoveredUnit.
		/// </summary>
		private bool hoveredEnemyState;
		private JAFUnit selectedUnit;
		private JAFUnit hoveredUnit;

		//--------------
		//Monobehavior
		//--------------
		private void Awake()
		{
			portraits = new Dictionary<int, Unit>();
			unitDatas = new Dictionary<int, UnitData>();
			worldSpacePanels = new Dictionary<int, UIWidget>();
		}
		
		
		/// <summary>
		/// Every living player unit must already have a world-space panel, because the dictionary
		/// indexer below throws KeyNotFoundException otherwise; a repeated unit id makes
		/// portraits.Add throw.
		/// </summary>
		public void Init()
		{
			SubscribeMessages();
			bool isFirst = true;
			uiRoot = GameObject.Find("_UIRoot").GetComponent<UIRoot>();
			Transform previous = uiRoot.transform;
			
			foreach (JAFUnit unit in MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Player)) {
				GameObject portObj = NGUITools.AddChild(gameObject, UnitPortraitPrefab);
				Unit unitPort = portObj.GetComponent<Unit>();
				unitPort.Init(unit);
				portObj.name = unit.Name;
				portraits.Add(unit.Id, unitPort);
				UIWidget container = unitPort.containerWidget;
				// Portraits form a chain: each left edge is anchored to the previous transform,
				// starting from the UI root.
				container.leftAnchor.target = previous;
				
				// The first portrait sits on the root's left edge. Later ones start 25 pixels past
				// the previous one's right edge, with their right edge one width further.
				if (isFirst) {
					container.leftAnchor.relative = 0;
					container.leftAnchor.absolute = 0;
					container.rightAnchor.relative = 0;
					container.rightAnchor.absolute = container.width;
					isFirst = false;
					
				} else {
					container.leftAnchor.relative = 1;
					container.leftAnchor.absolute = 25;
					container.rightAnchor.relative = 1;
					container.rightAnchor.absolute = container.width + 25;
				}

				container.rightAnchor.target = previous;
				container.bottomAnchor.target = uiRoot.transform;
				container.bottomAnchor.absolute = 0;
				container.bottomAnchor.relative = 0;
				
				container.topAnchor.target = uiRoot.transform;
				container.topAnchor.absolute = container.height;
				container.topAnchor.relative = 0;
				
				// Drops the top, right and bottom targets, leaving only the left anchor linking
				// each portrait to the one before.
				container.topAnchor.target = container.rightAnchor.target = container.bottomAnchor.target = null;
				previous = container.transform;
				
				unitPort.WorldSpacePanel = worldSpacePanels[unit.Id];
			}
			
			StartCoroutine(WaitForPan());
		}

		private IEnumerator WaitForPan()
		{
			// Waits one frame before reading the current unit's position.
			yield return 0;
			
			Vector3 pos = TXC.TurnController.GetCurrentUnit().View.transform.position;
			// PanTo receives the unmodified position; pos is a struct copy, so the offsets below
			// only feed the quadrant test.
			TXC.CameraController.PanTo(pos, true);
			
			// Shifts the position so the playing area's center is the origin; the signs of x and z
			// then pick a quadrant.
			pos.x -= LevelSetup.instance.playingAreaSize.x / 2;
			pos.z -= LevelSetup.instance.playingAreaSize.z / 2;

			int rotation = 0;
			
			if (pos.x >= 0 && pos.z >= 0) {
				// Every quadrant checks cameraDirectionNE to choose between its own direction
				// setting and a fixed step.
				if (LevelSetup.instance.cameraDirectionNE != LevelSetup.CameraDirection.North) {
					// Maps a direction value to a 90-degree step with integer division: a value of
					// 135 gives (135 - 45) / 90 = 1.
					rotation = ((int)LevelSetup.instance.cameraDirectionNE - 45) / 90;
					
				} else {
					// The fixed steps run 0, 1, 2, 3 for the NE, SE, SW and NW quadrants.
					rotation = 0;
				}
					
			} else if (pos.x >= 0 && pos.z < 0) {
				if (LevelSetup.instance.cameraDirectionNE != LevelSetup.CameraDirection.North) {
					rotation = ((int)LevelSetup.instance.cameraDirectionSE - 45) / 90;
					
				} else {
					rotation = 1;
				}
				
			} else if (pos.x < 0 && pos.z < 0) {
				if (LevelSetup.instance.cameraDirectionNE != LevelSetup.CameraDirection.North) {
					rotation = ((int)LevelSetup.instance.cameraDirectionSW - 45) / 90;
					
				} else {
					rotation = 2;
				}
				
			} else if (pos.x < 0 && pos.z >= 0) {
				if (LevelSetup.instance.cameraDirectionNE != LevelSetup.CameraDirection.North) {
					rotation = ((int)LevelSetup.instance.cameraDirectionNW - 45) / 90;
					
				} else {
					rotation = 3;
				}
			}
			
			TXC.CameraController.RotateTo(rotation, true);
		}

		private void RemoveWorldSpacePanel(int id)
		{
			worldSpacePanels.Remove(id);
		}
		
		private void DestroyUnitData(int id)
		{
			// Destroys the UnitData component returned by the lookup, then drops the dictionary
			// entry.
			Destroy(GetUnitData(id));
			unitDatas.Remove(id);
		}

		#region Message Functions

		private void SubscribeMessages()
		{
			// Only UnitHovered and UnitOut are delivered to OnMessage.
			var queues = new List<object>();
			queues.Add(GUIMessages.UnitHovered);
			queues.Add(GUIMessages.UnitOut);

			MessageBroker.Instance.AddSubscriber(CombatViewQueues.GUIMessages, queues, OnMessage);
		}

		public void OnMessage(Message message)
		{
			if (message.Is(GUIMessages.UnitHovered)) {
				// Reads the "unit" entry, defaulting to null when it is absent.
				var unit = message.MessageData.Read("unit", (JAFUnit)null);
				HandleUnitHovered(unit);

			} else if (message.Is(GUIMessages.UnitOut)) {
				var unit = message.MessageData.Read("unit", (JAFUnit)null);
				HandleUnitUnhovered(unit);
			}
		}
		
		private void UnsubscribeMessages()
		{
			MessageBroker.Instance.RemoveSubscriber(OnMessage);
		}

		private void HandleUnitHovered(JAFUnit hoveredUnit)
		{
			JAFUnit unit = TXC.TurnController.GetCurrentUnit();

			// Hover feedback shows only on a human-controlled turn.
			if (unit.Controller != UnitControllerType.Human) {
				return;
			}

			// Rule-controlled units get their overlay cleared and show their name instead of
			// combat figures.
			if (hoveredUnit.Controller == UnitControllerType.Rule) {
				TXC.GUIManager.MouseInfo.ClearText();
				GetUnitData(hoveredUnit.Id).ClearText();
				GetUnitData(hoveredUnit.Id).SetNPCName(hoveredUnit.Name);
				return;
			}

			// Units that are not enemies get no hover info.
			if (!unit.IsEnemy(hoveredUnit)) {
				return;
			}

			HandleEnemyHovered(unit, hoveredUnit);
		}

		private void HandleEnemyHovered(JAFUnit unit, JAFUnit hoveredUnit)
		{
			// Clearing the flag stops FixedUpdate from refreshing once either side is dead.
			if (hoveredUnit.IsDead() || unit.IsDead()) {
				hoveredEnemyState = false;
				return;
			}
			
			JAFWeapon weapon = unit.GetEquippedWeapon();

			// Without an equipped weapon nothing is shown, and hoveredEnemyState keeps its
			// previous value.
			if (weapon == null) {
				return;
			}

			var view = hoveredUnit.View;
			UnitBodyPart bodyPart = view.HitHandler.GetHoveredBodyPart();
			int distance = unit.SafeTile.Distance(hoveredUnit.SafeTile);
			// Hit chance uses the body part under the cursor, the tile distance between the two
			// units, normal aiming and no auto fire.
			int hitChance = weapon.GetHitChance(hoveredUnit, bodyPart, distance, AimingMode.Normal, AutoFireMode.None, 0);

			TXC.GUIManager.MouseInfo.ClearText();
			// Clears the attacker's own overlay before writing the target's.
			GetUnitData(unit.Id).ClearText();
			GetUnitData(hoveredUnit.Id).SetHitChanceLabel(hitChance);

			int apCost = weapon.GetAPCost(AimingMode.Normal, AutoFireMode.None);
			GetUnitData(hoveredUnit.Id).SetApLabel(apCost);
			GetUnitData(hoveredUnit.Id).SetFiremodeLabel("Single fire");
			GetUnitData(hoveredUnit.Id).SetTargetLabel(bodyPart.ToString());
			GetCurrentPortrait().ShowRemainingAp(apCost);
			hoveredEnemyState = true;
			// Stored so FixedUpdate can repeat this call, which keeps the figures current as the
			// cursor moves between body parts.
			selectedUnit = unit;
			this.hoveredUnit = hoveredUnit;
		}

		/// <summary>
		/// Builds one newline-terminated line per positive modifier, with bonuses marked + and
		/// penalties marked -. For example, a stance bonus of 10 gives "&lt;stance&gt;: +10\n".
		/// Returns an empty string when none apply.
		/// </summary>
		public static string GetBonusesText(JAFWeapon weapon, JAFUnit target, UnitBodyPart bodyPart)
		{
			string bonusesText = string.Empty;
			int aimBonus = weapon.GetStanceBonus();

			if (aimBonus > 0) {
				bonusesText += weapon.GetUnit().Stance + ": +" + aimBonus + "\n";
			}

			int sustainedFire = weapon.GetSustainedFireBonus(target);

			if (sustainedFire > 0) {
				bonusesText += "Sustained: +" + sustainedFire + "\n";
			}

			int stancePenalty = weapon.GetStancePenalty(target);

			if (stancePenalty > 0) {
				bonusesText += target.Stance + ": -" + stancePenalty + "\n";
			}

			int wounded = weapon.GetAttackerWoundedPenalty();

			if (wounded > 0) {
				bonusesText += "Wounded: -" + wounded + "\n";
			}

			int bodypartPenalty = weapon.GetBodyPartPenalty(bodyPart);

			if (bodypartPenalty > 0) {
				// Only legs and head penalties get a line; other body parts add nothing.
				if (bodyPart == UnitBodyPart.Legs) {
					bonusesText += "Legs shot: -" + bodypartPenalty + "\n";

				} else if (bodyPart == UnitBodyPart.Head) {
					bonusesText += "Head shot: -" + bodypartPenalty + "\n";
				}
			}

			return bonusesText;
		}

		private void HandleUnitUnhovered(JAFUnit hoveredUnit)
		{
			// Stops the FixedUpdate refresh, and further down restores the current portrait's AP
			// display.
			hoveredEnemyState = false;
			GetUnitData(hoveredUnit.Id).ClearText();

			if (GetCurrentPortrait() != null) {
				GetCurrentPortrait().UpdateAp();
			}
		}

		#endregion
		
		#region Public functions

		public void SetWorldSpacePanelGrayout(int id, bool isGrayedOut)
		{
			// Uses the first UISprite found under the panel.
			UISprite panel = worldSpacePanels[id].GetComponentInChildren<UISprite>();
			float alpha = panel.alpha;
			Color c = Color.cyan;
			
			if (isGrayedOut) {
				c = Color.gray;
				
			} else {
				c = new Color(144, 0, 0);
			}
			
			// Keeps the sprite's existing alpha while switching its tint.
			c.a = alpha;
			panel.color = c;
		}
		
		/// <summary>
		/// Anchors all four edges to the unit model's "Misc/GUI Node" child, with zero offsets at
		/// its center, and registers the panel under the unit id; a second panel for the same id
		/// makes Add throw.
		/// </summary>
		public UIWidget AddWorldSpacePanel(JAFUnit unit, Color color)
		{			
			GameObject panel = NGUITools.AddChild(gameObject, worldspacePanelPrefab);
			UIWidget thisWidget = panel.GetComponent<UIWidget>();
			Transform guiNode = unit.View.unitModel.transform.Find("Misc/GUI Node").transform;
			thisWidget.leftAnchor.target = thisWidget.rightAnchor.target = thisWidget.topAnchor.target 
				= thisWidget.bottomAnchor.target = guiNode;
			thisWidget.leftAnchor.absolute = thisWidget.rightAnchor.absolute = thisWidget.topAnchor.absolute 
				= thisWidget.bottomAnchor.absolute = 0;
			thisWidget.leftAnchor.relative = thisWidget.rightAnchor.relative = thisWidget.topAnchor.relative 
				= thisWidget.bottomAnchor.relative = 0.5f;
			panel.GetComponentInChildren<UISprite>().color = color;
			panel.name = unit.Name + " WorldSpacePanel";
			worldSpacePanels.Add(unit.Id, thisWidget);
			
			return thisWidget;
		}
	
		/// <summary>
		/// Registers a UnitData overlay under the unit id; a duplicate id makes Add throw.
		/// </summary>
		public void AddUnitData (JAFUnit u, Transform guiNode)
		{		
			GameObject unitData = NGUITools.AddChild(gameObject, UnitDataPrefab);
			UnitData unitDataComponent = unitData.GetComponent<UnitData>();
			unitDataComponent.Init(guiNode);
			unitDatas.Add(u.Id, unitDataComponent);
		}

		public void SetUnitDataVisibility(bool isVisible)
		{
			foreach (UnitData unitData in unitDatas.Values) {
				unitData.SetVisible(isVisible);
			}
		}	
	
		public void SetUnitDataVisibility(int id, bool isVisible)
		{
			GetUnitData(id).SetVisible(isVisible);
		}
		
		public void DeselectUnits()
		{
			foreach (Unit unit in portraits.Values) {
				unit.Selected = false;
			}
		}
		
		/// <summary>
		/// Clears and removes the unit's overlay and forgets its world-space panel; the portrait
		/// stays.
		/// </summary>
		public void SetUnitDead(JAFUnit unit)
		{
			GetUnitData(unit.Id).ClearText();
			DestroyUnitData(unit.Id);
			RemoveWorldSpacePanel(unit.Id);
		}

		public void UpdatePortrait(JAFUnit unit)
		{
			// Units without a portrait, such as non-player units, are ignored.
			if (!portraits.ContainsKey(unit.Id)) {
				return;
			}

			portraits[unit.Id].UpdateGUI(unit);

			if (TXC.GUIManager.InventoryView.visible) {
				TXC.GUIManager.InventoryView.ShowInventory(unit);
			}
		}
		
		public void UpdatePortraits()
		{
			foreach (Unit unit in portraits.Values) {
				unit.UpdateGUI(unit.GetUnit());
			}

			if (TXC.GUIManager.InventoryView.visible && TXC.TurnController.GetCurrentUnit() != null) {
				TXC.GUIManager.InventoryView.ShowInventory(TXC.TurnController.GetCurrentUnit());
			}
		
			// When several units are selected, all portrait highlights are cleared.
			if (MultipleMovementHandler.Instance.HasMultipleSelection())
			{				
				DeselectUnits();
			}
		}		
		
		public void Clear()
		{
			hoveredEnemyState = false;

			foreach (Unit unitPortrait in portraits.Values) {
				Destroy(unitPortrait.gameObject);
			}
			
			portraits.Clear();
			
			foreach (UnitData unitData in unitDatas.Values) {
				Destroy(unitData.gameObject);
			}
			
			unitDatas.Clear();
			uiRoot = null;
			
			foreach (UIWidget worldPanel in worldSpacePanels.Values) {
				// Only panels active in the hierarchy are destroyed; the dictionary is emptied
				// either way.
				if (worldPanel.gameObject.activeInHierarchy) {
					Destroy(worldPanel.gameObject);
				}
			}
			
			worldSpacePanels.Clear();

			// Detaches OnMessage from the broker; Init subscribes it again.
			UnsubscribeMessages();
		}

		public void ClearUnitData()
		{
			foreach (UnitData unitData in unitDatas.Values) {
				unitData.ClearText();
			}
		}

		public void SelectUnit(JAFUnit unit)
		{
			// The multi-select path keeps existing portrait highlights and passes false and true
			// as extra command arguments.
			if (MultipleMovementHandler.Instance.CanSelectMultipleUnits(unit) ) {
				ClearUnitData();
				TXC.GameManager.ExecuteCommand(new SelectUnitCommand(unit, false, true), TXI.GameModel);
				
				
			} else {
				// The camera pans only when the selected unit is the one whose turn it is.
				if (unit.Id == TXC.TurnController.GetCurrentUnit().Id) {
					TXC.CameraController.PanTo(unit.View.transform.position, false);
				}
				
				DeselectUnits();
				// Throws for an id without a portrait.
				portraits[unit.Id].Selected = true;
				ClearUnitData();
				TXC.GameManager.ExecuteCommand(new SelectUnitCommand(unit), TXI.GameModel);
			}
		}

		public void SetVisible(bool isVisible)
		{
			foreach (Unit unit in portraits.Values) {
				unit.gameObject.SetActive(isVisible);
				
				if (isVisible) {
					// Runs inside the loop, so the refresh happens once per portrait while
					// showing.
					UpdatePortraits();
				}
			}
		}

		public Unit GetPortrait(int id)
		{
			if (portraits.ContainsKey(id)) {
				return portraits[id];
			}
			
			return null;
		}
		
		public Unit GetCurrentPortrait()
		{
			// Returns null when no unit has the turn or the current unit has no portrait.
			if (TXC.TurnController.GetCurrentUnit() == null) {
				return null;
			}
			int id = TXC.TurnController.GetCurrentUnit().Id;

			if (portraits.ContainsKey(id)) {
				return portraits[id];
			}
			
			return null;
		}

		// get the gui data for the unit
		public UnitData GetUnitData(int id)
		{
			UnitData output = null;
			
			// Returns null for an unknown or removed id.
			if (unitDatas.TryGetValue(id, out output)) {
				return output;
			}
			
			return null;
		}

		#endregion
		
		#region Monobehavior

		private void FixedUpdate()
		{
			// Recomputes hover info every physics step while an enemy is hovered.
			if (hoveredEnemyState) {
				HandleEnemyHovered(selectedUnit, hoveredUnit);
			}
		}

		#endregion
	}
}

/*
 * Drives the hover highlight, cursor, minimap marker and collider of one unit's graphics. Init
 * must run first, as it stores the unit view, takes the HighlightableObject from the root
 * transform and colors the minimap blob, radar and highlight by faction. The other methods are
 * called as the unit is shown, hidden, hovered, selected or killed.
 */
using UnityEngine;
using EvteLio.Tx.View.Entities;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx;
using EvteLio.JAF.UI;
using EvteLio.Tx.Commands;

/**
 * Handles interactions such as mouse over and mouse click with the unit's view.
 * This is NOT a representation for a game action (no movement or camera control here)
 * This handles colors and effects of the mouse interacting with the unit graphics
 **/

public class UnitInteractionView : MonoBehaviour {

  //UnitView
  private HighlightableObject highlight;
  private UnitEntityView unitView;
  private UnitFaction unitFaction;
  public Renderer mouseOverRenderer, crosshairRenderer;
  public Transform minimapBlob, minimapRadar;

  //colors
  public static readonly Color minimapUnitNormal = Color.green;
  public static readonly Color highlightUnitNormal = Color.yellow; //seems to be best between team colors
  public static readonly Color minimapUnitSelected = Color.white;
  public static readonly Color minimapUnitEnemy = Color.red;
  public static readonly Color highlightUnitEnemy = Color.red;

  //Properties
  public UnitEntityView UnitView
  {
    get { return unitView; }
  }

  // Use this for initialization
  public void Init(UnitEntityView unitView)
  {
    this.unitView = unitView;
    highlight = transform.root.GetComponent<HighlightableObject>();
    unitFaction = unitView.Unit.Faction;
    //update faction color
    if (unitFaction == UnitFaction.HERO) {
      minimapBlob.renderer.material.color = minimapUnitNormal;
      minimapRadar.particleSystem.startColor = minimapUnitNormal;
      highlight.ConstantParams(highlightUnitNormal);
    } else if (unitFaction == UnitFaction.ENEMY) {
      minimapBlob.renderer.material.color = minimapUnitEnemy;
      minimapRadar.particleSystem.startColor = minimapUnitEnemy;
      highlight.ConstantParams(highlightUnitEnemy);
    }
  }

  public void OnUnitShow()
  {
    // A shown unit starts with the mouse-over and crosshair renderers off and its collider on, so
    // it can be hit again after OnUnitHide.
    mouseOverRenderer.enabled = false;
    crosshairRenderer.enabled = false;
    collider.enabled = true;
  }

  public void OnUnitHide()
  {
    collider.enabled = false;
  }

  public void OnHover()
  {
    highlight.ConstantOnImmediate();
    if (unitView.Unit.Faction == UnitFaction.ENEMY) {
      // Asks the active representation what a normal attack with no auto fire on this unit costs.
      // A result of 0 or more shows the crosshair cursor; -1, also returned when no representation
      // is active, shows the no-action cursor. Hovering a non-enemy unit leaves the cursor
      // unchanged.
      if (TXC.InteractionManager.GetCommandAP<AttackCommand>(unitView.Unit, AimingMode.Normal, AutoFireMode.None) > -1) {
        TXC.GUIManager.MouseCursorController.SetCursor(MouseCursorController.CursorMode.Crosshair);
      } else {
        TXC.GUIManager.MouseCursorController.SetCursor(MouseCursorController.CursorMode.NoActionAvail);
      }
    }
  }

  public void OnUnhover()
  {
    highlight.ConstantOffImmediate();
    TXC.GUIManager.MouseCursorController.SetCursor(MouseCursorController.CursorMode.Normal);
  }

  public void SetUnitSelected()
  {
    // Selection only recolors hero markers: white when selected, green otherwise.
    if (unitView.Unit.Faction == UnitFaction.HERO) {
      minimapBlob.renderer.material.color = minimapUnitSelected;
      minimapRadar.particleSystem.startColor = minimapUnitSelected;
    }
  }

  public void SetUnitDeselected()
  {
    if (unitView.Unit.Faction == UnitFaction.HERO) {
      minimapBlob.renderer.material.color = minimapUnitNormal;
      minimapRadar.particleSystem.startColor = minimapUnitNormal;
    }
  }

  public void SetDead()
  {
    // Unhovering first drops the highlight and resets the cursor. The crosshair and minimap
    // objects are then deactivated and the collider disabled, so the dead unit gets no more hovers
    // or clicks.
    OnUnhover();
    mouseOverRenderer.enabled = false;
    crosshairRenderer.enabled = false;
    crosshairRenderer.gameObject.SetActive(false);
    minimapBlob.gameObject.SetActive(false);
    minimapRadar.gameObject.SetActive(false);
    collider.enabled = false;
  }
}

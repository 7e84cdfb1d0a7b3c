/*
 * GUI messages for the start and end of panel animations and for unit hover in and out.
 */
using UnityEngine;

public enum GUIMessages
{
	PanelAnimationStart,
	PanelAnimationEnd,
	UnitHovered,
	UnitOut
}

/*
 * Input event messages: tile and scene UI input, camera pan, zoom and rotate, and unit switching.
 */
using UnityEngine;

public enum InputMessages
{
	TileInput,
	SceneUIInput,
	EmptyInput,
	Pan,
	Zoom,
	Rotate,
	Click,
	PanTo,
	SwitchUnit,
	SwitchUnitBack,
	NumButton,
	CameraControlStart,
	CameraControlStop
}

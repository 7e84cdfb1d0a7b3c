/*
 * Names Unity layers by index; numbers 1 to 7 and 18 have no member, and every value lies in
 * Unity's 0 to 31 layer range.
 */
using UnityEngine;

public enum GameLayers
{
	DefaultLayer	= 0,
	GridLayer		= 8,
	UnitsLayer		= 9,
	NGUI			= 10,
	RoofLayer		= 11,
	StrategicLayer	= 12,
	Minimap			= 13,
	MinimapTexture	= 14,
	WeaponsLayer	= 15,
	GizmoNoRender	= 16,
	WallTransparent	= 17,
	SceneUI			= 19,
	DeadUnitsLayer	= 20,
	HighlightFriends	= 21,
	HighlightEnemies	= 22,
	HighlightNPCs		= 23,
	HighlightLoot		= 24,
	HighlightSelected	= 25
}

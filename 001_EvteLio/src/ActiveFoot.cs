/*
 * Names which foot, left or right, is currently the active one.
 */
using UnityEngine;

public enum ActiveFoot
{
	LEFT,
	RIGHT,
}

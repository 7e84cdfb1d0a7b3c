/*
 * Animation directions relative to a unit, with NONE meaning no direction.
 */
using UnityEngine;

public enum AnimationDirection {
	NONE,
	FRONT,
	BACK,
	LEFT,
	RIGHT
}

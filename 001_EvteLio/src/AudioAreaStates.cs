/*
 * Classes an audio area by its size, from Cramped to GreatHall, or None.
 */
using UnityEngine;

public enum AudioAreaStates
{
	None,
	Cramped,
	Normal,
	GreatHall
}

/*
 * Four audio priority levels whose values rise from Lowest to Untouchable.
 */
using UnityEngine;

public enum AudioPriority
{
	Lowest,
	Low,
	Standard,
	Untouchable
}

/*
 * Declares the combat view's message queue names and the common game event messages, such as a new
 * round or XP gained.
 */
using UnityEngine;

public enum CombatViewQueues
{
	CommonMessages,
	InputMessages,
	GUIMessages,
}

public enum CommonMessages
{
	EventProcessingFinished,
	NewRound,
	GameOver,
	StateChanged,
	NewEnemySpotted,
	XPGained,
	APHighlight,
	ContainerItemPickedUp,
	ContainerItemDiscarded,
	AttackOccured
	

}

/// <summary>
/// Movement animation state: idle, moving, or waiting for an event.
/// </summary>
public enum MoveAnimationState
{
	Idle,
	Moving,
	WaitEvent
}

using UnityEngine;

/// <summary>
/// The moves between AudioAreaStates that AudioAreaStateHandler.Apply takes; each leads into the
/// state it names.
/// </summary>
public enum AudioAreaTransitions
{
	ToNone,
	ToCramped,
	ToNormal,
	ToGreatHall
}

namespace AnimationOrTween
{
	/// <summary>
	/// What to do with the object when the animation finishes.
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// The sign matches the Direction value after which the object is disabled.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}
}

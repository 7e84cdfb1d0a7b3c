namespace AnimationOrTween
{
	/// <summary>
	/// What to do with the target game object when it gets enabled.
	/// </summary>

	public enum EnableCondition
	{
		/// <summary>
		/// DoNothing is the default, with value 0.
		/// </summary>
		DoNothing,
		
		EnableThenPlay,
}
}

namespace AnimationOrTween
{
	/// <summary>
	/// Which direction to evaluate the animation in. Forward goes start->end, reverse goes end->start.
	/// </summary>

	public enum Direction
	{
		/// <summary>
		/// The sign gives the playback direction and zero means toggle.
		/// </summary>
		Reverse = -1,
		Toggle	= 0,
		Forward	= 1,
	}
}

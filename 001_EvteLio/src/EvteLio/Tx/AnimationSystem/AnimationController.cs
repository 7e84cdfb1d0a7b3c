namespace EvteLio.Tx.AnimationSystem
{
	/// <summary>
	/// Animation states of a unit's body, named by the weapon views.
	/// </summary>
	public class AnimationController
	{
		public enum State
		{
		}
	}
}

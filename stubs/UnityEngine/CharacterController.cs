// Stand-in for the Unity engine: CharacterController (moves its transform; no collisions).
namespace UnityEngine
{
	/// <summary>
	/// A walking body: Move shifts the transform by the motion given.
	/// </summary>
	public class CharacterController : Collider
	{
		public void Move(Vector3 motion)
		{
			transform.position += motion;
		}
	}
}

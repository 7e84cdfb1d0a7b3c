// Stand-in for the Unity engine: ParticleSystem (emission settings kept as data; no particles are made).
namespace UnityEngine
{
	/// <summary>
	/// A particle emitter; its settings are kept, nothing is simulated.
	/// </summary>
	public class ParticleSystem : Component
	{
		public bool enableEmission = true;
		public float emissionRate = 10f;
		public float startSpeed = 5f;
		public float startSize = 1f;
		public Color startColor = Color.white;
	}
}

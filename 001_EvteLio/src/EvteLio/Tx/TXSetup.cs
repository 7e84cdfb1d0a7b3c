using UnityEngine;

namespace EvteLio.Tx
{
	/// <summary>
	/// Fixed setup of the tactical world: the size of one grid block in world units (the tile
	/// size the root motion data is scaled by, and the height unit for shots).
	/// </summary>
	public static class TXSetup
	{
		public static readonly Vector3 blockSize = new Vector3(0.96f, 0.96f, 0.96f);
	}
}

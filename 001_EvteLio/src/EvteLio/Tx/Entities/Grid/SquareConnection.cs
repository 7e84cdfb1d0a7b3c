namespace EvteLio.Tx.Entities.Grid
{
	/// <summary>
	/// Heights at which two squares are tested for a connection, as stance levels (0..2) of
	/// JAFTileModel.IsAccessible; a quarter connection is the lowest level.
	/// </summary>
	public static class SquareConnection
	{
		public const int QUARTER = 0;
	}
}

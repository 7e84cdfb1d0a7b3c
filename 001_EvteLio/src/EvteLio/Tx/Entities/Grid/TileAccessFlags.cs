using System;

namespace EvteLio.Tx.Entities.Grid
{
	[Flags]
	public enum TileAccessFlags
	{

		None = 0,
		TestUnits = 1,
		TestObjects = 2,
		TestFlame = 4,
		TestDoors = 8,
		/// <summary>
		/// 21 combines TestUnits, TestFlame and the bit 16, which has no name; it does not contain
		/// TestObjects or TestDoors.
		/// </summary>
		TestAll = 21
	}
}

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
		/// 15 combines TestUnits, TestObjects, TestFlame and TestDoors.
		/// </summary>
		TestAll = 15
	}
}

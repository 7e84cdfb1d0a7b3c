/*
 * Serializable per-tile state that can change during play: which unit stands on the tile and which
 * level objects lie on it. It is serialized like the grid, with plain fields through
 * `SerializationHelper` and the level object list under its own "levelObjects" key.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using EvteLio.Tx.Serialization;

namespace EvteLio.Tx.Entities.Grid
{
	[Serializable]
	public class TileData : ISerializable
	{
		protected int id = -1;
		/// <summary>
		/// A value of -1 means no unit stands on the tile.
		/// </summary>
		protected int unitId = -1;

		[CustomSerialized]
		protected List<GarroTix.NetworkedCombatSystem.LevelObject> levelObjects = new List<GarroTix.NetworkedCombatSystem.LevelObject>();

		protected TileData(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Deserialize(this, info, context);
			levelObjects = SerializationHelper.DeserializeList<GarroTix.NetworkedCombatSystem.LevelObject>(info, "levelObjects");
		}

		public TileData(int id)
        {
			this.id = id;
        }

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			SerializationHelper.Serialize(this, info, context);
			SerializationHelper.SerializeList(info, "levelObjects", levelObjects);
		}

		/// <summary>
		/// True only when the tile has no unit and no level objects.
		/// </summary>
		public virtual bool IsDefault()
		{
			return unitId == -1 && levelObjects.Count == 0;
		}

		public int Id { get { return id; } }
		public List<GarroTix.NetworkedCombatSystem.LevelObject> LevelObjects { get { return levelObjects; } set { levelObjects = value; } } 
		public int UnitId { get { return unitId; } set { unitId = value; } }
	}
}

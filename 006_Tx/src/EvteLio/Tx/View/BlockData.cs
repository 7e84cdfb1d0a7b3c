using EvteLio.Tx.JObjectSerialization;
using System.Collections.Generic;
using UnityEngine;

namespace EvteLio.Tx.View
{
	/// <summary>
	/// One block of an asset's geometry: the tile it fills (x, z on the grid, y the height level),
	/// what its centre does, and its four sides in the asset's own directions (east, north, west,
	/// south), turned with the asset when asked for a world direction.
	/// </summary>
	[System.Serializable]
	public class BlockData
	{
		[System.Serializable]
		public struct TilePosition
		{
			public int x;
			public int y;
			public int z;

			public TilePosition(int x, int y, int z)
			{
				this.x = x;
				this.y = y;
				this.z = z;
			}
		}

		public TilePosition globalPositionInTileUnits;
		public PropertyData property = new PropertyData();
		public PropertyData[] sides = { new PropertyData(), new PropertyData(), new PropertyData(), new PropertyData() };

		/// <summary>
		/// The side facing the given view direction (East 0, North 2, West 4, South 6). A quarter
		/// turn of the asset clockwise moves each side two direction steps down.
		/// </summary>
		public PropertyData GetPropertyData(int direction, Transform assetTransform)
		{
			int steps = Mathf.RoundToInt(assetTransform.eulerAngles.y / 90f);
			int local = ((direction + 2 * steps) % 8 + 8) % 8;
			return sides[local / 2];
		}

		/// <summary>
		/// Reads {"position": [x, y, z], "property": {...}, "sides": [{...} x4]}; a missing
		/// property or side stays open.
		/// </summary>
		public static BlockData FromJson(JObject data)
		{
			BlockData block = new BlockData();
			JArray pos = data.GetArray("position");
			block.globalPositionInTileUnits = new TilePosition(pos.GetValue(0).AsInt(), pos.GetValue(1).AsInt(), pos.GetValue(2).AsInt());
			if (data.values.ContainsKey("property"))
			{
				block.property = PropertyData.FromJson(data.GetObject("property"));
			}
			if (data.values.ContainsKey("sides"))
			{
				JArray sides = data.GetArray("sides");
				for (int i = 0; i < 4 && i < sides.arrayValues.Count; i++)
				{
					block.sides[i] = PropertyData.FromJson(sides.arrayValues[i]);
				}
			}
			return block;
		}

		public Dictionary<string, object> Serialize()
		{
			var output = new Dictionary<string, object>();
			output.Add("position", new int[] { globalPositionInTileUnits.x, globalPositionInTileUnits.y, globalPositionInTileUnits.z });
			output.Add("property", property.Serialize());
			var sideList = new List<object>();
			foreach (var side in sides)
			{
				sideList.Add(side.Serialize());
			}
			output.Add("sides", sideList);
			return output;
		}
	}
}

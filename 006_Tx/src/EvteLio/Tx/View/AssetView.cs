using EvteLio.Tx.Helpers;
using EvteLio.Tx.JObjectSerialization;
using System.Collections.Generic;
using UnityEngine;

namespace EvteLio.Tx.View
{
	/// <summary>
	/// An asset placed in a level: its prefab id, its transform and the blocks it fills on the
	/// grid. Serialize writes the entry a level file holds for it and Deserialize reads it back.
	/// </summary>
	public class AssetView : MonoBehaviour
	{
		/// <summary>
		/// Root object ("_" plus the kind) the LevelLoader groups instances under; None leaves
		/// them at the root.
		/// </summary>
		public enum InstanceParent
		{
			None,
			Props,
			Logic
		}

		public string prefabId = string.Empty;
		public InstanceParent instanceParent = InstanceParent.None;
		public BlockData[] tileData = new BlockData[0];

		public virtual Dictionary<string, object> Serialize()
		{
			var output = new Dictionary<string, object>();
			output.Add("_prefabId", prefabId);
			output.Add("position", SerializationHelper.Vector3ToArray(transform.position));
			output.Add("rotation", SerializationHelper.Vector3ToArray(transform.eulerAngles));
			output.Add("scale", SerializationHelper.Vector3ToArray(transform.localScale));
			var blocks = new List<object>();
			foreach (var block in tileData)
			{
				blocks.Add(block.Serialize());
			}
			output.Add("tileData", blocks);
			return output;
		}

		/// <summary>
		/// Keys missing from the entry keep what the prefab had.
		/// </summary>
		public virtual void Deserialize(JObject data)
		{
			prefabId = data.ReadValue<string>("_prefabId", prefabId);
			if (data.values.ContainsKey("position"))
			{
				transform.position = data.GetArray("position").AsVector3();
			}
			if (data.values.ContainsKey("rotation"))
			{
				transform.eulerAngles = data.GetArray("rotation").AsVector3();
			}
			if (data.values.ContainsKey("scale"))
			{
				transform.localScale = data.GetArray("scale").AsVector3();
			}
			if (data.values.ContainsKey("tileData"))
			{
				JObject[] blocks = data.GetArray("tileData").AsArray<JObject>();
				tileData = new BlockData[blocks.Length];
				for (int i = 0; i < blocks.Length; i++)
				{
					tileData[i] = BlockData.FromJson(blocks[i]);
				}
			}
		}
	}
}

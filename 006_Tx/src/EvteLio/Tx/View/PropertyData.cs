using EvteLio.Tx.JObjectSerialization;
using System.Collections.Generic;

namespace EvteLio.Tx.View
{
	/// <summary>
	/// What a block or one of its sides does to the tile: stops movement, stops line of sight,
	/// gives cover. Combined with |, which keeps every flag set on either side.
	/// </summary>
	[System.Serializable]
	public class PropertyData
	{
		public bool BlockMovement;
		public bool BlockLoS;
		public bool ProvidesCover;

		public static PropertyData operator |(PropertyData a, PropertyData b)
		{
			PropertyData result = new PropertyData();
			result.BlockMovement = a.BlockMovement || b.BlockMovement;
			result.BlockLoS = a.BlockLoS || b.BlockLoS;
			result.ProvidesCover = a.ProvidesCover || b.ProvidesCover;
			return result;
		}

		/// <summary>
		/// Flags missing from the object stay false.
		/// </summary>
		public static PropertyData FromJson(JObject data)
		{
			PropertyData result = new PropertyData();
			result.BlockMovement = data.ReadValue<bool>("blockMovement", false);
			result.BlockLoS = data.ReadValue<bool>("blockLoS", false);
			result.ProvidesCover = data.ReadValue<bool>("providesCover", false);
			return result;
		}

		public Dictionary<string, object> Serialize()
		{
			return new Dictionary<string, object>() { { "blockMovement", BlockMovement }, { "blockLoS", BlockLoS }, { "providesCover", ProvidesCover } };
		}
	}
}

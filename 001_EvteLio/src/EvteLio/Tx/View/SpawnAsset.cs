using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.GameLogic;
using EvteLio.Tx.JObjectSerialization;
using System.Collections.Generic;

namespace EvteLio.Tx.View
{
	/// <summary>
	/// Spawn point of one unit at the tile of its first block: a mercenary slot (Faction1), an
	/// enemy (Faction2) or a named NPC (NI) with its unit id and click triggers. The unit faces
	/// the asset's rotation unless randomDirection is set.
	/// </summary>
	public class SpawnAsset : AssetView
	{
		public UnitFaction faction = UnitFaction.Faction1;
		public string npcName = string.Empty;
		public string unitID = string.Empty;
		public bool randomDirection = false;
		public Trigger[] onClickTriggers = new Trigger[0];

		public override Dictionary<string, object> Serialize()
		{
			var output = base.Serialize();
			output.Add("faction", faction.ToString());
			output.Add("npcName", npcName);
			output.Add("unitID", unitID);
			output.Add("randomDirection", randomDirection);
			var triggers = new List<object>();
			foreach (var trigger in onClickTriggers)
			{
				var data = new Dictionary<string, object>();
				trigger.Serialize(data);
				triggers.Add(data);
			}
			output.Add("onClickTriggers", triggers);
			return output;
		}

		public override void Deserialize(JObject data)
		{
			base.Deserialize(data);
			faction = data.ReadValue<UnitFaction>("faction", faction);
			npcName = data.ReadValue<string>("npcName", npcName);
			unitID = data.ReadValue<string>("unitID", unitID);
			randomDirection = data.ReadValue<bool>("randomDirection", randomDirection);
			if (data.values.ContainsKey("onClickTriggers"))
			{
				JObject[] triggers = data.GetArray("onClickTriggers").AsArray<JObject>();
				onClickTriggers = new Trigger[triggers.Length];
				for (int i = 0; i < triggers.Length; i++)
				{
					onClickTriggers[i] = new Trigger();
					onClickTriggers[i].Deserialize(triggers[i]);
				}
			}
		}
	}
}

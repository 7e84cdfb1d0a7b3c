/*
 * Quest lifecycle states with widely spaced values, written to JSON by name through
 * StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EvteLio.Tx.Quest
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum QuestState
	{
		New = 0,
		Active = 100,
		Completed = 1000,
		Failed = 10000,
		Removed = 100000,
	}
}

/*
 * Whether a quest is Mandatory or Optional.
 */
namespace EvteLio.Tx.Quest
{
	public enum QuestType
	{
		Mandatory,
		Optional
	}
}

/*
 * AI turn phases: None, a HiveMind phase and an Actions phase.
 */
namespace EvteLio.Tx.AI
{
	public enum AIPhase
	{
		None,
		HiveMind,
		Actions
	}
}

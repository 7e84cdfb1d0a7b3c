/*
 * Kinds of AI decision: a command, ending the turn, or Empty.
 */
namespace EvteLio.Tx.AI
{
	public enum DecisionType
	{
		Command,
		EndTurn,
		Empty
	}
}

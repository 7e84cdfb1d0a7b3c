/*
 * Lists the two cheat kinds that a command can carry.
 */
namespace EvteLio.Tx.Commands
{
	public enum CheatType
	{
		KillEmAll,
		ShowBoobs
	}
}

/*
 * Fire modes for a command: None, Burst or Auto.
 */
namespace EvteLio.Tx.Commands
{
	public enum AutoFireMode
	{
		None,
		Burst,
		Auto

	}
}

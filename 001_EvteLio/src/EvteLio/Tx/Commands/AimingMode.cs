/*
 * Three aiming levels for a command: Normal, Focused and Super.
 */
namespace EvteLio.Tx.Commands
{
	public enum AimingMode
	{
		Normal,
		Focused,
		Super
	}
}

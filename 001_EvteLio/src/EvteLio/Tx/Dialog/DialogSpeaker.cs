/*
 * Who speaks a dialog line; values start at 1, so 0 names no member.
 */
namespace EvteLio.Tx.Dialog
{
	public enum DialogSpeaker
	{
		Player=1,
		NPC=2
	}
}

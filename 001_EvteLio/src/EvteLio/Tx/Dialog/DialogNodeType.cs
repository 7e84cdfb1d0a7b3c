/*
 * Kinds of dialog node: Root, Group, Action, Dialog or Unknown.
 */
namespace EvteLio.Tx.Dialog
{
	public enum DialogNodeType
	{
		Root,
		Group,
		Action,
		Dialog,
		Unknown

	}
}

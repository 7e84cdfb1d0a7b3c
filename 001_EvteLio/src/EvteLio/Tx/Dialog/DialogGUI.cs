/*
 * Draws a dialogue panel in a fixed screen area using immediate-mode GUI. With no current dialog,
 * it lists every loaded conversation with a start button per root; otherwise it renders the
 * current node and buttons for its valid links. Each OnGUI pass builds a fresh DisplayDialogueNode
 * iterator and runs it up to its first wait. The first time a dialog reaches a wait, the paused
 * iterator is handed to a coroutine that finishes it after the delay, and that is when automatic
 * advances through SetCurrent happen. pendingDialog keeps later passes from scheduling the same
 * dialog again.
 */
using UnityEngine;

namespace EvteLio.Tx.Dialog
{

public class DialogGUI : MonoBehaviour
{
	private System.Collections.IEnumerator DisplayDialogueNode(Dialog dialogue)
	{
		// Action nodes show their text for four seconds, if they have any, then follow a lone
		// valid link or end the conversation when there are zero or several.
		if (dialogue.NodeType == DialogNodeType.Action)
		{
			if (dialogue.Text != string.Empty)
			{
				GUILayout.Label(dialogue.Speaker + " " + dialogue.Text);	
				yield return new WaitForSeconds(4f);
			}
			var links = TXC.DialogManager.GetValidLinks(dialogue);
			if (links.Count == 1)
			{
				var link = links[0];

				TXC.DialogManager.SetCurrent(link.ConversationID, link.DialogID);
			}
			else
			{
				TXC.DialogManager.EndConversation();
			}
		}
		else if (dialogue.NodeType == DialogNodeType.Dialog)
		{
			GUILayout.Label(dialogue.Speaker + " " + dialogue.Text);
			var links = TXC.DialogManager.GetValidLinks(dialogue);

			// A single link to an NPC line is followed after two seconds instead of being offered
			// as a button.
			if (links.Count == 1)
			{
				var link = links[0];

				if (TXC.DialogManager.FindDialogByID(link.ConversationID, link.DialogID).NodeType == DialogNodeType.Dialog &&
					TXC.DialogManager.FindDialogByID(link.ConversationID, link.DialogID).Speaker == DialogSpeaker.NPC)
				{
					yield return new WaitForSeconds(2f);
					TXC.DialogManager.SetCurrent(link.ConversationID, link.DialogID);
					// Stop here so no link buttons are drawn for the old node.
					yield break;
				}
			}

			var validLinks = TXC.DialogManager.GetValidLinks(dialogue);

			foreach (var linkID in validLinks)
			{
				DisplayLinkButton(TXC.DialogManager.FindDialogByID(linkID.ConversationID, linkID.DialogID));
			}
			
		} 
		else if (dialogue.NodeType == DialogNodeType.Group || dialogue.NodeType == DialogNodeType.Root)
		{
			// Group and root nodes draw no text of their own; a single link to an NPC line is
			// followed at once, with no wait.
			var links = TXC.DialogManager.GetValidLinks(dialogue);

			if (links.Count == 1)
			{
				var link = links[0];

				if (TXC.DialogManager.FindDialogByID(link.ConversationID, link.DialogID).NodeType == DialogNodeType.Dialog &&
					TXC.DialogManager.FindDialogByID(link.ConversationID, link.DialogID).Speaker == DialogSpeaker.NPC)
				{
					TXC.DialogManager.SetCurrent(link.ConversationID, link.DialogID);
					yield break;
				}
			}

			var validLinks = TXC.DialogManager.GetValidLinks(dialogue);

			foreach (var linkID in validLinks)
			{
				DisplayLinkButton(TXC.DialogManager.FindDialogByID(linkID.ConversationID, linkID.DialogID));
			}
		}
	}

	private void DisplayLinkButton(Dialog dialogue)
	{
		// Group nodes are flattened recursively: their valid children are drawn as buttons in
		// place of the group.
		if (dialogue.NodeType == DialogNodeType.Action)
		{
			if (GUILayout.Button("Action: " + dialogue.ActionText))
			{
				TXC.DialogManager.SetCurrent(dialogue.ConversationID, dialogue.DialogID);
			}
		}
		else if (dialogue.NodeType == DialogNodeType.Dialog)
		{
			if (GUILayout.Button(dialogue.Text))
			{
				TXC.DialogManager.SetCurrent(dialogue.ConversationID, dialogue.DialogID);
			}
		} 
		else if (dialogue.NodeType == DialogNodeType.Group)
		{
			var links = TXC.DialogManager.GetValidLinks(dialogue);
			foreach (var linkID in links)
			{
				DisplayLinkButton(TXC.DialogManager.FindDialogByID(linkID.ConversationID, linkID.DialogID));
			}
		} 
		else if (dialogue.NodeType == DialogNodeType.Root)
		{
			Debug.LogError("ROOT AS BUTTON???");	
		}
	}

	private void DisplayConversationMenu()
	{
		var convos = TXC.DialogManager.ListOfConversations();

		if (convos.Count == 0)
		{
			GUILayout.Label("None");
		} else {
			foreach (var convo in convos)
			{
				GUILayout.Label(convo.ConversationID + " " + convo.RootDialogs.Count);

				foreach (var dialogID in convo.RootDialogs)
				{
					var dialog = TXC.DialogManager.FindDialogByID(convo.ConversationID, dialogID);

					// The label shows the conversation ID, so several roots in one conversation
					// produce identically labelled buttons.
					if (GUILayout.Button("Start Conversation " + dialog.ConversationID))
					{
						TXC.DialogManager.SetCurrent(dialog.ConversationID, dialog.DialogID);
					}
				}
			}
		}
	}
	
	private Dialog pendingDialog;

	/// <summary>
	/// Yielding routine.Current lets Unity perform the wait the node paused on, and MoveNext then
	/// runs the rest of the node. Every step after a wait in DisplayDialogueNode only changes the
	/// current node and draws nothing.
	/// </summary>
	private System.Collections.IEnumerator ResumeDialogueNode(System.Collections.IEnumerator routine)
	{
		yield return routine.Current;
		routine.MoveNext();
		pendingDialog = null;
	}

	private void OnDisable()
	{
		// Stopping coroutines and clearing pendingDialog together keeps a pending wait from
		// advancing the dialogue while disabled, and lets the same dialog schedule again when
		// re-enabled.
		StopAllCoroutines();
		pendingDialog = null;
	}

	private void OnGUI()
	{
		GUILayout.BeginArea(new Rect(700, 0, 300, 500));
		GUILayout.BeginVertical();

		GUILayout.Label("Dialogue");

		var dialog = TXC.DialogManager.GetCurrentDialog();
		
		if (dialog != null)
		{
			// The node is drawn on every OnGUI call; only one wait per dialog continues as a coroutine.
			var routine = DisplayDialogueNode(dialog);
			// MoveNext is true only when the node yielded a wait. Nodes that finish without
			// waiting, such as an Action node with empty text, advance synchronously inside this
			// call.
			if (routine.MoveNext() && pendingDialog != dialog)
			{
				pendingDialog = dialog;
				StartCoroutine(ResumeDialogueNode(routine));
			}
		} else {
			DisplayConversationMenu();
		}

		GUILayout.EndVertical();
		GUILayout.EndArea();
	}
}

}

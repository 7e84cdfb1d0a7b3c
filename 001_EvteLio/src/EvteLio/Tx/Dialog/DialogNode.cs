/*
 * Defines a dialogue node and the link that points from one node to another, both built from JSON
 * with a nested Fields object. Dialog.FromJSON requires an ID, classifies the node, and copies
 * only the text fields its type uses. It also parses the Actor field as an integer speaker and
 * converts each outgoing link. Links without both destination keys are dropped. Each link carries
 * its own destination conversation ID, so a link may lead into another conversation.
 */
using System.Collections.Generic;
using EvteLio.Tx.JObjectSerialization;
using UnityEngine;

namespace EvteLio.Tx.Dialog
{

	public class Dialog {
		/// <summary>
		/// The parameter names differ from the properties they fill: filterCondition sets
		/// ConditionScript, filterText sets ConditionText, and activationScript sets EffectScript.
		/// </summary>
		public Dialog(string conversationID, int dialogID, bool isRoot, string filterCondition, string filterText, DialogNodeType nodeType, DialogSpeaker speaker, string text, string actionText, string activationScript, List<DialogLink> outgoingLinks) {
			ConversationID = conversationID;
			DialogID = dialogID;
			IsRoot = isRoot;
			ConditionScript = filterCondition;
			ConditionText = filterText;
			NodeType = nodeType;
			Speaker = speaker;
			Text = text;
			ActionText = actionText;
			EffectScript = activationScript;
			OutgoingLinks = outgoingLinks;
		}

		public static Dialog FromJSON(string conversationID, JObject dialog)
		{
			if (Validate(dialog))
			{
				var nodeType = DetermineNodeType(dialog);

				// An unknown type is logged, but the node is still built, with empty text and
				// action text.
				if (nodeType == DialogNodeType.Unknown)
				{
					Debug.LogError("Unknown node type found in " + conversationID + " for node " + dialog.GetValue("ID").AsInt());
				}
				
				string text = string.Empty;

				string actionText = string.Empty;

				// Only Action and Dialog nodes get text. An Action node carries both its spoken
				// text and its menu label; Root and Group nodes keep both strings empty.
				switch (nodeType)
				{
					case DialogNodeType.Action:
						text = dialog.GetObject("Fields").GetValue("Dialogue Text").AsString();
						actionText = dialog.GetObject("Fields").GetValue("Menu Text").AsString();
						break;

					case DialogNodeType.Dialog:
						text = dialog.GetObject("Fields").GetValue("Dialogue Text").AsString();
						break;
				}

				// ConditionText is always passed as empty here. int.Parse throws if the Actor
				// string is not a number, and the result is cast to DialogSpeaker with no range
				// check.
				return new Dialog(conversationID,
					dialog.GetValue("ID").AsInt(),
					dialog.GetValue("IsRoot").As<bool>(),
					dialog.GetValue("ConditionsString").AsString(),
					string.Empty,
					nodeType,
					(DialogSpeaker)(int.Parse(dialog.GetObject("Fields").GetValue("Actor").AsString())),
					text,
					actionText,
					dialog.GetValue("UserScript").AsString(),
					ConvertToLinksList(conversationID, dialog.GetArray("OutgoingLinks"))
				);
			}
			
			Debug.LogError("Creating dialog from JSON failed!");
			
			return null;
		}

		private static List<DialogLink> ConvertToLinksList(string conversationID, JArray linksArray)
		{
			var ret = new List<DialogLink>();
			
			foreach (JObject link in linksArray.arrayValues)
			{
				var newLink = DialogLink.FromJSON(conversationID, link);

				if (newLink != null)
				{
					ret.Add(newLink);
				}
			}

			return ret;
		}

		private static bool Validate(JObject dialog)
		{
			bool valid = true;
			string validErrors = string.Empty;
			
			// Only ID is checked; the other keys read in FromJSON are not validated here.
			if (!dialog.values.ContainsKey("ID"))
			{
				valid = false;
				validErrors += "Missing ID";
			}

			if (!valid)
			{
				Debug.LogError("Dialog failed validating JSON data structure");
				Debug.LogError("Errors:" + validErrors);
			}
			
			return valid;
		}

		private static DialogNodeType DetermineNodeType(JObject dialog)
		{
			// Checks run in priority order: root, then group, then a non-empty Menu Text makes an
			// Action, then a non-empty Dialogue Text makes a Dialog. Example: a node with both
			// texts set is an Action, and a root node that has text is still a Root, with no text
			// copied.
			if (dialog.GetValue("IsRoot").As<bool>())
			{
				return DialogNodeType.Root;
			}
			
			if (dialog.GetValue("IsGroup").As<bool>())
			{
				return DialogNodeType.Group;
			}

			// The key check comes first, so GetValue is only called on a key that exists.
			if (dialog.GetObject("Fields").values.ContainsKey("Menu Text") && dialog.GetObject("Fields").GetValue("Menu Text").AsString() != string.Empty)
			{
				return DialogNodeType.Action;
			}
			
			if (dialog.GetObject("Fields").values.ContainsKey("Dialogue Text") && dialog.GetObject("Fields").GetValue("Dialogue Text").AsString() != string.Empty)
			{
				return DialogNodeType.Dialog;
			}
			
			Debug.LogError("Unknown dialogue node type");
			
			return DialogNodeType.Unknown;
		}

		public string ConversationID { get; set; }
		public int DialogID { get; set; }
		public bool IsRoot { get; set; }
		public string ConditionScript { get; set; }
		public string ConditionText { get; set; }
		public DialogNodeType NodeType { get; set; }
		public DialogSpeaker Speaker { get; set; }
		public string Text { get; set; }
		public string ActionText { get; set; }
		public string EffectScript { get; set; }
		public List<DialogLink> OutgoingLinks { get; set; }
	}
	
	public class DialogLink
	{
		public DialogLink(string conversationID, int dialogID)
		{
			ConversationID = conversationID;
			DialogID = dialogID;
		}

		public static DialogLink FromJSON(string conversationID, JObject dialogLink)
		{
			if (Validate(dialogLink))
			{
				// The destination conversation comes from the link's own JSON, so the link can
				// point into a different conversation.
				return
					new DialogLink(
						dialogLink.GetValue("DestinationConvoID").AsString(),
						dialogLink.GetValue("DestinationDialogID").AsInt());
			}

			return null;
		}

		private static bool Validate(JObject dialogLink)
		{
			bool valid = true;
			string validErrors = string.Empty;
			
			// Both keys are checked before returning, so one log lists every missing key.
			if (!dialogLink.values.ContainsKey("DestinationConvoID"))
			{
				valid = false;
				validErrors += "Missing DestinationConvoID";
			}
			
			if (!dialogLink.values.ContainsKey("DestinationDialogID"))
			{
				valid = false;
				validErrors += "Missing DestinationDialogID";

			}
			
			if (!valid)
			{
				Debug.LogError("DialogLink failed validating JSON data structure");
				Debug.LogError("Errors:" + validErrors);
			}
			
			return valid;
		}

		public string ConversationID { get; set; }
		public int DialogID { get; set; }
	}
}

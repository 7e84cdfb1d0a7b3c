/*
 * Builds a conversation from a parsed JSON object. FromJSON first checks that Fields holds a
 * non-empty ConversationID. It then turns each DialogNodes entry into a Dialog, and the
 * constructor records the ID of every dialog flagged as root. Entries whose parsing returns null
 * are dropped without failing the conversation. A failed validation logs errors and yields null.
 */
using System.Collections.Generic;
using EvteLio.Tx.JObjectSerialization;
using UnityEngine;

namespace EvteLio.Tx.Dialog
{
    public class Conversation
    {
        public Conversation(string conversationID, List<Dialog> dialogs)
        {
            ConversationID = conversationID;
            Dialogs = dialogs;

            // RootDialogs is derived from the given list only here; later changes to Dialogs do
            // not update it.
            RootDialogs = new List<int>();

            foreach (var d in dialogs)
            {
                if (d.IsRoot)
                {
                    RootDialogs.Add(d.DialogID);
                }
            }
        }

        public static Conversation FromJSON(JObject conversation)
        {
            if (Validate(conversation))
            {
                // The same ConversationID is stamped on every dialog, which becomes the default
                // conversation for that dialog's lookups.
                return new Conversation(
                    conversation.GetObject("Fields").GetValue("ConversationID").AsString(),
                    ConvertToDialogList(conversation.GetObject("Fields").GetValue("ConversationID").AsString(),
                        conversation.GetArray("DialogNodes")));
            }

            return null;
        }

        private static List<Dialog> ConvertToDialogList(string conversationID, JArray dialogArray)
        {
            var ret = new List<Dialog>();

            foreach (JObject dialog in dialogArray.arrayValues)
            {
                var newDialog = Dialog.FromJSON(conversationID, dialog);

                if (newDialog != null)
                {
                    ret.Add(newDialog);
                }
            }

            return ret;
        }

        private static bool Validate(JObject conversation)
        {
            bool valid = true;
            string validErrors = string.Empty;

            // A missing key and an empty string both fail. The key check runs first, so GetValue
            // is never reached for an absent entry.
            if (!conversation.GetObject("Fields").values.ContainsKey("ConversationID") ||
                conversation.GetObject("Fields").GetValue("ConversationID").AsString() == string.Empty)
            {
                valid = false;
                validErrors += "Missing ConversationID";
            }

            if (!valid)
            {
                Debug.LogError("Conversation failed validating JSON data structure");
                Debug.LogError("Errors:" + validErrors);
            }

            return valid;
        }

        public string ConversationID { get; set; }
        public List<Dialog> Dialogs { get; set; }
        public List<int> RootDialogs { get; set; }

        public void Dump()
        {
            // Logged at error level, with the ID and the number of root dialogs.
            Debug.LogError(ConversationID + " " + RootDialogs.Count);
        }
    }
}

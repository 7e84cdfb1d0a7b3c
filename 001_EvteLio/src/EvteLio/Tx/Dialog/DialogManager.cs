/*
 * Holds every loaded conversation and the current position: a conversation ID, a dialog ID and the
 * NPC being talked to. The constructor registers the instance as TXC.DialogManager before loading,
 * so the loader's duplicate check calls back into it. StartConversation, reached from Lua,
 * resolves the NPC and enters the single root. SetCurrent then moves between nodes, runs each
 * node's effect script through the Lua handler, and shows or hides the dialog view. A link's
 * validity comes from running its target's condition script with the current NPC.
 */
using System;
using System.Collections.Generic;
using EvteLio.Lua;
using EvteLio.Tx.Entities.Units;
using GarroTix.NetworkedCombatSystem;
using UnityEngine;

namespace EvteLio.Tx.Dialog
{
    public class DialogManager
    {
        private List<Conversation> conversations;
        /// <summary>
        /// An empty ID paired with -1 means no active dialog; FindDialogByID returns null for this
        /// pair without logging.
        /// </summary>
        private string currentConversationID = string.Empty;
        private int currentDialogID = -1;
        private UnitID currentNPCID = UnitID.None;

        public DialogManager()
        {
            TXC.DialogManager = this;
	        Init();
        }

        private void Init()
        {
            // The list must exist before loading, because the loader calls FindConversationByID on
            // this instance, which iterates it.
            conversations = new List<Conversation>();
            
            var loader = new DialogLoader();

	        conversations = loader.LoadConversations();
        }

        public Conversation FindConversationByID(string conversationID)
        {
            foreach (var convo in conversations)
            {
                if (convo.ConversationID == conversationID)
                {
                    return convo;
                }   
            }

            return null;   
        }
        
        public List<Conversation> ListOfConversations()
        {
            return conversations;
        }

        /// <summary>
        /// Linear search over all conversations, then over the matching conversation's dialogs; the
        /// first match wins.
        /// </summary>
        public Dialog FindDialogByID(string conversationID, int dialogID)
        {
            foreach (var conversation in conversations)
            {
                if (conversation.ConversationID == conversationID)
                {
                    foreach (var dialog in conversation.Dialogs)
                    {
                        if (dialog.DialogID == dialogID)
                        {
                            return dialog;
                        }
                    }
                }
            }

            // A lookup is logged as failed only when both parts are set, so the no-dialog sentinel
            // stays quiet.
            if (conversationID != string.Empty && dialogID != -1)
            {
                Debug.LogError("FindDialogByID fail trying to find " + conversationID + " " + dialogID);
            }
            
            return null;
        }

        public Dialog GetCurrentDialog()
        {
            return this.FindDialogByID(currentConversationID, currentDialogID);
        }

        public void SetCurrent(string conversationID, int dialogID)
        {
            currentConversationID = conversationID;
            currentDialogID = dialogID;

            var currentDialog = GetCurrentDialog();

            if (currentDialog != null)
            {
                if (currentDialog.EffectScript != string.Empty)
                {
                    // If the effect starts a conversation, the Lua call has already set a new
                    // current node and shown its view. Returning skips redrawing the old node's
                    // links over it.
                    bool doingStartConversation = false;
                
                    if (GetCurrentDialog().EffectScript.Contains("dialog.Start"))
                    {
                        doingStartConversation = true;
                    }

                    GameLuaHandler.Instance.ExecuteDialogEffect(currentNPCID, GetCurrentDialog().EffectScript);

                    if (doingStartConversation)
                    {
                        return;
                    }
                }
            }

            // A null current dialog also lands in this branch, because GetValidLinks returns an
            // empty list for null.
            if (GetValidLinks(currentDialog).Count == 0)
            {
                TXC.GUIManager.DialogView.HideDialog(false);
            }
            else
            {
                TXC.GUIManager.DialogView.ShowDialog(currentDialog, GetValidLinks(currentDialog));
            }
        }
        
        public List<DialogLink> GetValidLinks(Dialog dialog)
        {
            var ret = new List<DialogLink>();

            if (dialog == null)
            {
                Debug.LogError("GetCurrentDialog returns null");
                return ret;
            }

            foreach (var link in dialog.OutgoingLinks)
            {
                var linkDialog = FindDialogByID(link.ConversationID, link.DialogID);

                if (linkDialog == null)
                {
                    Debug.LogError("Link is null - should not happen " + link.DialogID);
                    continue;
                }

                // Targets with no condition script are always valid; any others depend on the Lua
                // condition result for the current NPC.
                if (linkDialog.ConditionScript == string.Empty || GameLuaHandler.Instance.ExecuteDialogCondition(currentNPCID, linkDialog.ConditionScript))
                {
                    ret.Add(link);
                }
            }

            // A lone valid link to a group is replaced by the group's own valid links,
            // recursively. Example: node A links only to group G, which links to B and C, so
            // GetValidLinks(A) returns links to B and C.
            if (ret.Count == 1)
            {
                var retDialog = FindDialogByID(ret[0].ConversationID, ret[0].DialogID);

                if (retDialog.NodeType == DialogNodeType.Group)
                {
                    ret = GetValidLinks(retDialog);
                }
            }

            return ret;
        }

        //called by Lua - user script
        public void StartConversation(string conversationID, string npcID)
        {
            try
            {
                // Enum.Parse throws on an unknown name, and the dictionary indexer throws on a
                // missing unit; both are caught and logged. A failed Parse leaves currentNPCID at
                // its previous value.
                currentNPCID = (UnitID)Enum.Parse(typeof(UnitID), npcID);

                var unit = UnitsLoader.Instance.PlayerUnits[currentNPCID];
			
                TXC.GUIManager.DialogView.SetDialogNPC(unit);
            }
            catch (Exception)
            {
                Debug.LogError("Starting dialog failed with unknown NPC" + npcID);    
            }

            currentConversationID = conversationID;
            
            var conversation = FindConversationByID(conversationID);

            // Only a conversation with exactly one root can start. Zero or several roots leave
            // currentDialogID at -1, so GetCurrentDialog returns null.
            if (conversation == null || conversation.RootDialogs.Count != 1)
            {
                Debug.LogError("Starting dialog failed with unknown or empty conversation " + conversationID);
		        currentDialogID = -1;	
	        }
            else
            {
                currentDialogID = conversation.RootDialogs[0];

		        var startDialog = FindDialogByID(currentConversationID, currentDialogID);

                var validLinks = GetValidLinks(startDialog);

                // A lone link is entered through SetCurrent so that its effect script runs;
                // otherwise the root itself is shown with its choices.
                if (validLinks.Count == 1)
                {
                    SetCurrent(validLinks[0].ConversationID, validLinks[0].DialogID);
                }
                else
                {
                    TXC.GUIManager.DialogView.ShowDialog(startDialog, validLinks);
                }
            }
        }

        public void EndConversation()
        {
            currentConversationID = string.Empty;
            currentDialogID = -1;
            currentNPCID = UnitID.None;
        }
    }
}

/*
 * Reads every .json file under the mod's Data/Dialogs directory and its subfolders, parses each
 * into a JObject, and turns each entry of Assets.Conversations into a Conversation. A conversation
 * is skipped with an error if the dialog manager already holds one with the same ID. That check
 * runs against the manager's list, not against loadedConversations.
 */
using System.Collections.Generic;
using EvteLio.Tx.JObjectSerialization;
using Newtonsoft.Json;
using UnityEngine;

namespace EvteLio.Tx.Dialog
{
    public class DialogLoader
    {
        public List<Conversation> LoadConversations()
        {
	        var dialogDirPath = FileManager.GetModDirectory("/Data/Dialogs");

	        var loadedConversations = new List<Conversation>();
	        
	        var files = System.IO.Directory.GetFiles(dialogDirPath, "*.json", System.IO.SearchOption.AllDirectories);
	        
		    foreach (var currentFilePath in files)
		    {
			    JObject content;
			    using (var sr = System.IO.File.OpenText(currentFilePath))
			    {
			        var reader = new JsonTextReader(sr);
					// Read moves the reader onto the first token before JObject.Deserialize
					// consumes it.
					reader.Read();
					content = EvteLio.Tx.JObjectSerialization.JObject.Deserialize(reader);
			    }

			    foreach (JObject convo in content.GetObject("Assets").GetArray("Conversations").arrayValues)
			    {
			    	var newConversation = Conversation.FromJSON(convo);

			    	if (newConversation != null)
			    	{
					    if (TXC.DialogManager.FindConversationByID(newConversation.ConversationID) != null)
					    {
						    Debug.LogError("Error loading conversations - duplicate conversation id found loading file: " + currentFilePath);
					    } else {
			    			loadedConversations.Add(newConversation);	
					    }
			    	}
			    }
			}

	        return loadedConversations;
        }
    }
}

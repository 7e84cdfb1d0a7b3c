/*
 * Loads every .json file under the mod's Data/Stories folder, subfolders included. It reads each
 * file's top-level Story object and converts it with Story.FromJSON. Stories that fail validation
 * are skipped. A story whose ID the story manager already reports is logged and left out.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using EvteLio.Tx.JObjectSerialization;

namespace EvteLio.Tx.Story
{
    public class StoryLoader
    {
        public List<Story> LoadStories()
        {
            string dir = FileManager.GetModDirectory("/Data/Stories");
            List<Story> stories = new List<Story>();
            string[] filePaths = Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories);
            foreach (string filePath in filePaths)
            {
                // Read in the entire file for parsing
                JObject fileObj;
                using (StreamReader file = File.OpenText(filePath))
                {
                    JsonReader reader = new JsonTextReader(file);
                    // The first Read moves the reader onto the opening token before the object is
                    // deserialized.
                    reader.Read();
                    fileObj = JObject.Deserialize(reader);
                }
                JObject data = fileObj.GetObject("Story");
                Story story = Story.FromJSON(data);
                if (story != null)
                {
                    if (TXC.StoryManager.FindStoryByID(story.StoryID) != null)
                    {
                        Debug.LogError("Error loading stories - duplicate story id found loading file: " + filePath);
                    }
                    else
                        stories.Add(story);
                }

            }
            return stories;
        }
    }
}

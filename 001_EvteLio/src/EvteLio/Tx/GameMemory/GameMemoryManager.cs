/*
 * Keeps a string-to-string memory in a dictionary, and Set, Get and Contains uppercase the key so
 * lookups ignore case. SaveMemory writes the whole dictionary as indented JSON under a
 * "gameMemory" property in Memory.json in the persistent data path. LoadStoredMemory reads that
 * property back and replaces whatever was held before.
 */
using System;
using UnityEngine;
using System.Text;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvteLio.Tx.GameMemory
{
    public class GameMemoryManager
    {
        Dictionary<string, string> gameMemory;

        public GameMemoryManager()
        {
            Init();
        }

        void Init() {
            gameMemory = new Dictionary<string, string>();
        }

        public void LoadStoredMemory()
        {
            // Resetting first drops any entries set before loading, even when no file exists.
            Init();

            string path = FileManager.GetPlatformPath(Application.persistentDataPath + "/Memory.json");

            if (!File.Exists(path)) {
                Debug.Log(Debug.FC_TX_LOG_LEVEL.INFO, "Trying to load file, but none was found");
                return;
            }

            EvteLio.Tx.JObjectSerialization.JObject root;

            using (StreamReader reader = File.OpenText(path))
            {

                JsonReader jrdr = new JsonTextReader(reader);
                
                // Moves the reader onto the first token before the object is deserialized from it.
                jrdr.Read();

                root = EvteLio.Tx.JObjectSerialization.JObject.Deserialize(jrdr).GetObject("gameMemory");
            }

            foreach (var kvp in root.values)
            {
                string key = kvp.Key;

                EvteLio.Tx.JObjectSerialization.JValue val = kvp.Value as EvteLio.Tx.JObjectSerialization.JValue;

                // Keys are added as they appear in the file; keys written through Set are already
                // uppercase, so Get finds them.
                gameMemory.Add(key, val.AsString());
            }
        }

        public void SaveMemory()
        {
            Dictionary<string, Dictionary<string, string>> serialization = new Dictionary<string, Dictionary<string, string>>();
            
            // Wrapping the dictionary under "gameMemory" gives the shape LoadStoredMemory expects,
            // e.g. {"gameMemory": {"DOOR": "open"}}.
            serialization.Add("gameMemory", gameMemory);

            File.WriteAllText(FileManager.GetPlatformPath(Application.persistentDataPath + "/Memory.json"), JsonConvert.SerializeObject(serialization, Formatting.Indented));
        }

        public void Set(string key, string value)
        {
            gameMemory[key.ToUpper()] = value;
        }

        public string Get(string key)
        {
            if (gameMemory.ContainsKey(key.ToUpper()))
            {
                return gameMemory[key.ToUpper()];
            }

            // A missing key and a stored empty string both return empty here, so use Contains to
            // tell them apart.
            return string.Empty;
        }

        public bool Contains(string key) {
            return gameMemory.ContainsKey(key.ToUpper());
        }

        /// <summary>
        /// Builds one "KEY = value" line for each entry after a header line.
        /// </summary>
        public void Dump() {
            StringBuilder builder = new StringBuilder();
            builder.Append("Memory Dump\n--------\n");
            foreach (var key in gameMemory.Keys)
            {
                builder.Append(key + " = " + gameMemory[key] + "\n");
            }
            Debug.LogError(builder.ToString());
        }
    }
}

/*
 * Reads the NPC and enemy name-and-response JSON arrays from the mod's data folder into lists.
 * Each method opens its file, reads the first token, deserializes an array and converts every
 * element with RandomNameResponse.FromJSON. Elements that fail validation are skipped, and so are
 * names that TXC.RandomNameResponseManager already finds or that appeared earlier in the same
 * file. The surviving entries are returned in file order. Nothing here catches exceptions, so a
 * missing file makes File.OpenText throw back to the caller.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using EvteLio.Tx.JObjectSerialization;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using EvteLio.Tx;
using static EvteLio.Tx.TXC;

namespace EvteLio.Tx
{
    public class RandomNameResponseLoader {
        public RandomNameResponseLoader(){}

        public List<RandomNameResponse> LoadNPCNames()
        {
            string fileName = FileManager.GetModFile("/Data/RandomNPCNamesAndResponses.json");
            List<RandomNameResponse> npcData = new List<RandomNameResponse>();
            JArray array;

            using (StreamReader r = File.OpenText(fileName))
            {
                using (JsonReader reader = new JsonTextReader(r))
                {
                    reader.Read();
                    array = JObject.DeserializeArray(reader);
                }
            }

            foreach (JObject o in array.arrayValues)
            {
                RandomNameResponse npc = RandomNameResponse.FromJSON(o);
                if (npc != null)
                {

                    // The duplicate check looks at the manager's loaded list and at npcData, so
                    // repeats within this same file are caught as well.
                    if (TXC.RandomNameResponseManager.FindNPCByName(npc.Name) != null || npcData.Exists(x => x.Name == npc.Name))
                    {
                        // When a name repeats, the first entry read is kept and each later entry
                        // with that name is logged and dropped.
                        Debug.LogError("Error loading NPC names - duplicate name found loading file " + npc.Name);
                        continue;
                    }
                    npcData.Add(npc);
                }
            }
            return npcData;
        }

        public List<RandomNameResponse> LoadEnemyNames()
        {
            // The steps are the same as in LoadNPCNames, but they use the enemy file and the
            // manager's enemy lookup.
            string fileName = FileManager.GetModFile("/Data/RandomEnemyNamesAndResponses.json");
            List<RandomNameResponse> enemyData = new List<RandomNameResponse>();
            JArray array;

            using (StreamReader r = File.OpenText(fileName))
            {
                using (JsonReader reader = new JsonTextReader(r))
                {
                    reader.Read();
                    array = JObject.DeserializeArray(reader);
                }
            }

            foreach (JObject o in array.arrayValues)
            {
                RandomNameResponse enemy = RandomNameResponse.FromJSON(o);
                if (enemy != null)
                {
                    // As with NPCs, names held by the manager or read earlier from this file count as duplicates.
                    if (TXC.RandomNameResponseManager.FindEnemyByName(enemy.Name) != null || enemyData.Exists(x => x.Name == enemy.Name))
                    {
                        Debug.LogError("Error loading Enemy names - duplicate name found loading file " + enemy.Name);
                        continue;
                    }
                    enemyData.Add(enemy);
                }
            }
            return enemyData;
        }
    }
}

/*
 * Holds one name and the line that name speaks, built from a parsed JObject. FromJSON first checks
 * that both the "name" and "response" keys exist, logs what is missing and returns null if either
 * is absent; callers such as the loader skip null results.
 */
using UnityEngine;
using EvteLio.Tx.JObjectSerialization;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using EvteLio.Tx;
using static EvteLio.Tx.TXC;

namespace EvteLio.Tx
{
    public class RandomNameResponse {
        public RandomNameResponse(string name, string response)
        {
            Name = name;
            Response = response;
        }

        public string Name { get; set; }
        public string Response { get; set; }

        public static RandomNameResponse FromJSON(JObject data)
        {
            if (RandomNameResponse.Validate(data)) {
                return new RandomNameResponse(
                data.GetValue("name").AsString(),
                data.GetValue("response").AsString());
            }     else {
                return null;

            }
        }

        static bool Validate(JObject data){
            bool validate = true;
            string errors = string.Empty;
            // Only the presence of each key is checked, not its type or content. Messages are
            // joined without a separator, so an object lacking both keys logs "Errors:Missing
            // nameMissing response".
            if (!data.values.ContainsKey("name")) {
                validate = false;
                errors += "Missing name";
            }
            if (!data.values.ContainsKey("response")) {
                validate = false;
                errors += "Missing response";
            }
            if (!validate) {
                Debug.LogError("RandomNameResponse failed validating JSON data structure");
                Debug.LogError("Errors:" + errors);
            }
            return validate;
        }
    }
}

/*
 * Level-editor asset that saves and loads an animal by adding the AnimalAI component's data to the
 * base asset dictionary and reading it back. The base data comes first both ways, and an AnimalAI
 * must be on the same GameObject.
 */
using EvteLio.Tx.JObjectSerialization;
using System.Collections.Generic;
using UnityEngine;

namespace EvteLio.Tx.View
{
    /// <summary>
    /// Animal (Critter) Asset
    /// Holds Critter AI (Critter basic states)
    /// </summary>
    public class AnimalAsset : AssetView
    {
        public AnimalAsset()
        {

        }

        /* Serialize */
        public override Dictionary<string, object> Serialize()
        {
            var output = base.Serialize();

            GetComponent<AnimalAI>().Serialize(output);

            return output;
        }
        /* Deserialize */
        public override void Deserialize(JObject data)
        {
            base.Deserialize(data);

            GetComponent<AnimalAI>().Deserialize(data);
        }
    }
}

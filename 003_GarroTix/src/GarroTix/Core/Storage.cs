using System.Collections.Generic;
using System.IO;
using System.Xml;
using EvteLio.Tx.JObjectSerialization;
using Newtonsoft.Json;
using UnityEngine;

namespace GarroTix.Core
{
   /// <summary>
   /// Reads the game's data resources (text assets under Resources) as XML or JSON.
   /// </summary>
   public static class Storage
   {
      /// <summary>
      /// The XML text asset at path (without extension), or null when there is none.
      /// </summary>
      public static XmlDocument LoadXmlResource(string path)
      {
         TextAsset asset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
         if (asset == null)
            return null;
         XmlDocument document = new XmlDocument();
         document.LoadXml(asset.text);
         return document;
      }

      /// <summary>
      /// Every JSON text asset in the folder, each read as one object.
      /// </summary>
      public static List<JObject> LoadJsonResources(string folder)
      {
         List<JObject> result = new List<JObject>();
         foreach (Object asset in Resources.LoadAll(folder, typeof(TextAsset)))
         {
            using (JsonReader reader = new JsonTextReader(new StringReader(((TextAsset)asset).text)))
            {
               result.Add(JObject.Deserialize(reader));
            }
         }
         return result;
      }
   }
}

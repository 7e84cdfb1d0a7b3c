using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace GarroTix.Core
{
   /// <summary>
   /// Writes and reads save documents. A path is given without extension; the file is
   /// path + ".xml", as Configuration.USE_ENCRYPTED_SAVE is off. Property lists (name to int)
   /// are stored as XML too.
   /// </summary>
   public class CryptoHelper
   {
      private static CryptoHelper instance;

      public static CryptoHelper Instance
      {
         get
         {
            if (instance == null)
               instance = new CryptoHelper();
            return instance;
         }
      }

      public void Save(XmlDocument document, string path)
      {
         document.Save(path + ".xml");
      }

      public XmlDocument Load(string path)
      {
         XmlDocument document = new XmlDocument();
         document.Load(path + ".xml");
         return document;
      }

      public void SavePList(Dictionary<string, int> properties, string path)
      {
         XmlDocument document = new XmlDocument();
         XmlElement dict = document.CreateElement("dict");
         document.AppendChild(document.CreateElement("plist")).AppendChild(dict);
         foreach (KeyValuePair<string, int> property in properties)
         {
            dict.AppendChild(document.CreateElement("key")).InnerText = property.Key;
            dict.AppendChild(document.CreateElement("integer")).InnerText = property.Value.ToString();
         }
         Save(document, path);
      }

      /// <summary>
      /// An empty list when nothing was saved yet.
      /// </summary>
      public Dictionary<string, int> LoadPList(string path)
      {
         Dictionary<string, int> properties = new Dictionary<string, int>();
         if (!File.Exists(path + ".xml"))
            return properties;
         XmlNodeList nodes = Load(path).DocumentElement.FirstChild.ChildNodes;
         for (int i = 0; i + 1 < nodes.Count; i += 2)
            properties[nodes[i].InnerText] = int.Parse(nodes[i + 1].InnerText);
         return properties;
      }
   }
}

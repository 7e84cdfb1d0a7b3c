using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using UnityEngine;

namespace GarroTix.Core
{
   /// <summary>
   /// Writes and reads save documents. A path is given without extension; the file is
   /// path + ".xml", or path + ".ft" (AES, with a key made once per install and kept in
   /// persistentDataPath) while Configuration.USE_ENCRYPTED_SAVE is on. Property lists (name to
   /// int) are stored the same way.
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
         if (!Configuration.USE_ENCRYPTED_SAVE)
         {
            document.Save(path + ".xml");
            return;
         }
         using (Aes aes = CreateAes())
         using (FileStream file = File.Create(path + ".ft"))
         {
            file.Write(aes.IV, 0, aes.IV.Length);
            using (CryptoStream crypto = new CryptoStream(file, aes.CreateEncryptor(), CryptoStreamMode.Write))
               document.Save(crypto);
         }
      }

      /// <summary>
      /// Reads the encrypted file while encryption is on and it exists, else the plain one.
      /// </summary>
      public XmlDocument Load(string path)
      {
         XmlDocument document = new XmlDocument();
         if (!Configuration.USE_ENCRYPTED_SAVE || !File.Exists(path + ".ft"))
         {
            document.Load(path + ".xml");
            return document;
         }
         using (Aes aes = CreateAes())
         using (FileStream file = File.OpenRead(path + ".ft"))
         {
            byte[] iv = new byte[aes.IV.Length];
            file.Read(iv, 0, iv.Length);
            aes.IV = iv;
            using (CryptoStream crypto = new CryptoStream(file, aes.CreateDecryptor(), CryptoStreamMode.Read))
               document.Load(crypto);
         }
         return document;
      }

      private static Aes CreateAes()
      {
         string keyFile = Path.Combine(Application.persistentDataPath, "save.key");
         Aes aes = Aes.Create();
         if (File.Exists(keyFile))
            aes.Key = File.ReadAllBytes(keyFile);
         else
         {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllBytes(keyFile, aes.Key);
         }
         return aes;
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
         if (!File.Exists(path + ".xml") && !File.Exists(path + ".ft"))
            return properties;
         XmlNodeList nodes = Load(path).DocumentElement.FirstChild.ChildNodes;
         for (int i = 0; i + 1 < nodes.Count; i += 2)
            properties[nodes[i].InnerText] = int.Parse(nodes[i + 1].InnerText);
         return properties;
      }
   }
}

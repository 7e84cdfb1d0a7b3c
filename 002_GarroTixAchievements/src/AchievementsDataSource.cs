/*
 * Keeps tracker counters in a name-to-integer dictionary, saved through CryptoHelper as an "Ach"
 * file in the save directory. The dictionary is loaded on construction, and the whole of it is
 * written after every SetInt.
 */
using System.Collections.Generic;
using System.IO;
using GarroTix.Core;
using GarroTix.SaveGameSystem;

namespace GarroTix.Achievements
{
   public class AchievementsDataSource : ITrackerData
   {
      private Dictionary<string, int> props = new Dictionary<string, int>();

      public AchievementsDataSource ()
      {
                Load();
      }

       public int GetInt (string propName, int defaultValue)
      {
        if (!props.ContainsKey(propName))
        {
            // A missing name is stored in memory with the default but not written to disk until
            // the next SetInt.
            props[propName] = defaultValue;
            return defaultValue;
        }

        return props[propName];
      }

      public void SetInt (string propName, int val)
      {
        //save it
        props[propName] = val;
        Save();
      }

        public void Save()
        {
            DirectoryInfo di = SaveGameSystem.SaveGameSystem.Instance.GetSaveDirectory();
            CryptoHelper.Instance.SavePList(props, di.FullName + "/Ach");
        }

        public void Load()
        {
            DirectoryInfo di = SaveGameSystem.SaveGameSystem.Instance.GetSaveDirectory();
               props = CryptoHelper.Instance.LoadPList(di.FullName + "/Ach");
        }
   }
}

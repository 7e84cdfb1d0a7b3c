/*
 * Holds the one shared set of achievements, keyed by code, and builds it from an XML resource.
 * Init creates the dictionary and one AchievementsDataSource shared by every tracker. It then
 * reads each Achievement element, parses its type, group, sort order and thresholds, and creates
 * the named tracker by reflection against the assembly passed in. Achievements call
 * CallAchievementLevelReached when their level changes, which forwards to any subscribers. Init
 * must run before GetAchievement, Dump, Reset or AddAchievement, since they all use the dictionary
 * it creates.
 */
#region

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using GarroTix.Core;
using GarroTix.SaveGameSystem;

#endregion

namespace GarroTix.Achievements
{
    public class AchievementRepository
    {
        #region Delegates

        public event AchievementLevelReachedDelegate AchievementLevelReached;

        #endregion

        Dictionary<string, Achievement> achievements;
        /// <summary>
        /// Created when the class is first used; Instance returns this same object every time.
        /// </summary>
        static AchievementRepository repository = new AchievementRepository();

        ITrackerData dataSrc;

        public void CallAchievementLevelReached(Achievement achievement, AchievementLevel currentLevel, AchievementLevel newLevel)
        {
            // With no subscribers the call does nothing.
            if( AchievementLevelReached != null )
                AchievementLevelReached(achievement, currentLevel, newLevel);
        }


        public Dictionary<string, Achievement> Achievements
        {
            get { return achievements; }
        }


        public void Init( Assembly callingAssembly)
        {
            if (achievements == null)
            {
                achievements = new Dictionary<string, Achievement>();
            }
            // A new data source is made on each Init and loads the saved counters when
            // constructed, so trackers built afterward start from saved values.
            dataSrc = new AchievementsDataSource();
            LoadAchievementsFromXML( callingAssembly);
        }

        private void LoadAchievementsFromXML(Assembly callingAssembly)
        {
            XmlDocument xmlDoc = Storage.LoadXmlResource(Configuration.RESOURCE_BASE_PATH + Configuration.ACHIEVEMENT_RESOURCE_RELATIVE_PATH);
            if (xmlDoc == null)
            {
                Debug.LogError("Achievement Repository: Cannot load achievement xml");
                return;
            }

            // The leading // selects Achievement elements at any depth, not only direct children
            // of the root.
            XmlNodeList achievementsNode = xmlDoc.DocumentElement.SelectNodes("//Achievement");

            foreach (XmlNode achievement in achievementsNode)
            {
                string code = achievement["Code"].InnerText;



                string name = achievement["Name"].InnerText;
                // Mission is the only optional child; a missing element becomes an empty string,
                // so the achievement applies in every level.
                string mission = achievement["Mission"] != null ? achievement["Mission"].InnerText : "";

                string desc = achievement["Description"].InnerText;
                string group = achievement["Group"].InnerText;
                string sortOrder = achievement["SortOrder"].InnerText;

                string tracker = achievement["Tracker"].InnerText;
                string type = achievement["Type"].InnerText;

                // Parsing ignores case, so "onoff" and "OnOff" both give OnOff. This parse and the
                // Int32.Parse calls sit outside the try, so a bad value throws out of Init and
                // later entries are not loaded.
                AchievementType achType = (AchievementType)Enum.Parse(typeof(AchievementType), type, true); 


                Dictionary<AchievementLevel, int > requirements = new Dictionary<AchievementLevel, int>();

                // OnOff needs a Requirements/Reached value and MultiLevel needs Bronze, Silver and
                // Gold. Progression adds no entries, so its tracker receives an empty dictionary.
                if (achType == AchievementType.OnOff) {
                    string reqParamVal = (achievement["Requirements"].SelectSingleNode("Reached") as XmlNode).InnerText;
                    requirements.Add(AchievementLevel.Reached,  Int32.Parse(reqParamVal));
                } else if (achType == AchievementType.MultiLevel) {
                    string reqParamValBronze = (achievement["Requirements"].SelectSingleNode("Bronze") as XmlNode).InnerText;
                    string reqParamValSilver = (achievement["Requirements"].SelectSingleNode("Silver") as XmlNode).InnerText;
                    string reqParamValGold = (achievement["Requirements"].SelectSingleNode("Gold") as XmlNode).InnerText;
                    requirements.Add(AchievementLevel.Bronze,  Int32.Parse(reqParamValBronze));
                    requirements.Add(AchievementLevel.Silver,  Int32.Parse(reqParamValSilver));
                    requirements.Add(AchievementLevel.Gold,  Int32.Parse(reqParamValGold));
                }
                
                AchievementGroup achGroup = (AchievementGroup)Enum.Parse(typeof(AchievementGroup), group, true);

                Achievement newAchievement = new Achievement(code, achGroup , Int32.Parse(sortOrder), name, desc, achType, mission);
                object[] args = { requirements, dataSrc };
                try
                {
                    // The Tracker text is a type name looked up in callingAssembly, and the
                    // constructor taking the requirements dictionary and the shared data source is
                    // invoked. A name that is not found, or a constructor that throws, lands in
                    // the catch.
                    IAchievementTracker iTracker = Activator.CreateInstance(callingAssembly.GetType(tracker), args) as IAchievementTracker;
                    newAchievement.Tracker = iTracker;
                    // A Code already present makes Add throw; the catch logs it and that
                    // achievement is not added to the dictionary.
                    achievements.Add(code, newAchievement);

                }
                catch( Exception ex )
                {
                    Debug.LogError("Error loading tracker: " + tracker + " (" + code + ":" + name + ") ==> " + ex.Message + " " + ex.StackTrace);
                }
            }

        }

        public static AchievementRepository Instance
        {
            get
            {
                return repository;
            }
        }

        public Achievement GetAchievement(string code)
        {
            // An unknown code throws KeyNotFoundException rather than returning null.
            return achievements[code];

        }

        public void Dump()
        {
            foreach (Achievement a in achievements.Values)
            {
                Debug.L(a.Name + " : " + a.LevelReached);
            }
        }

        public void Reset()
        {
            foreach (Achievement a in achievements.Values)
            {
                a.Reset();
            }
        }

        public void AddAchievement(Achievement achievement)
        {
            achievements.Add(achievement.Code, achievement);
        }

        


    }
}

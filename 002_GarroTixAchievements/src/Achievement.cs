/*
 * Models one achievement: descriptive data fixed at construction, plus a current level, with all
 * counting handed to an attached tracker. Assigning a tracker subscribes OnMessage to the
 * achievement-events queue for the message types that tracker names. Each message then goes to the
 * tracker. When the returned level differs from the stored one, the repository event is raised,
 * the level is stored, and an AchievementReached result carrying the code is sent. Score,
 * percentage and next-level queries are forwarded to the tracker, so one must be assigned before
 * they are called.
 */
using System.Collections.Generic;
using EvteLio.Tx.Messages;

namespace GarroTix.Achievements
{
    public enum AchievementGroup
    {
        KillEnemyType = 1,
        KillWithWeapon=2,
        CharacterKillTracker=3,
        StoryPointReached=4,
        Special =5,
    }

    public enum AchievementLevel {
        NotReached = 0,
        Reached = 1,
        Bronze = 2, 
        Silver = 3, 
        Gold = 4
    }

    public enum AchievementType
    {
        OnOff = 1,
        MultiLevel = 2,
        Progression = 3
    }
    public delegate void AchievementLevelReachedDelegate(Achievement achievement, AchievementLevel currentLevel, AchievementLevel newLevel);

    public class Achievement
    {
        string code;
        string name;
        string mission;
        string description;
         
        IAchievementTracker tracker;
        AchievementLevel currentLevel;
        AchievementType type;
        AchievementGroup group;
        int sortOrder;


        public Achievement(string code, AchievementGroup group, int sortOrder, string name, string description, AchievementType type, string mission)
        {
            this.code = code;
            this.group = group;
            this.sortOrder = sortOrder;
            this.name = name;
            this.description = description;
            this.type = type;
            this.mission = mission;
            // Stays NotReached until a tracker is assigned; the tracker's SetAchievement then
            // overwrites it from the tracker's counter.
            this.currentLevel = AchievementLevel.NotReached;

        }

        public IAchievementTracker Tracker
        {
            set
            {
                // When a tracker is replaced, the subscription made for the previous one is
                // removed before subscribing with the new tracker's message types.
                if (tracker != null)
                {
                    MessageBroker.Instance.RemoveSubscriber(OnMessage);
                }
                tracker = value;
                // Links the tracker back to this achievement and sets LevelReached from the
                // tracker's counter before any message is routed here.
                tracker.SetAchievement(this);
                MessageBroker.Instance.AddSubscriber(SystemQueues.AchievementEvents, tracker.GetProcessableMessageTypes(), OnMessage);

            }
            get
            {
                return tracker;
            }
        }



        public string Code
        {
            get { return code; }
        }

        public string Name
        {
            get { return name; }
        }


        public string Mission
        {
            get { return mission; }
        }

        public string Description
        {
            get { return description; }
        }

        public AchievementType LevelType
        {
            get { return type; }
        }

        public AchievementGroup Group
        {
            get { return group; }
        }

        public int SortOrder
        {
            get { return sortOrder; }
        }

        public AchievementLevel LevelReached
        {
            set
            {
                currentLevel = value;
            }
            get
            {
                return currentLevel;
            } 
            
        }

        public string GetCurrentScore()
        {
            return tracker.GetCurrentScore();
        }

        public float GetPercentageComplete()
        {
            return tracker.GetPercentageComplete();
        }

        public string GetNextLevelRequirement()
        {
            return tracker.GetNextLevelRequirement();
        }

        public int GetNextLevel()
        {
            return tracker.GetNextLevel();
        }

        public string LevelCode
        {
            get {
                return GetLevelCode( currentLevel );
            }
        }

        /// <summary>
        /// Maps a level to a suffix: Bronze gives "_B", Silver "_S" and Gold "_G". NotReached and
        /// Reached give an empty string, so LevelCode for an on/off achievement is always empty.
        /// </summary>
        public static string GetLevelCode(AchievementLevel level)
        {
            switch (level)
            {
                case AchievementLevel.Bronze: return "_B";
                case AchievementLevel.Silver: return "_S";
                case AchievementLevel.Gold: return "_G";
                default: return "";
            }
        }


        /// <summary>
        /// Clears the level here and asks the tracker to clear its own count; no level event or
        /// result message is sent.
        /// </summary>
        public void Reset()
        {
            currentLevel = AchievementLevel.NotReached;
            tracker.Reset();
        }

        public void OnMessage(Message msg)
        {
            // An empty Mission means the achievement counts in every level. Otherwise messages are
            // ignored unless the game's current level name equals Mission.
            if (!string.IsNullOrEmpty(this.Mission) && EvteLio.Tx.TXI.GameModel.LevelName != this.Mission)
            {
                return;
            }

            AchievementLevel newLevel = tracker.ProcessMessage(msg);
            if (newLevel!=currentLevel)
            {
                // The event runs before currentLevel is updated, so handlers get both levels while
                // LevelReached still returns the old one. Any change of level takes this path,
                // whether up or down.
                AchievementRepository.Instance.CallAchievementLevelReached(this, currentLevel, newLevel);
                currentLevel = newLevel;
                MessageBroker.Instance.Send(SystemQueues.AchievementResults, AchievementResults.AchievementReached,  new Dictionary<string, object> { { "code", code } }, this);
            }
        }
    }
}

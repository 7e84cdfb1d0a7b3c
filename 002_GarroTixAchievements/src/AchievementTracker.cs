/*
 * Defines the contract a tracker fulfils for an Achievement, plus a base class that keeps one
 * integer counter. The base class persists that counter through ITrackerData and converts it to a
 * level against the configured thresholds. It supports either a single Reached threshold or
 * separate Bronze, Silver and Gold thresholds. The constructor loads the saved counter, and
 * SetAchievement then pushes the derived level into the achievement. Subclasses supply the handled
 * message types, the message processing and the score text; currentValue and PersistTrackerData
 * are protected for them.
 */
using System;
using System.Collections.Generic;
using EvteLio.Tx.Messages;

namespace GarroTix.Achievements
{
    public interface IAchievementTracker
    {
        AchievementLevel ProcessMessage(Message msg);
        List<object> GetProcessableMessageTypes();

        string GetCurrentScore();
        string GetNextLevelRequirement();
        int GetNextLevel();
        float GetPercentageComplete();
        void Reset();
        void SetAchievement(Achievement achievement);
        void SetTrackerData(int val);
        Achievement Achievement { get; }
        int CurrentValue { get; }
    }

    public interface ITrackerData
    {
        int GetInt(string propName, int defaultValue);
        void SetInt(string propName, int value);
    }



    public abstract class AchievementTracker : IAchievementTracker
    {
        private int bronzeRequirement = 0;
        private int silverRequirement = 0;
        private int goldRequirement = 0;
        private int reachedRequirement = 0;
        protected int currentValue = 0;
        private ITrackerData trackerData;
        Achievement achievement;

        public AchievementTracker(Dictionary<AchievementLevel, int> requirements, ITrackerData trackerData)
        {
            this.trackerData = trackerData;

            // A Reached entry selects on/off mode and leaves the three medal thresholds at 0.
            // Otherwise Bronze, Silver and Gold must all be present.
            if (requirements.ContainsKey(AchievementLevel.Reached))
            {
                this.reachedRequirement = Convert.ToInt32(requirements[AchievementLevel.Reached]);
            }
            else
            {
                this.bronzeRequirement = Convert.ToInt32(requirements[AchievementLevel.Bronze]);
                this.silverRequirement = Convert.ToInt32(requirements[AchievementLevel.Silver]);
                this.goldRequirement = Convert.ToInt32(requirements[AchievementLevel.Gold]);
            }
            CreateOrLoadTrackerData();
        }


        public Achievement Achievement
        {
            get { return achievement; }
        }


        public int CurrentValue
        {
            get { return currentValue; }
        }



        public void SetAchievement(Achievement achievement)
        {
            this.achievement = achievement;
            achievement.LevelReached = CalculateCurrentLevel();
        }

        public string GetNextLevelRequirement()
        {
            switch (CalculateCurrentLevel())
            {
                case AchievementLevel.NotReached:
                    // A nonzero reachedRequirement marks on/off mode. A Reached level falls to the
                    // default and yields an empty string, as Gold does.
                    return reachedRequirement != 0 ? "Reached at " + reachedRequirement.ToString() : "Bronze at " + bronzeRequirement.ToString();
                case AchievementLevel.Bronze:
                    return "Silver at " + silverRequirement.ToString();
                case AchievementLevel.Silver:
                    return "Gold at " + goldRequirement.ToString();
                case AchievementLevel.Gold:
                    return "";
                default:
                    return "";
            }
        }

        public int GetNextLevel()
        {
            switch (CalculateCurrentLevel())
            {
                case AchievementLevel.NotReached:
                    // Returns the threshold for the next level. Once the top level is held it
                    // returns that level's threshold negated, e.g. Gold at 50 gives -50.
                    return reachedRequirement != 0 ? reachedRequirement : bronzeRequirement;
                case AchievementLevel.Bronze:
                    return silverRequirement;
                case AchievementLevel.Silver:
                    return goldRequirement;
                case AchievementLevel.Gold:
                    return -goldRequirement;
                case AchievementLevel.Reached:
                    return -reachedRequirement;
                default:
                    return -666;
            }
        }

        public float GetPercentageComplete()
        {
            // Returns a fraction, not a percent, measured against the final threshold: with Gold
            // at 50 and a count of 30 it is 0.6. Counts past the threshold give values above 1.
            if (reachedRequirement > 0)
            {
                return (float)(currentValue) / (float)(reachedRequirement);
            }
            return (float)(currentValue) / (float)(goldRequirement);
        }

        public void SetTrackerData(int val)
        {
            // Sets the count and recomputes the level without saving it or raising any level
            // event. SetAchievement must have run first so that achievement is set.
            currentValue = val;
            achievement.LevelReached = CalculateCurrentLevel();
        }


        protected AchievementLevel CalculateCurrentLevel()
        {
            // Medal checks go from Gold down, so the highest matching level wins: with thresholds
            // 10, 25 and 50, a count of 30 fails Gold and passes Silver. In on/off mode with
            // threshold 1, any count of 1 or more is Reached.
            if (reachedRequirement > 0)
            {
                if (currentValue >= reachedRequirement)
                {
                    return AchievementLevel.Reached;
                }
                else
                {
                    return AchievementLevel.NotReached;
                }
            }

            if (currentValue >= goldRequirement)
            {
                return AchievementLevel.Gold;
            }
            if (currentValue >= silverRequirement)
            {
                return AchievementLevel.Silver;
            }
            if (currentValue >= bronzeRequirement)
            {
                return AchievementLevel.Bronze;
            }
            return AchievementLevel.NotReached;
        }


        private void CreateOrLoadTrackerData()
        {
            // The counter is stored under the concrete tracker's type name, so every achievement
            // using the same tracker class shares one saved value. -1 marks a missing entry, which
            // Reset replaces with a saved 0.
            this.currentValue = trackerData.GetInt(this.GetType().Name, -1);
            if (this.currentValue == -1)
            {
                Reset();
            }
        }

        protected void PersistTrackerData()
        {
            trackerData.SetInt( this.GetType().Name, currentValue);
        }

        /// <summary>
        /// Used to reset to initial values 
        /// </summary>
        public void Reset()
        {
            // Only the counter is cleared; Achievement.Reset sets the level back itself.
            currentValue = 0;
            trackerData.SetInt(this.GetType().Name, 0);
        }

        public abstract List<object> GetProcessableMessageTypes();
        public abstract AchievementLevel ProcessMessage(Message msg);
        public abstract string GetCurrentScore();

    }
}

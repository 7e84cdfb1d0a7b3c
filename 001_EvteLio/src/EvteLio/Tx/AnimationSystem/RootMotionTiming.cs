/*
 * Maps a move across a tile to a duration, and a turn to a rotation rate, using fixed per-stance
 * tables. GetMotionDuration reduces the start and end directions to a turn of 0, 45, 90, 135 or
 * 180 degrees. It fetches the tile path from RootMotionData and divides the path length by a rate
 * chosen by stance and speed. Any combination missing from a table logs an error and returns 1.
 */
using EvteLio.Tx.Helpers;
using UnityEngine;
using EvteLio.Tx.Entities.Units;

namespace EvteLio.Tx.AnimationSystem
{
    public static class RootMotionTiming
    {
        public enum Speed
        {
            Standing = 0,
            Normal = 1,
            Fast = 2,
        }

        public static float GetMotionDuration(Direction start, Direction end, UnitStance stance, Speed speed)
        {
            // Center at either end gives a relative angle of 0, so such moves use the
            // straight-ahead rate.
            int relativeAngle = Mathf.RoundToInt(Mathf.Abs(@EvteLio.Tx.Helpers.AngleHelper.CenterDegrees(RootMotionData.GetRelativeAngle(start, end))));
            RootMotionData data = RootMotionData.GetTileDataByDirection(start, end);

            // Standing with Speed.Standing matches no branch and ends in the error below.
            if (stance == UnitStance.Standing && speed == Speed.Normal)
            {
                if (relativeAngle == 0) return data.totalLength / 1f;
                else if (relativeAngle == 45) return data.totalLength / 1f;
                else if (relativeAngle == 90) return data.totalLength / 1f;
                else if (relativeAngle == 135) return data.totalLength / 1f;
                else if (relativeAngle == 180) return data.totalLength / 1f;
            }
            else if (stance == UnitStance.Standing && speed == Speed.Fast)
            {
                // Duration is path length over 4.5, so a path 0.9 long takes 0.2.
                float run_speed = 4.5f;
                if (relativeAngle == 0) return data.totalLength / run_speed;
                else if (relativeAngle == 45) return (data.totalLength) / run_speed;
                else if (relativeAngle == 90) return (data.totalLength) / run_speed;
                else if (relativeAngle == 135) { Debug.Log(DebugType.GAME, "135"); return 0f; }
                else if (relativeAngle == 180) { Debug.Log(DebugType.GAME, "180"); return 0f; }
            }
            else if (stance == UnitStance.Crouching)
            {
                // Crouching and proning ignore speed, and every listed angle uses the same
                // divisor.
                if (relativeAngle == 0) return data.totalLength / 3.5f;
                else if (relativeAngle == 45) return data.totalLength / 3.5f;
                else if (relativeAngle == 90) return data.totalLength / 3.5f;
                else if (relativeAngle == 135) return data.totalLength / 3.5f;
                else if (relativeAngle == 180) return data.totalLength / 3.5f;
            }
            else if (stance == UnitStance.Proning)
            {
                if (relativeAngle == 0) return data.totalLength / 2.3f;
                else if (relativeAngle == 45) return data.totalLength / 2.3f;
                else if (relativeAngle == 90) return data.totalLength / 2.3f;
                else if (relativeAngle == 135) return data.totalLength / 2.3f;
                else if (relativeAngle == 180) return data.totalLength / 2.3f;
            }

            Debug.LogError(DebugType.ERROR, "Wrong angle: " + relativeAngle + "\n" + start + " -> " + end);
            return 1f;
        }

        public static float GetRotationSpeed(int relativeAngle, UnitStance stance)
        {
            // Only 45, 90, 135 and 180 are listed, so a turn of 0 falls through to the error and
            // returns 1 for every stance.
            if (stance == UnitStance.Standing)
            {
                if (relativeAngle == 45) return 120;
                else if (relativeAngle == 90) return 180;
                else if (relativeAngle == 135) return 200;
                else if (relativeAngle == 180) return 240;
            }
            else if (stance == UnitStance.Crouching)
            {
                if (relativeAngle == 45) return 120;
                else if (relativeAngle == 90) return 180;
                else if (relativeAngle == 135) return 220;
                else if (relativeAngle == 180) return 175;
            }
            else if (stance == UnitStance.Proning)
            {
                if (relativeAngle == 45) return 65;
                else if (relativeAngle == 90) return 85;
                else if (relativeAngle == 135) return 105;
                else if (relativeAngle == 180) return 124;
            }

            Debug.LogError(DebugType.ERROR, "Wrong angle: " + relativeAngle + "\n" + stance);
            return 1f;
        }
    }
}

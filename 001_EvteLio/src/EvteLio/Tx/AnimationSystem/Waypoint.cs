/*
 * One node in a linked chain of tile moves that drives a unit along root-motion paths. Init,
 * called on the first waypoint, derives each waypoint's entry and exit directions from world
 * positions. It recurses down nextWaypoint so the whole chain is set up, picking each tile path
 * and its duration. Update then advances progress by elapsed time over TotalTime, passes any
 * overflow on to the next waypoint and reports the position and heading. The returned waypoint is
 * the one still in progress, or null once the last has finished.
 */
using EvteLio.Tx.Helpers;
using UnityEngine;
using EvteLio.Tx.Entities.Units;

namespace EvteLio.Tx.AnimationSystem
{
    [System.Serializable]
    public class Waypoint
    {
        public Direction startPosition = Direction.East;
        public Direction endPosition;
        public RootMotionData animationPath;
        public Vector3 worldPosition;

        public float TotalTime { get { return _totalTime; } set { _totalTime = value; } }
        public float progress;
        public Direction endDirection { get; private set; }

        public Waypoint nextWaypoint { get { return _nextWaypoint; } set { _nextWaypoint = value; } }
        [SerializeField]
        private Waypoint _nextWaypoint;


        public float startAngle;
        public float _totalTime = 1f;
        public Waypoint(ActorControllerInplace controller)
        {

        }

        public void Init(Vector3 previousPosition, UnitStance stance, bool isRunning)
        {
            Vector3 vecStartPosition = previousPosition - worldPosition;
            // A previous point closer than about 0.45 units, a squared distance of 0.2, counts as
            // starting from the tile centre.
            if (vecStartPosition.sqrMagnitude < 0.2f)
                startPosition = Direction.Center;
            else
            {
                float start_angle = AngleHelper.NormalizeDegrees(AngleHelper.AngleFromVector(vecStartPosition.z, vecStartPosition.x) * AngleHelper.RadiansToDegrees);
                // The rounded octant can reach 8 near 360 degrees, so it is wrapped back to 0.
                startPosition = (Direction)(Mathf.RoundToInt(start_angle / 45f) % 8);
            }

            Init(startPosition, stance, isRunning);
        }

        public void Init(Direction startPosition, UnitStance stance, bool isRunning)
        {
            this.startPosition = startPosition;


            if (nextWaypoint != null)
            {
                Vector3 vecEndPosition = nextWaypoint.worldPosition - worldPosition;
                float end_angle = AngleHelper.NormalizeDegrees(AngleHelper.AngleFromVector(vecEndPosition.z, vecEndPosition.x) * AngleHelper.RadiansToDegrees);
                endPosition = (Direction)(Mathf.RoundToInt(end_angle / 45f) % 8);

                // Sets up the next waypoint with this one as its previous point, so the chain is
                // initialized front to back.
                nextWaypoint.Init(worldPosition, stance, isRunning);
                endDirection = endPosition;
            }
            else
            {
                //if this is the last waypoint
                endPosition = Direction.Center;
                // The last waypoint ends facing away from where it entered: start 1 gives 45 plus
                // 180, so 225 degrees, which is direction 5.
                int finalAngle = Mathf.RoundToInt(AngleHelper.NormalizeDegrees((((int)startPosition) * 45) + 180) / 45f);
                endDirection = (Direction)finalAngle;
            }

            animationPath = RootMotionData.GetTileDataByDirection(startPosition, endPosition);

            if (isRunning)
            {
                TotalTime = RootMotionTiming.GetMotionDuration(startPosition, endPosition, stance, RootMotionTiming.Speed.Fast);
            }
            else
            {
                TotalTime = RootMotionTiming.GetMotionDuration(startPosition, endPosition, stance, RootMotionTiming.Speed.Normal);
            }
        }

        public Waypoint Update(float deltaTime, out Vector3 position, out float angle)
        {

            // Clamped so that one update never skips more than one whole segment; a segment of no
            // duration (Center to Center) is done at once.
            float normalizedTimeUpdate = TotalTime > 0f ? deltaTime / TotalTime : 1f;
            if (normalizedTimeUpdate > 1f)
                normalizedTimeUpdate = 1f;

            return UpdateAbsolute(progress + normalizedTimeUpdate, out position, out angle);
        }

        public Waypoint UpdateAbsolute(float normalizedTime, out Vector3 position, out float angle)
        {
            // Going back in time is treated as past the end, which forces a handoff to the next
            // waypoint.
            if (normalizedTime < progress)
            {
                progress = 1.01f;
            }
            else
            {
                progress = normalizedTime;
            }

            if (progress > 1f)
            {
                if (nextWaypoint != null)
                {
                    // The overflow is turned back into seconds for the next segment: TotalTime 2
                    // and progress 1.25 pass on 0.5 seconds.
                    return nextWaypoint.Update((progress - 1f) * TotalTime, out position, out angle);
                }
                else
                {
                    // The last waypoint holds at the end of its path and returns null below.
                    progress = 1f;
                }
            }

            // Path nodes are relative to the tile centre, so the world position of the waypoint is
            // added.
            position = animationPath.GetPos(progress) + worldPosition;

            float startAngle = 0f;
            float endAngle = 0f;
            if (startPosition == Direction.Center)
            {
                // Starting from the centre, the heading turns from the public startAngle field,
                // which Init does not set, toward the exit.
                startAngle = this.startAngle;
                endAngle = ((int)endPosition) * 45;
            }
            else if (endPosition == Direction.Center)
            {
                // Ending at the centre keeps the entry heading for the whole segment.
                endAngle = startAngle = ((int)startPosition) * 45 + 180;
            }
            else
            {
                startAngle = ((int)startPosition) * 45 + 180;
                endAngle = ((int)endPosition) * 45;
            }

            // LerpAngle takes the shorter way round between the entry heading and the exit
            // heading.
            angle = AngleHelper.CenterDegrees(Mathf.LerpAngle(startAngle, endAngle, progress));

            if (progress >= 1f)
                return null;
            else
                return this;
        }

        public void DrawPath()
        {
            // Reads animationPath, so Init must have run first.
            Vector3 lastSpot = animationPath.nodes[0] + worldPosition;

            for (int i = 1; i < animationPath.nodes.Length; i++)
            {
                Gizmos.DrawLine(lastSpot, animationPath.nodes[i] + worldPosition);
                lastSpot = animationPath.nodes[i] + worldPosition;
            }
        }

        public Waypoint GetLastWaypoint()
        {
            if (nextWaypoint == null)
                return this;
            else
                return nextWaypoint.GetLastWaypoint();
        }
    }
}

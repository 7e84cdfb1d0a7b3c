/*
 * Scene-object form of a waypoint chain: each wpoint links to next, works out its entry and exit
 * directions and looks up its tile path in RootMotionData. Calling SetDirection on the first point
 * sets up the whole chain. GetPosition and GetRotation then sample the chain by time at a constant
 * speed, and time past the end of one segment is carried to the next.
 */
using UnityEngine;
using EvteLio.Tx.AnimationSystem;
using EvteLio.Tx.Helpers;

public class wpoint : MonoBehaviour
{
    public wpoint next;
    public Direction startDirection = Direction.East;
    public Direction endDirection;
    public RootMotionData curve;
    public Vector3[] nodes;
    public float speed = 0.5f;

    void Start()
    {
    }

    public void SetDirection(Vector3 pos)
    {
        pos -= transform.position;
        // A previous point within about 0.45 units counts as the tile centre.
        if (pos.sqrMagnitude < 0.2f)
            startDirection = Direction.Center;
        else
        {
            float start_angle = AngleHelper.NormalizeDegrees(AngleHelper.AngleFromVector(pos.z, pos.x) * AngleHelper.RadiansToDegrees);
            startDirection = (Direction)(Mathf.RoundToInt(start_angle / 45f) % 8);
        }

        if (next != null)
        {
            pos = next.transform.position - transform.position;
            float end_angle = AngleHelper.NormalizeDegrees(AngleHelper.AngleFromVector(pos.z, pos.x) * AngleHelper.RadiansToDegrees);
            endDirection = (Direction)(Mathf.RoundToInt(end_angle / 45f) % 8);

            // Recurses with this point as the previous position of the next one.
            next.SetDirection(transform.position);
        }
        else
        {
            endDirection = Direction.Center;
        }
        curve = RootMotionData.GetTileDataByDirection(startDirection, endDirection);
        nodes = curve.nodes;
    }


    public Vector3 GetPosition(float time)
    {
        // Segment duration at constant speed: a length of 0.96 at speed 0.5 takes 1.92, so time
        // 2.5 passes 0.58 on to the next point.
        float _totalTime = curve.totalLength / speed;
        float extraTime = time - _totalTime;
        if (extraTime > 0)
        {
            if (next != null)
            {
                return next.GetPosition(extraTime);
            }
            else
            {
                // The last point stays at the end of its path.
                return curve.GetPos(1f) + transform.position;
            }
        }

        return curve.GetPos(speed, time) + transform.position;
    }

    public Vector3 GetRotation(float time)
    {
        // The fraction is not clamped here; Mathf.LerpAngle clamps it, so times past the segment
        // hold the end heading.
        float perc = time / (curve.totalLength / speed);
        float startAngle = 0f;
        float endAngle = 0f;
        if (startDirection == Direction.Center)
        {
            // Unlike Waypoint, a centre start faces the exit direction for the whole segment.
            endAngle = startAngle = ((int)endDirection) * 45;
        }
        else if (endDirection == Direction.Center)
        {
            endAngle = startAngle = ((int)startDirection) * 45 + 180;
        }
        else
        {
            startAngle = ((int)startDirection) * 45 + 180;
            endAngle = ((int)endDirection) * 45;
        }

        float euler = Mathf.LerpAngle(startAngle, endAngle, perc);
        return new Vector3(0, euler, 0);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, 0.48f);

        Gizmos.color = Color.yellow;
        if (Application.isPlaying)
        {
            Vector3 last = Vector3.zero;
            bool first = true;
            // nodes is set only by SetDirection, so the path is drawn only in play mode.
            foreach (Vector3 node in nodes)
            {
                if (!first)
                {
                    Gizmos.DrawLine(last, node + transform.position);
                }
                last = node + transform.position;
                first = false;
            }
        }
        else if (next != null)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(transform.position, next.transform.position);
        }
    }
}

/*
 * Preview component that sets up the RootMotionData table with 0.96 tiles, snaps itself and its
 * chain of wpoint objects to tile centres, and computes the directions of the chain. In play mode
 * its gizmos mark the current tile and the point reached at time.
 */
using EvteLio.Tx.AnimationSystem;
using UnityEngine;

public class FollowPath : MonoBehaviour
{
    public wpoint currentPoint;
    public Direction startDirection;
    public Direction endDirection = Direction.East;
    public bool update = false;

    public float pct;
    public float forwardSpeed = 0f;
    public float constantSpeed = 0.5f;

    public float time = 0f;

    void Start()
    {
        RootMotionData.Init(new Vector3(0.96f, 0, 0.96f));

        wpoint temp = currentPoint;
        while (temp != null)
        {
            Vector3 pos = temp.transform.position;
            pos.y = 0f;
            // Snaps to the tile centre: x 1.3 gives floor(1.354), which is 1, so 0.96 plus 0.48 is
            // 1.44.
            pos.x = (Mathf.Floor(pos.x / 0.96f) * 0.96f) + 0.48f;
            pos.z = (Mathf.Floor(pos.z / 0.96f) * 0.96f) + 0.48f;
            temp.transform.position = pos;
            temp = temp.next;
        }

        {
            Vector3 pos = transform.position;
            pos.y = 0f;
            pos.x = (Mathf.Floor(pos.x / 0.96f) * 0.96f) + 0.48f;
            pos.z = (Mathf.Floor(pos.z / 0.96f) * 0.96f) + 0.48f;
            transform.position = pos;
        }

        // Runs after snapping so the directions come from tile centres.
        currentPoint.SetDirection(transform.position);
    }

    void OnDrawGizmosSelected()
    {
        if (!Application.isPlaying) return;


        if (update)
        {
            update = false;
        }



        if (currentPoint != null)
            Gizmos.DrawWireCube(currentPoint.transform.position, new Vector3(0.96f, 0.01f, 0.96f));

        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(currentPoint.GetPosition(time), 0.1f);
    }
}

/*
 * Marks a waypoint in the Scene view with a small, translucent cyan sphere.
 */
using UnityEngine;

public class AnimalAIWayPointsGizmo : MonoBehaviour {

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(0f, 1f, 1f, 0.8f);

        Gizmos.DrawSphere(transform.position, 0.085f);
    }
}

/*
 * Editor helper for one marker in a linked chain: it draws a gizmo line to next, coloured by
 * spacing, and on demand logs the positions of the chain.
 */
using UnityEngine;

public class AnimCurveTest : MonoBehaviour
{
    public Transform next;

    public bool calculate = false;

    public float length;
    void Start()
    {

    }

    void OnDrawGizmos()
    {
        if (next != null)
        {
            length = Vector3.Distance(transform.position, next.position);

            // Red below the lower bound, blue above the upper bound, green inside the 0.02-wide
            // band between them.
            if (length < 0.06531349f)
            {
                Gizmos.color = Color.red;
            }
            else if (length > 0.08531349f)
            {
                Gizmos.color = Color.blue;
            }
            else
            {
                Gizmos.color = Color.green;
            }
            Gizmos.DrawLine(transform.position, next.position);
        }

        if (calculate)
        {
            // Cleared first so the chain is logged once each time the box is ticked.
            calculate = false;
            Transform dude = transform;
            string s = string.Empty;
            while (dude != null)
            {
                s += "new Vector3(" + dude.position.x + "f,0," + dude.position.z + "f), ";
                dude = dude.GetComponent<AnimCurveTest>().next;
            }
            Debug.L(s);
        }
    }
}

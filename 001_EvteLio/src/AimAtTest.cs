/*
 * Each IK pass aims the Animator's look-at at the target's position, swung around this character
 * by adjustment degrees through a helper transform, and applies the public weights and clamp as
 * set.
 */
using UnityEngine;

public class AimAtTest : MonoBehaviour {

    public Transform target;

    private Animator animator;
    public float angleToTarget;

    public float adjustedAngle;
    public Transform adjustedLookAt;
    public float adjustment;
    public float weight = 1;
    public float bodyWeight = 1;
    public float eyeWeight = 1;
    public float headWeight = 1;
    public float clamp = 0.5f;

    /// <summary>
    /// Caches the Animator that OnAnimatorIK calls on every pass.
    /// </summary>
    void Start () {
        animator = GetComponent<Animator>();
    }
	
	void OnAnimatorIK (int layerIndex) {
        animator.SetLookAtPosition(GetAdjustedTarget(target.position));
        animator.SetLookAtWeight(weight, bodyWeight, headWeight,eyeWeight, clamp);
    }

    private Vector3 GetAdjustedTarget(Vector3 position)
    {
        // The helper transform is moved onto the target in the scene before it is turned, so its
        // earlier position is overwritten.
        adjustedLookAt.position = position;
        // Turns by adjustment degrees around this character's vertical axis.
        adjustedLookAt.RotateAround(transform.position, Vector3.up, adjustment);

        return adjustedLookAt.position;
    }
}

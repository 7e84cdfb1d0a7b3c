/*
 * Plays this unit's footstep on the default material through FootstepModule; 0 means the left foot
 * and any other value the right.
 */
using UnityEngine;

public class UnitFootstepController : MonoBehaviour
{
    public string unitType;

    public void PlayFoot(int isLeft)
    {
        if (isLeft == 0)
            FootstepModule.Instance.PlayLeftFootStep(unitType, "default", this.transform);
        else
            FootstepModule.Instance.PlayRightFootStep(unitType, "default", this.transform);
    }
}

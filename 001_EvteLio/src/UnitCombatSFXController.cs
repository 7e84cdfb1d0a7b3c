/*
 * Forwards a named combat sound event, with this unit's type and transform, to CombatSFXModule.
 */
using UnityEngine;

public class UnitCombatSFXController : MonoBehaviour
{
    public string unitType;

    public void PlayCombatSFX(string eventName)
    {
        CombatSFXModule.Instance.PlaySFX(eventName, unitType,this.transform);
    }
}

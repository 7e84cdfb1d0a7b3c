using EvteLio.Tx.Entities.Units;
using UnityEngine;

public class UnitPrefabs
{
    private static UnitPrefabs instance;

    private readonly string PathPrefix = "Units/";

    public static UnitPrefabs Instance
    {
        get
        {
            // Created on first access, so callers never receive null from Instance.
            if (instance == null)
            {
                instance = new UnitPrefabs();
            }

            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    public GameObject GetPrefab(JAFUnit unit)
    {
        // A non-empty prefab name on the unit takes priority over the lookup by spec ID.
        if(unit.Prefab != string.Empty)
        {
            return GetDirectPrefab(unit.Prefab);
        }

        return GetPrefab(unit.UnitSpecID);
    }

    private GameObject GetDirectPrefab(string prefabName)
    {
        // The name is loaded from a Resources folder, so "Tank" becomes "Units/Tank/prefab"; the
        // cast yields null if the asset is missing or is not a GameObject.
        GameObject go = Resources.Load(PathPrefix + prefabName + "/prefab") as GameObject;
        if(go == null)
        {
            Debug.LogError("Cannot load unit prefab: " + prefabName);
            return null;
        }

        return go;
    }

    private GameObject GetPrefab(UnitID id)
    {
        // Maps the spec ID to its player unit's prefab name, then loads it through the same direct
        // path.
        PlayerUnit playerUnit = GarroTix.NetworkedCombatSystem.UnitsLoader.Instance.PlayerUnits[id];
        string prefab = playerUnit.Prefab;

        return GetDirectPrefab(prefab);
    }
}

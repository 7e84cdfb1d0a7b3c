/*
 * Loads a weapon prefab by id from Resources through one lazily created instance, logging an error
 * and returning null when none is found.
 */
using UnityEngine;

/// <summary>
/// Loads weapon prefabs from Resources: id X is "Weapons/X/prefab".
/// </summary>
public class WeaponPrefabs
{
	private static WeaponPrefabs instance;

	private readonly string PathPrefix = "Weapons/";

	public static WeaponPrefabs Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new WeaponPrefabs();
			}
			return instance;
		}
	}

	public GameObject GetPrefab(string prefabId)
	{
		// For id "Rifle" the path is "Weapons/Rifle/prefab"; a missing asset, or one that is not a
		// GameObject, gives null.
		GameObject go = Resources.Load(PathPrefix + prefabId + "/prefab") as GameObject;
		if (go == null)
		{
			Debug.LogError("Cannot load weapon prefab: " + prefabId);
		}
		return go;
	}
}

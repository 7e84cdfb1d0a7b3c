// Stand-in for the Steamworks component of the ManagedSteam Unity package: starts the (local) Steam
// interface, keeps it across scene loads and raises its results every frame.
using ManagedSteam;
using UnityEngine;

/// <summary>
/// Holds the one Steam interface; null until a Steamworks component has woken up.
/// </summary>
public class Steamworks : MonoBehaviour
{
	public static Steam SteamInterface { get; private set; }

	void Awake()
	{
		if (SteamInterface != null)
		{
			Destroy(gameObject);
			return;
		}
		SteamInterface = Steam.Initialize();
		DontDestroyOnLoad(gameObject);
	}

	void Update()
	{
		SteamInterface.Update();
	}

	void OnApplicationQuit()
	{
		SteamInterface.Shutdown();
	}
}

using EvteLio.Tx.View;
using UnityEngine;

static partial class SceneBook
{
	/// <summary>
	/// The animal a level places (asset id "Animals/Critter" of StreamingAssets/Assets/Resources.json): the
	/// asset and its AI on the root, under "_Props"; the body that walks, "Critter", with its controller and
	/// animator below. Its speeds, idle times, life and waypoints come from the level entry.
	/// </summary>
	static void AnimalPrefabs()
	{
		PlayerLoop.RegisterPrefab("Animals/Critter", go =>
		{
			go.AddComponent<AnimalAsset>().instanceParent = AssetView.InstanceParent.Props;
			GameObject critter = GameSectorChild("Critter", go.transform);
			critter.AddComponent<CharacterController>();
			critter.AddComponent<Animator>();
			GameSectorSet(go.AddComponent<AnimalAI>(), "_critter", critter);
		});
	}
}

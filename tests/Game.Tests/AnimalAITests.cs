using System;
using System.Collections.Generic;
using System.IO;
using EvteLio.Tx.JObjectSerialization;
using EvteLio.Tx.View;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

/// <summary>An animal read from its level entry by AssetView.Deserialize walks, runs, idles and dies.</summary>
public class AnimalAITests : IDisposable
{
	GameObject animal;

	public void Dispose()
	{
		if (animal != null)
			UnityEngine.Object.DestroyImmediate(animal);
	}

	static JObject Parse(string json)
	{
		JsonReader reader = new JsonTextReader(new StringReader(json));
		// Moves the reader onto the object's opening token before Deserialize reads it.
		reader.Read();
		return JObject.Deserialize(reader);
	}

	static string Entry(string waypoints, float idleProbability, float runProbability)
	{
		return "{\"_prefabId\":\"Animals/Critter\",\"position\":[4,0,4],\"rotation\":[0,0,0],\"walkSpeed\":1,\"runSpeed\":3," +
			"\"minIdleTime\":1,\"maxIdleTime\":2,\"idleProbability\":" + idleProbability + ",\"runProbability\":" + runProbability +
			",\"life\":1,\"waypoints\":[" + waypoints + "]}";
	}

	/// <summary>The animal as its prefab holds it (the AI on the root, the moving "Critter" below), placed by
	/// its level entry; Start runs on the first frame.</summary>
	Transform Place(string entry)
	{
		animal = new GameObject("Animal");
		GameObject critter = new GameObject("Critter");
		// Passing false keeps the critter at its parent's origin, so it stands wherever
		// Deserialize places the root, here (4, 0, 4).
		critter.transform.SetParent(animal.transform, false);
		critter.AddComponent<CharacterController>();
		critter.AddComponent<Animator>();
		animal.AddComponent<AnimalAI>();
		animal.AddComponent<AnimalAsset>().Deserialize(Parse(entry));
		return critter.transform;
	}

	static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
			PlayerLoop.RunFrame(1f / 30f);
	}

	static int State(Transform critter)
	{
		return critter.GetComponent<Animator>().GetInteger("State");
	}

	[Fact]
	public void AnimalWalksToItsNextWaypointAndBackAlongItsLoop()
	{
		Transform critter = Place(Entry("[0,0,0],[2,0,0]", 0f, 0f));
		Frames(30);
		Assert.Equal(1, State(critter));
		// Waypoints lie relative to the entry position, so [2,0,0] is x 6; one second at walkSpeed
		// 1 from x 4 gives about 5.
		Assert.InRange(critter.position.x, 4.8f, 5.2f);
		Assert.Equal(4f, critter.position.z, 3);

		// Within 0.35 of the waypoint it walks on: past the last one, back to the first.
		Frames(20);
		// After 50 frames x is about 5.67, already within 0.35 of x 6, so the next 30 frames head
		// back toward x 4.
		Assert.InRange(critter.position.x, 5.6f, 5.7f);
		Frames(30);
		Assert.InRange(critter.position.x, 4.4f, 5.2f);
	}

	[Fact]
	public void DeadAnimalStopsWhereItIs()
	{
		Transform critter = Place(Entry("[0,0,0],[2,0,0]", 0f, 0f));
		Frames(15);
		animal.GetComponent<AnimalAI>().life = 0f;
		Frames(1);
		Vector3 fallen = critter.position;
		Frames(30);
		Assert.Equal(-2, State(critter));
		Assert.Equal(fallen, critter.position);
	}

	[Fact]
	public void AnimalRunsAtRunSpeedOrOnlyIdlesWithoutWaypoints()
	{
		Transform critter = Place(Entry("[0,0,0],[3,0,0]", 0f, 1f));
		Frames(15);
		Assert.Contains(State(critter), new[] { 2, 3 });
		// At runSpeed 3, half a second carries it from x 4 to about 5.5.
		Assert.InRange(critter.position.x, 5.4f, 5.6f);
		// Called by hand to destroy the first animal before the second is placed.
		Dispose();

		critter = Place(Entry("", 0f, 0f));
		Frames(30);
		Assert.Contains(State(critter), new[] { 0, -1 });
		Assert.Equal(new Vector3(4f, 0f, 4f), critter.position);
	}

	[Fact]
	public void SavedAnimalEntryReadsBackWithItsWaypoints()
	{
		Place(Entry("[0,0,0],[2,0,1]", 0.25f, 0.75f));
		string saved = JsonConvert.SerializeObject(animal.GetComponent<AnimalAsset>().Serialize());
		Dispose();

		Place(saved);
		AnimalAI ai = animal.GetComponent<AnimalAI>();
		Assert.Equal(2, ai._wayPointsList.Count);
		Assert.Equal(new Vector3(2f, 0f, 1f), ai._wayPointsList[1].localPosition);
		Assert.Equal(0.75f, ai.runProbability);
		Assert.Equal(3f, ai.runSpeed);
		Assert.Equal(new Vector3(4f, 0f, 4f), animal.transform.position);
	}
}

/*
 * Exercises three library pieces on Unity objects built by hand and advanced with PlayerLoop
 * frames: the AlongList recorder whose recorded paths RootMotionData reads, the IDManager
 * registry, and several effect scripts. Console output is captured in a StringWriter for each
 * test's lifetime, so registry warnings and stack traces can be checked as text. The constructor
 * redirects the console and enables uncategorised debug messages at DEBUG level; Dispose restores
 * the console and destroys the root objects that Make recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EvteLio.Tx.AnimationSystem;
using GarroTix;
using UnityEngine;
using Xunit;

/// <summary>The root-motion recorder, the ID registry and the effect scripts.</summary>
public class LibraryPiecesTests : IDisposable
{
	/// <summary>
	/// Collects every Console write for the test; the assertions search it for warnings and stack
	/// trace lines.
	/// </summary>
	readonly StringWriter output = new StringWriter();
	readonly TextWriter console = Console.Out;
	/// <summary>
	/// Only root objects are listed here; children made by Make are destroyed along with their
	/// root.
	/// </summary>
	readonly List<GameObject> made = new List<GameObject>();

	class Named : IIDObject
	{
		public string ID { get; set; }
	}

	public LibraryPiecesTests()
	{
		Console.SetOut(output);
		global::Debug.DiscardUncategorisedMessages = false;
		global::Debug.SetCategoryLogLevel(DebugCategory.UNSPECIFIED, GarroTix.Core.LogLevel.DEBUG);
	}

	public void Dispose()
	{
		Console.SetOut(console);
		foreach (GameObject go in made)
			UnityEngine.Object.DestroyImmediate(go);
	}

	/// <summary>
	/// With no parent the object is tracked for Dispose; with a parent it is not, and
	/// worldPositionStays false keeps later localPosition values relative to that parent.
	/// </summary>
	GameObject Make(string name, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent == null)
			made.Add(go);
		else
			go.transform.SetParent(parent, false);
		return go;
	}

	static GameObject[] Decals()
	{
		// Spawned splatter decals are scene-root clones outside made, so they are found by name
		// and tag and counted before and after more frames.
		return PlayerLoop.RootObjects.Where(g => g.name == "SplatterDecal(Clone)" && g.tag == "Decals").ToArray();
	}

	/// <summary>No fault raised through one of these scripts (other tests' objects may still be running).</summary>
	void NoFaultIn(string scripts)
	{
		// The scripts argument is inserted as a regex alternation, so any stack frame line "at
		// Name." for one of those scripts in the captured output fails the test.
		Assert.DoesNotMatch(@"\n\s+at (" + scripts + @")\.", output.ToString());
	}

	static void Frames(int n)
	{
		// Each frame advances 1/30 s, so Frames(70) runs about 2.33 s of game time.
		for (int i = 0; i < n; i++)
			PlayerLoop.RunFrame(1f / 30f);
	}

	/// <summary>A recorded path of three nodes on each of the eight turn prefabs; base i starts its path
	/// 0.1 + 0.05 i before the centre and its last node lies outside the tile.</summary>
	AlongList Recorder()
	{
		Transform[] bases = new Transform[8];
		for (int i = 0; i < 8; i++)
		{
			bases[i] = Make("Base" + i).transform;
			Transform last = null;
			// Each base gets three chained nodes: far at z 2 with no next, mid at 0 pointing to
			// far, and start pointing to mid; for base 2 start is at z -0.2.
			foreach (float z in new[] { 2f, 0f, -(0.1f + 0.05f * i) })
			{
				GameObject node = Make(last == null ? "far" : z == 0f ? "mid" : "start", bases[i]);
				node.transform.localPosition = new Vector3(0f, 0f, z);
				node.AddComponent<MeshRenderer>();
				node.AddComponent<AnimCurveTest>().next = last;
				last = node.transform;
			}
			// The bases are inactive when the recorder receives them.
			bases[i].gameObject.SetActive(false);
		}
		AlongList recorder = Make("Recorder").AddComponent<AlongList>();
		recorder.bases = bases;
		return recorder;
	}

	[Fact]
	public void RecordedRootMotionIsTheTableRootMotionDataReads()
	{
		string checkout = Path.Combine(Path.GetTempPath(), "m2_rootmotion_" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(checkout, "Assets/StreamingAssets/Core"));
		FieldInfo checkoutField = typeof(Application).GetField("checkout", BindingFlags.Static | BindingFlags.NonPublic);
		FieldInfo tilesField = typeof(RootMotionData).GetField("tiles", BindingFlags.Static | BindingFlags.NonPublic);
		object oldCheckout = checkoutField.GetValue(null);
		object oldTiles = tilesField.GetValue(null);
		try
		{
			// Both private static fields are swapped through reflection and restored in finally,
			// so a failure here does not leave the temporary checkout or the empty 9 by 9 tile
			// table for other tests.
			checkoutField.SetValue(null, checkout);
			tilesField.SetValue(null, new RootMotionData[9, 9]);
			AlongList recorder = Recorder();
			Frames(70);
			RootMotionData.Init(new Vector3(0.96f, 0f, 0.96f));

			// Entry North, exit North: the straight prefab turned to face South.
			RootMotionData straight = RootMotionData.GetTileDataByDirection(Direction.North, Direction.North);
			Assert.Equal(2, straight.nodes.Length);
			// Base 0 starts 0.1 before the centre; scaled by the 0.96 tile size that is 0.096, on
			// the positive z side once turned to face South.
			Assert.Equal(0.096f, straight.nodes[0].z, 3);
			Assert.Equal(0f, straight.nodes[1].magnitude, 3);
			// Entry East, exit SouthWest: prefab 3 (three turns) faced West.
			RootMotionData turn = RootMotionData.GetTileDataByDirection(Direction.East, (Direction)5);
			// Prefab 3 starts 0.1 + 0.05 × 3 = 0.25 before the centre; 0.25 × 0.96 gives 0.24, now
			// along x because the prefab faces West.
			Assert.Equal(0.24f, turn.nodes[0].x, 3);
			Assert.Equal(0f, turn.nodes[0].z, 3);
			// The far node lies outside the tile, and its renderer ends up disabled.
			Assert.False(recorder.bases[0].FindChild("far").GetComponent<Renderer>().enabled);
			// A waypoint walked in place (Center to Center, of no duration) ends at once, even in a frame of no time.
			Waypoint still = new Waypoint(null);
			still.Init(Vector3.zero, EvteLio.Tx.Entities.Units.UnitStance.Standing, false);
			Vector3 position;
			float angle;
			still.Update(0f, out position, out angle);
			Assert.Equal(1f, still.progress);
			NoFaultIn("AlongList|AnimCurveTest|EvteLio.Tx.AnimationSystem.RootMotionData");
		}
		finally
		{
			checkoutField.SetValue(null, oldCheckout);
			tilesField.SetValue(null, oldTiles);
			Directory.Delete(checkout, true);
		}
	}

	[Fact]
	public void RegistryNamesObjectsWithTheFirstFreeNumber()
	{
		IDManager ids = new IDManager();
		Assert.Equal("crate", ids.GenerateUniqueName("crate", false));
		Assert.True(ids.RegisterObject(new Named { ID = "crate" }));
		Assert.True(ids.RegisterObject(new Named { ID = "crate2" }));
		// With crate and crate2 taken, the first free number is 1; once crate1 is registered, 3 is
		// next.
		Assert.Equal("crate1", ids.GenerateUniqueName("crate", false));
		Assert.True(ids.RegisterObject(new Named { ID = "crate1" }));
		Assert.Equal("crate3", ids.GenerateUniqueName("crate", true));
		Assert.Equal("crate2", ids.GetObject("crate2").ID);
		Assert.Null(ids.GetObject("crate3"));
	}

	[Fact]
	public void RegistryRefusesATakenIdAndAnUnknownRemovalWithAWarning()
	{
		IDManager ids = new IDManager();
		Named first = new Named { ID = "door" };
		ids.RegisterObject(first);
		// A duplicate ID is refused and the first registered object keeps the name.
		Assert.False(ids.RegisterObject(new Named { ID = "door" }));
		Assert.Same(first, ids.GetObject("door"));
		Assert.Contains("already exists", output.ToString());

		Assert.False(ids.UnregisterObject(new Named { ID = "window" }));
		Assert.Contains("does not exists. ID = window", output.ToString());
		Assert.True(ids.UnregisterObject(first));
		Assert.False(ids.ContainsID("door"));
	}

	[Fact]
	public void EffectScriptsRunTheirFramesWithoutFaults()
	{
		List<Texture> textures = Enumerable.Range(0, 5).Select(i => (Texture)new Texture2D(1, 1)).ToList();

		// A wall just in front of the hit: the splatters leave decals on it for the first 0.1 seconds.
		GameObject wall = Make("Wall");
		// The splatter mask 1 << 9 selects only layer 9, so the wall is the only surface the
		// splatters can hit.
		wall.layer = 9;
		wall.transform.position = new Vector3(0f, 0f, 1f);
		wall.transform.localScale = new Vector3(20f, 20f, 0.2f);
		wall.AddComponent<BoxCollider>();
		GameObject decal = Make("SplatterDecal");
		Make("DecalPlane", decal.transform).AddComponent<MeshRenderer>();
		VFX_BloodImpact_Splatters splatters = Make("Splatters").AddComponent<VFX_BloodImpact_Splatters>();
		splatters.bloodSplatterHit01 = decal;
		splatters.mask = 1 << 9;
		splatters.bloodTexturesD = splatters.bloodTexturesN = textures;

		GameObject death = Make("Death");
		Make("Plane", death.transform).AddComponent<MeshRenderer>();
		death.AddComponent<VFX_BloodSplatter_Death>().bloodTexturesD = textures;
		death.GetComponent<VFX_BloodSplatter_Death>().bloodTexturesN = textures;

		VFX_ParticleRandomEmit emitter = Make("Flies").AddComponent<ParticleSystem>().gameObject.AddComponent<VFX_ParticleRandomEmit>();
		emitter.minEmInterval = emitter.maxEmInterval = 0.2f;
		emitter.minEmDurration = emitter.maxEmDurration = 0.09f;
		emitter.maxEmRate = 20f;
		GameObject sheet = Make("Sheet");
		sheet.AddComponent<MeshRenderer>();
		AnimatedTexture animated = sheet.AddComponent<AnimatedTexture>();
		animated._uvTieX = 4;
		animated._uvTieY = 2;
		hangtest turning = Make("Hang").AddComponent<hangtest>();

		// At 8/30 ≈ 0.27 s the emitter is inside its burst, which runs from 0.2 s to 0.29 s; at
		// 11/30 ≈ 0.37 s the burst is over, and the decal count has stopped growing.
		Frames(8);
		int decals = Decals().Length;
		Assert.True(decals > 0);
		Assert.True(emitter.GetComponent<ParticleSystem>().enableEmission);
		Frames(3);
		Assert.Equal(decals, Decals().Length);
		Assert.False(emitter.GetComponent<ParticleSystem>().enableEmission);
		Assert.NotNull(death.transform.GetChild(0).GetComponent<Renderer>().material.GetTexture("_MainFlow"));
		// The expected yaw assumes 20 degrees per second over 11 frames of 1/30 s, which is about
		// 7.33 degrees.
		Assert.Equal(20f * 11 / 30, turning.transform.eulerAngles.y, 1);
		Assert.True(animated.enabled);
		NoFaultIn("VFX_\\w+|AnimatedTexture|hangtest");

		foreach (GameObject clone in Decals())
			UnityEngine.Object.DestroyImmediate(clone);
	}
}

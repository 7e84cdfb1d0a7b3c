/*
 * Loads a level from mod files: a JSON description with placed assets, render settings and terrain
 * settings, then a heightmap image and splat-map images for the terrain. LoadScene(string) sets
 * the base path and starts a coroutine that disables input and the camera, calls LoadLevelData,
 * then LoadLevelTerrain, starts the game, and re-enables the camera and input. LoadLevelData must
 * run first, because LoadTerrainSettings replaces the terrain's TerrainData and sets the splat
 * prototypes whose count LoadLevelTerrain relies on. Each stage records its duration in a LoadTime
 * instance, which is logged once the game has started.
 */
namespace EvteLio.Tx
{
	using EvteLio.Tx.Helpers;
	using JObjectSerialization;
	using Newtonsoft.Json;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using UnityEngine;
	using View;

	public class LevelLoader : MonoBehaviour 
	{
		/// <summary>
		/// Holds timings taken from Time.realtimeSinceStartup, in seconds, for one load. Each load
		/// overwrites the values.
		/// </summary>
		private class LoadTime
		{
			public float assetDataLoadTime;
			public float assetInstatiationTime;
			public float terrainHeightTime;
			public float terrainAlphaTime;
			public float startTime;
			public float endTime;
			public float initGameTime;

			/// <summary>
			/// The total is endTime minus startTime. endTime is recorded before the terrain refresh
			/// frames at the end of the coroutine, so those frames are not counted.
			/// </summary>
			public override string ToString ()
			{
				string s = "Total load time: " + (this.endTime - this.startTime);
				s += "\n\tassetDataLoadTime: " + this.assetDataLoadTime;
				s += "\n\tassetInstatiationTime: " + this.assetInstatiationTime;
				s += "\n\tterrainHeightTime: " + this.terrainHeightTime;
				s += "\n\tterrainAlphaTime: " + this.terrainAlphaTime;
				s += "\n\tinitGameTime: " + this.initGameTime;
				return s;
			}
		}

		/// <summary>
		/// The base path gets ".json", "_height.png" or "_splat_N.png" appended and is resolved
		/// through FileManager.GetModFile.
		/// </summary>
		public string levelBasePath = "/Levels/Q8";
		public bool loadAssets = true;
		public bool loadTerrain = true;

		public Action OnLevelLoadFinished;
		public Action OnBeforeLevelLoad;
		public Action OnLevelUnload;

		[SerializeField]
		private Camera mainCamera;

		[SerializeField]
		private MonoBehaviour inputController;

		LoadTime loadTime = new LoadTime();

		private AssetBundle assetBundle = null;
		private Dictionary<string, UnityEngine.Object> loadedAssets;

		/// <summary>
		/// Loads the "GUI" scene additively only when no UIRoot exists yet. It then registers this
		/// loader and the AssetManager singleton in TXC for other code to use.
		/// </summary>
		private void Awake()
		{
			if (UIRoot.list.Count ==0)
			{
				Application.LoadLevelAdditive("GUI");
			}

			TXC.LevelLoader = this;
			TXC.AssetManager = AssetManager.Instance;
		}

		/// <summary>
		/// For example, "Q8" becomes "/Levels/Q8", so the files read are "/Levels/Q8.json",
		/// "/Levels/Q8_height.png" and so on.
		/// </summary>
		public void LoadScene(string scenePath)
		{
			levelBasePath = "/Levels/" + scenePath;

			StartCoroutine(LoadScene());
		}

		/// <summary>
		/// Destroys every AssetView object in the scene, then unloads all assets and clears the
		/// game logic triggers.
		/// </summary>
		public void CleanScene()
		{
			global::Debug.Log(DebugTag.Scene, "CleanScene()");
			AssetView[] views = GameObject.FindObjectsOfType<AssetView>();
			foreach(AssetView view in views)
			{
				Destroy(view.gameObject);
			}
			TXC.AssetManager.UnloadAllAssets();
			TXC.GameLogicManager.ClearAllTriggers();
		}

		/// <summary>
		/// Each yield of an int waits one frame, so the stages run on separate frames.
		/// </summary>
		private IEnumerator LoadScene()
		{
			if (OnBeforeLevelLoad != null)
			{
				OnBeforeLevelLoad();
			}

			// Input and camera stay off while level data and terrain are rebuilt.
			inputController.enabled = false;
			mainCamera.enabled = false;

			loadTime.startTime = Time.realtimeSinceStartup;

			yield return 0;
			this.LoadLevelData();

			yield return 0;
			if (loadTerrain)
			{
				this.LoadLevelTerrain();
			}

			yield return 0;
			mainCamera.enabled = true;

			var t = Time.realtimeSinceStartup;
			TXC.GameManager.StartGame();
			loadTime.initGameTime = Time.realtimeSinceStartup - t;

			yield return 0;
			inputController.enabled = true;

			loadTime.endTime = Time.realtimeSinceStartup;
			global::Debug.LogInfo(DebugTag.Level, loadTime.ToString());

			// Over the next frames the terrain is disabled and re-enabled and flushed. The
			// collider's terrainData is then cleared and reassigned from the same TerrainData,
			// with isTrigger set to true. Each step runs on its own frame.
			yield return 1;
			Terrain terrain = Terrain.activeTerrain;
			TerrainCollider col = terrain.GetComponent<TerrainCollider> ();
			terrain.enabled = false;

			yield return 1;
			terrain.enabled = true;
			terrain.Flush ();

			yield return 1;
			col.isTrigger = true;
			TerrainData td = terrain.terrainData;
			col.terrainData = null;

			yield return 1;
			col.terrainData = td;
			terrain.Flush ();

			yield return 1;
			// Sector-load triggers run only after the terrain refresh, and OnLevelLoadFinished is
			// invoked last.
			TXC.GameLogicManager.ExecuteTriggers(GameLogic.EventType.OnSectorLoad);
			TXC.QuestManager.UpdateView();

			if (OnLevelLoadFinished != null)
			{
				OnLevelLoadFinished();
			}
		}

		/// <summary>
		/// Reports true whenever the resolved mod path for "/Levels/&lt;sector&gt;.json" differs
		/// from string.Empty.
		/// </summary>
		public bool HasSector(string sector)
		{
			return FileManager.GetModFile("/Levels/" + sector + ".json") != string.Empty;
		}

		/// <summary>
		/// Parses the level JSON, instantiates its assets and then applies the settings and terrain
		/// objects. The "settings" and "terrain" objects are read even when loadAssets is false.
		/// </summary>
		private void LoadLevelData()
		{
			JObject level;
			float realTime = Time.realtimeSinceStartup;
			string fpath = FileManager.GetModFile(levelBasePath + ".json");
			using (StreamReader file = File.OpenText(fpath))
			{
				JsonReader reader = new JsonTextReader(file);
				// Read advances the reader to the first token before the root object is
				// deserialized.
				reader.Read();
				level = JObject.Deserialize(reader);
			}

			if (loadAssets)
			{
				JObject[] assets = level.GetArray("assets").AsArray<JObject>();

				// This duration covers opening and parsing the file, and it is recorded only when
				// assets are loaded.
				loadTime.assetDataLoadTime = Time.realtimeSinceStartup - realTime;
				realTime = Time.realtimeSinceStartup;
				for (int i = 0 ; i < assets.Length ; i++)
				{
					JObject obj = assets[i];
					var prefabId = obj.GetValue("_prefabId").AsString();
					var prefab = TXC.AssetManager.GetAsset<GameObject>(prefabId);
					// An entry whose prefab id the AssetManager cannot resolve is skipped, and
					// nothing is instantiated for it.
					if (prefab == null)
					{
						continue;
					}
					
					GameObject objGO = Instantiate(prefab) as GameObject;
					AssetView assetView = objGO.GetComponent<AssetView>();
					// A "_Logic" child in an instantiated asset is destroyed.
					Transform logicTransform = objGO.transform.Find("_Logic");
					if (logicTransform != null)
					{
						global::Debug.LogWarning(DebugTag.Level, "Asset " + assetView.name + " contains Logic geometry. Will be deleted!", assetView.gameObject);
						Destroy(logicTransform.gameObject);
					}
					// Assets are grouped under a root object named "_" plus the enum value, which
					// is created at the origin the first time it is needed.
					if (assetView.instanceParent != AssetView.InstanceParent.None)
					{
						GameObject go = GameObject.Find("_" + assetView.instanceParent);
						if (go == null)
						{
							go = new GameObject("_" + assetView.instanceParent);
							go.transform.position = Vector3.zero;
						}
						objGO.transform.parent = go.transform;
					}

					//Local Deserialization
					assetView.Deserialize(obj);
				}
				loadTime.assetInstatiationTime = Time.realtimeSinceStartup - realTime;
			}
			this.LoadSettings(level.GetObject("settings"));
			this.LoadTerrainSettings(level.GetObject("terrain"));
		}

		/// <summary>
		/// Fills the TerrainData set up by LoadTerrainSettings: first heights from the height
		/// image, then alphamaps from RGB splat images. mapArrCount = ceil(splatCount / 3). For
		/// example, 7 splat prototypes need 3 images, "_splat_0" to "_splat_2".
		/// </summary>
		private void LoadLevelTerrain()
		{
			float realTime = Time.realtimeSinceStartup;
			TerrainData terrainData = LevelSetup.instance.terrain.terrainData;
			int splatMapCount = terrainData.splatPrototypes.Length;
			int mapArrCount = Mathf.CeilToInt(splatMapCount / 3.0f);

			// LoadImage resizes the texture to the image, so the initial 1x1 size is irrelevant.
			// Point filtering keeps sampled values unblended.
			Texture2D heightmap = new Texture2D(1, 1, TextureFormat.RGB24, false);
			heightmap.LoadImage(File.ReadAllBytes(FileManager.GetModFile(levelBasePath + "_height.png")));
			heightmap.filterMode = FilterMode.Point;
			SerializationHelper.TerrainTextureToHeightmap(terrainData, heightmap);
			heightmap = null;
			loadTime.terrainHeightTime = Time.realtimeSinceStartup - realTime;

			realTime = Time.realtimeSinceStartup;
			Texture2D[] maps = new Texture2D[mapArrCount];
			for (int i = 0; i < mapArrCount; i++)
			{
				maps[i] = new Texture2D(terrainData.alphamapWidth, terrainData.alphamapHeight, TextureFormat.RGB24, false);
				maps[i].LoadImage(File.ReadAllBytes(FileManager.GetModFile(levelBasePath + "_splat_" + i + ".png")));
			}
			SerializationHelper.TexturesToTerrainSplatmaps(terrainData, maps);
			loadTime.terrainAlphaTime = Time.realtimeSinceStartup - realTime;
		}

		/// <summary>
		/// Replaces the terrain's TerrainData with a new one. Only the resolutions and size are
		/// copied from the old data, so heights, alphamaps and splat prototypes are not carried
		/// over. The detail resolution uses 8 per patch.
		/// </summary>
		private void ResetTerrain()
		{
			TerrainData newTD = new TerrainData();
			TerrainData td = LevelSetup.instance.terrain.terrainData;
			newTD.alphamapResolution = td.alphamapResolution;
			newTD.baseMapResolution = td.baseMapResolution;
			newTD.heightmapResolution = td.heightmapResolution;
			newTD.SetDetailResolution(td.detailResolution, 8);
			newTD.size = td.size;

			LevelSetup.instance.terrain.terrainData = newTD;
		}

		/// <summary>
		/// Copies playing area, names and ambient light into LevelSetup and RenderSettings. Fog
		/// fields are read only when "fogEnabled" exists and is true; otherwise fog is turned off.
		/// Camera directions pass Rotated as the fallback value.
		/// </summary>
		private void LoadSettings(JObject settings)
		{
			LevelSetup.instance.playingAreaWidth = settings.GetValue("playingAreaWidth").AsInt();
			LevelSetup.instance.playingAreaDepth = settings.GetValue("playingAreaDepth").AsInt();

			LevelSetup.instance.levelName = settings.GetValue("levelName").AsString();
			LevelSetup.instance.campaignName = settings.GetValue("campaignName").AsString();
			RenderSettings.ambientLight = settings.GetArray("ambientLight").AsColor();


			if (settings.values.ContainsKey("fogEnabled") && settings.GetValue("fogEnabled").As<bool>())
			{
				RenderSettings.fog = true;
				RenderSettings.fogColor = settings.GetArray("fogColor").AsColor();
				RenderSettings.fogMode = settings.GetValue("fogMode").As<FogMode>();
				RenderSettings.fogDensity = settings.GetValue("fogDensity").AsFloat();
				RenderSettings.fogStartDistance = settings.GetValue("fogLinearStart").AsFloat();
				RenderSettings.fogEndDistance = settings.GetValue("fogLinearEnd").AsFloat();
			}
			else
			{
				RenderSettings.fog = false;
			}

			LevelSetup.instance.cameraDirectionNE = settings.ReadValue<LevelSetup.CameraDirection>("cameraDirectionNE", LevelSetup.CameraDirection.Rotated);
			LevelSetup.instance.cameraDirectionSE = settings.ReadValue<LevelSetup.CameraDirection>("cameraDirectionSE", LevelSetup.CameraDirection.Rotated);
			LevelSetup.instance.cameraDirectionSW = settings.ReadValue<LevelSetup.CameraDirection>("cameraDirectionSW", LevelSetup.CameraDirection.Rotated);
			LevelSetup.instance.cameraDirectionNW = settings.ReadValue<LevelSetup.CameraDirection>("cameraDirectionNW", LevelSetup.CameraDirection.Rotated);
		}

		/// <summary>
		/// Resets the terrain first, then applies the size and builds one SplatPrototype per JSON
		/// entry. Textures come from the AssetManager by id, and a normal map is assigned only when
		/// the entry has a "normal" key.
		/// </summary>
		private void LoadTerrainSettings(JObject settings)
		{
			ResetTerrain();
			TerrainData terrainData = LevelSetup.instance.terrain.terrainData;
			terrainData.size = settings.GetArray("size").AsVector3();

			JArray splatProtos = settings.GetArray("splatProtos");
			SplatPrototype[] newSplats = new SplatPrototype[splatProtos.arrayValues.Count];
			for (int i = 0; i < newSplats.Length; i++)
			{
				JObject proto = splatProtos.arrayValues[i];
				SplatPrototype splat = new SplatPrototype();
				splat.tileOffset = proto.GetArray("offset").AsVector2();
				splat.tileSize = proto.GetArray("size").AsVector2();

				splat.texture = TXC.AssetManager.GetAsset<Texture2D>(proto.GetValue("texture").AsString());
				if (proto.values.ContainsKey("normal"))
				{
					splat.normalMap = TXC.AssetManager.GetAsset<Texture2D>(proto.GetValue("normal").AsString());
				}
				newSplats[i] = splat;
			}
			terrainData.splatPrototypes = newSplats;

		}
	}
}

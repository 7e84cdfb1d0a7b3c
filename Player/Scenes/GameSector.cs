using System;
using System.Collections.Generic;
using System.Reflection;
using EvteLio.Tx;
using EvteLio.Tx.AnimationSystem;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.GameLogic;
using EvteLio.Tx.View;
using EvteLio.Tx.View.Entities;
using EvteLio.Tx.View.Handlers;
using EvteLio.Tx.View.Interaction;
using GarroTix.NetworkedCombatSystem;
using UnityEngine;

static partial class SceneBook
{
	/// <summary>
	/// "_GameSector", the tactical scene: game manager, entity manager, input, camera rig, level
	/// loader and level setup with the terrain, the grid view and the map markings. The level
	/// itself is loaded into it by the LevelLoader from the prefabs registered here: the level's
	/// assets (spawn points, triggers, walls), the unit body and the weapons.
	/// </summary>
	static void BuildGameSector()
	{
		GameSectorPrefabs();

		new GameObject("GameManager").AddComponent<GameManager>();
		new GameObject("EntityManager").AddComponent<EntityManager>();

		GameObject cameraObject = new GameObject("Main Camera");
		cameraObject.tag = "MainCamera";
		Camera camera = cameraObject.AddComponent<Camera>();
		cameraObject.AddComponent<Bloom>().enabled = false;

		// The rig's pivot starts over the middle of a 16 by 16 tile level; straight down, so the
		// screen point of a ground position is plain.
		GameObject rig = new GameObject("CameraRig");
		rig.transform.position = new Vector3(7.2f, 0f, 7.2f);
		CameraControllerProxy cameraController = rig.AddComponent<CameraControllerProxy>();
		cameraController.controlledCamera = camera;
		cameraController.pitch = 90f;

		TempInputController input = new GameObject("InputController").AddComponent<TempInputController>();
		GameSectorSet(input, "rayCamera", camera);
		GameSectorSet(input, "primaryCamera", camera);
		GameSectorSet(input, "cameraController", cameraController);

		LevelLoader loader = new GameObject("LevelLoader").AddComponent<LevelLoader>();
		GameSectorSet(loader, "mainCamera", camera);
		GameSectorSet(loader, "inputController", input);

		// Ground on layer 8 (the layer tiles are picked on), half a tile before tile (0, 0).
		GameObject terrainObject = new GameObject("Terrain");
		terrainObject.layer = 8;
		terrainObject.transform.position = new Vector3(-0.48f, 0f, -0.48f);
		Terrain terrain = terrainObject.AddComponent<Terrain>();
		terrain.terrainData = new TerrainData();
		terrainObject.AddComponent<TerrainCollider>().terrainData = terrain.terrainData;
		new GameObject("LevelSetup").AddComponent<LevelSetup>().terrain = terrain;

		new GameObject("Grid").AddComponent<GridView>();

		// Templates the scene's scripts copy wait under an inactive root; their copies are active.
		GameObject templates = new GameObject("GameSectorPrefabs");
		templates.SetActive(false);
		GameSectorViewManager(templates.transform);

		new GameObject("ShotView").AddComponent<ShotView>();
		EnvironmentHitHandler hitHandler = new GameObject("EnvironmentHitHandler").AddComponent<EnvironmentHitHandler>();
		GameObject decal = GameSectorChild("Decal", templates.transform);
		GameSectorChild("DecalPlane", GameSectorChild("Geometry", decal.transform).transform).AddComponent<MeshRenderer>();
		hitHandler.decalConcrete = hitHandler.decalWood = hitHandler.decalMetal = hitHandler.decalGeneric = decal;
	}

	/// <summary>
	/// The map markings and the templates unit views copy: the select plane (a layer 19 collider
	/// with the hover and click parts, so scene clicks find the unit) and the death effects: the blood
	/// splatter's script picks one of its four pairs of textures for its child decal.
	/// </summary>
	static void GameSectorViewManager(Transform templates)
	{
		ViewManager viewManager = new GameObject("ViewManager").AddComponent<ViewManager>();

		GameObject plane = GameSectorChild("SelectPlane", templates);
		plane.layer = 19;
		plane.AddComponent<BoxCollider>();
		plane.AddComponent<UnitInteractiveEntity>();
		UnitInteractionView interaction = plane.AddComponent<UnitInteractionView>();
		interaction.mouseOverRenderer = GameSectorChild("MouseOver", plane.transform).AddComponent<MeshRenderer>();
		interaction.crosshairRenderer = GameSectorChild("Crosshair", plane.transform).AddComponent<MeshRenderer>();
		GameObject blob = GameSectorChild("MinimapBlob", plane.transform);
		blob.AddComponent<MeshRenderer>();
		interaction.minimapBlob = blob.transform;
		GameObject radar = GameSectorChild("MinimapRadar", plane.transform);
		radar.AddComponent<ParticleSystem>();
		interaction.minimapRadar = radar.transform;
		viewManager.unitSelectPlanePrefab = plane;

		GameObject splatter = GameSectorChild("BloodSplatter", templates);
		GameSectorChild("Decal", splatter.transform).AddComponent<MeshRenderer>();
		VFX_BloodSplatter_Death splatterTextures = splatter.AddComponent<VFX_BloodSplatter_Death>();
		splatterTextures.bloodTexturesD = new List<Texture> { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
		splatterTextures.bloodTexturesN = new List<Texture> { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
		viewManager.bloodSplatterDeathPrefab = new GameObject[] { splatter };
		viewManager.fliesDeathPrefab = new GameObject[] { GameSectorChild("DeathFlies", templates) };
		viewManager.tileSelector = GameSectorChild("TileSelector", viewManager.transform);
		viewManager.tileSelector.SetActive(false);
		viewManager.pathMarkerPrefab = GameSectorChild("PathMarker", templates);
		viewManager.outlineMarkerPrefab = GameSectorChild("OutlineMarker", templates);
		viewManager.destinationMarkerPrefab = GameSectorChild("DestinationMarker", templates);
	}

	/// <summary>
	/// Prefabs the level and the unit views load by path: the asset ids of
	/// StreamingAssets/Assets/Resources.json (the global light a Light in its child, which the loading
	/// screen sets for the time of day), the "Soldier", "Enemy" and "Civilian" bodies of
	/// Data/Units.json and one weapon per item id.
	/// </summary>
	static void GameSectorPrefabs()
	{
		PlayerLoop.RegisterPrefab("Logic/SpawnPoint", go => go.AddComponent<SpawnAsset>().instanceParent = AssetView.InstanceParent.Logic);
		PlayerLoop.RegisterPrefab("Logic/Trigger", go => go.AddComponent<TriggerView>().instanceParent = AssetView.InstanceParent.Logic);
		PlayerLoop.RegisterPrefab("Level/Wall", go => go.AddComponent<AssetView>().instanceParent = AssetView.InstanceParent.Props);
		PlayerLoop.RegisterPrefab("Level/GlobalLight", go =>
		{
			go.AddComponent<AssetView>().instanceParent = AssetView.InstanceParent.Props;
			GameSectorChild("Directional Light", go.transform).AddComponent<Light>();
		});
		PlayerLoop.RegisterPrefab("Units/Soldier/prefab", go => GameSectorSoldier(go, UnitFaction.Blue));
		PlayerLoop.RegisterPrefab("Units/Enemy/prefab", go => GameSectorSoldier(go, UnitFaction.CIA).AddComponent<RandomNameResponseGUI>().unitType = RandomNameResponseGUI.UnitType.Enemy);
		PlayerLoop.RegisterPrefab("Units/Civilian/prefab", go => GameSectorSoldier(go, UnitFaction.NI).AddComponent<RandomNameResponseGUI>().unitType = RandomNameResponseGUI.UnitType.NPC);
		AnimalPrefabs();
		PlayerLoop.RegisterPrefab("LevelObjects/inventoryBox", GameSectorInventoryBox);
		foreach (string item in Enum.GetNames(typeof(ItemID)))
		{
			PlayerLoop.RegisterPrefab("Weapons/" + item + "/prefab", go =>
			{
				M16FX fx = go.AddComponent<M16FX>();
				fx.muzzleFlashEffects.AddComponent<Animator>();
				fx.shell.AddComponent<Rigidbody>();
				go.AddComponent<M16WeaponView>().M16Model = GameSectorChild("Model", go.transform);
			});
		}
	}

	/// <summary>
	/// A soldier: the root with the view, movement and weapon parts and the customizer of the
	/// team's look; the model (the animated actor) with the node its HUD panel follows, its bones,
	/// whose colliders are the body parts, and the parts the customizer shows. Returns the pelvis, the
	/// body a mouse click on the unit reaches.
	/// </summary>
	static GameObject GameSectorSoldier(GameObject go, UnitFaction team)
	{
		GameObject model = GameSectorChild("Model", go.transform);
		Animator animator = model.AddComponent<Animator>();
		animator.runtimeAnimatorController = SoldierAnimatorController();
		model.AddComponent<ActorControllerInplace>().animator = animator;
		model.AddComponent<UnitFootstepController>().unitType = "Soldier";
		model.AddComponent<UnitCombatSFXController>().unitType = "Soldier";
		GameSectorChild("GUI Node", GameSectorChild("Misc", model.transform).transform).transform.localPosition = new Vector3(0f, 2f, 0f);
		GameObject bones = GameSectorChild("Bones", model.transform);
		GameObject pelvis = GameSectorChild("MarinePelvis", bones.transform);
		pelvis.transform.localPosition = new Vector3(0f, 1f, 0f);
		pelvis.AddComponent<BoxCollider>();
		pelvis.AddComponent<Rigidbody>();
		GameObject head = GameSectorChild("Head", pelvis.transform);
		head.transform.localPosition = new Vector3(0f, 0.7f, 0f);
		head.AddComponent<BoxCollider>();
		GameObject legs = GameSectorChild("Legs", pelvis.transform);
		legs.transform.localPosition = new Vector3(0f, -0.5f, 0f);
		legs.AddComponent<BoxCollider>();

		GameSectorCustomizer(go, model, team);
		go.AddComponent<UnitEntityView>().unitModel = model;
		go.AddComponent<UnitMovementHandler>();
		UnitWeaponManager weapons = go.AddComponent<UnitWeaponManager>();
		weapons.weaponParent = GameSectorChild("WeaponSlot", pelvis.transform).transform;
		weapons.secondWeaponParent = GameSectorChild("SecondWeaponSlot", pelvis.transform).transform;
		return pelvis;
	}

	static GameObject GameSectorChild(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go;
	}

	/// <summary>
	/// Sets a private serialized field, as the scene file would.
	/// </summary>
	static void GameSectorSet(Component component, string field, object value)
	{
		component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(component, value);
	}
}

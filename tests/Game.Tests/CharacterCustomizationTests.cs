/*
 * Builds a registered JAFUnit and a body whose UnitEntityView points at it, lets
 * CustomizedCharacter.Init choose parts and tints for the unit, then checks which part objects are
 * active and what colour each renderer's material holds. UpdateFromEquippedItems is called
 * afterwards to show or hide the helmet, vest and hair for what the unit wears. Dispose
 * unregisters the unit and destroys the body, and is also called between two units in one test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using EvteLio.Tx;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.View.Entities;
using GarroTix.NetworkedCombatSystem;
using UnityEngine;
using Xunit;

/// <summary>A unit's body parts and colours set by CustomizedCharacter from its Units.json entry, and the
/// equipped vest and helmet shown.</summary>
public class CharacterCustomizationTests : IDisposable
{
	JAFUnit unit;
	GameObject body;

	public CharacterCustomizationTests()
	{
		// Built outside the checkout, the engine stand-in finds the Assets folder from this source file.
		if (!Directory.Exists(Application.dataPath))
			typeof(Application).GetField("checkout", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Checkout());
		// The unit and item data are loaded before any unit is built, since the parts, colours and
		// equipment checked here come from them.
		UnitsLoader.Instance.LoadJSON();
		ItemsLoader.Instance.LoadJSON();
	}

	static string Checkout([CallerFilePath] string file = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));
	}

	public void Dispose()
	{
		if (unit != null)
			TXI.UnregisterEntity(unit);
		if (body != null)
			UnityEngine.Object.DestroyImmediate(body);
	}

	/// <summary>The unit's body as a prefab holds it: each part a child with a renderer, the colour lists set,
	/// and the unit's view beside the customizer.</summary>
	CustomizedCharacter Customize(UnitID id, UnitFaction team)
	{
		unit = new JAFUnit(id);
		TXI.RegisterEntity(null, unit);
		unit.InitContainer(null);
		body = new GameObject("Soldier");
		UnitEntityView view = body.AddComponent<UnitEntityView>();
		// The view's private id is set to the unit's, tying this body to the registered unit.
		typeof(EntityView).GetField("id", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, unit.Id);
		CustomizedCharacter look = body.AddComponent<CustomizedCharacter>();
		// Every public GameObject field is taken as a body part and given a MeshRenderer, so Tint
		// has a material to read.
		foreach (FieldInfo f in typeof(CustomizedCharacter).GetFields().Where(f => f.FieldType == typeof(GameObject)))
			((GameObject)f.GetValue(look)).AddComponent<MeshRenderer>();
		// Random looks draw from these two-colour lists; the enemy soldier test checks the mask's
		// tint is one of ColorB.
		look.ColorR = look.ColorG = look.ColorB = look.ColorHair = new[] { Color.red, Color.green };
		look.team = team;
		look.Init(view);
		return look;
	}

	static Color Tint(GameObject part, string channel)
	{
		return part.GetComponent<Renderer>().material.GetColor(channel);
	}

	[Fact]
	public void MercenaryWearsItsListedPartsAndColoursAndItsEquippedHelmet()
	{
		CustomizedCharacter look = Customize(UnitID.Rudy_Roberts, UnitFaction.Blue);
		PlayerUnit data = unit.GetPlayerUnit();

		Assert.True(look.UpperBody01.activeSelf && look.LowerBody01.activeSelf && look.Hair01.activeSelf && look.CommonHelmet.activeSelf);
		Assert.False(look.UpperBody02.activeSelf || look.Mask.activeSelf || look.Hat01.activeSelf);
		// A white tint could pass for an untinted default, so the colour is first shown to be
		// something else.
		Assert.NotEqual(Color.white, data.UpperBodyColor1);
		Assert.Equal(data.UpperBodyColor1, Tint(look.UpperBody01, "_ColorTintR"));
		Assert.Equal(data.LowerBodyColor3, Tint(look.LowerBody01, "_ColorTintB"));
		Assert.Equal(data.HeadColor, Tint(look.Head01, "_ColorTintB"));
		Assert.Equal(data.HairColor, Tint(look.Hair01, "_ColorTintR"));

		// Rudy carries a helmet and no vest: the helmet shows and hides the hair, the listed vest goes.
		look.UpdateFromEquippedItems(unit);
		Assert.True(look.AltynHelmet.activeSelf);
		Assert.False(look.Hair01.activeSelf);
		Assert.False(look.KevlarVest.activeSelf);
	}

	[Fact]
	public void HairHiddenByAHelmetOverSeveralUpdatesComesBackWhenItIsTakenOff()
	{
		CustomizedCharacter look = Customize(UnitID.Rudy_Roberts, UnitFaction.Blue);
		look.UpdateFromEquippedItems(unit);
		// Updated twice with the helmet on, so the second update finds the hair already hidden;
		// taking the helmet off must still bring it back.
		look.UpdateFromEquippedItems(unit);

		unit.UnequipItem(EquipmentClass.Head);
		look.UpdateFromEquippedItems(unit);
		Assert.False(look.AltynHelmet.activeSelf);
		Assert.True(look.Hair01.activeSelf);
	}

	[Fact]
	public void EnemySoldiersGetARandomLookOtherEnemiesTheirListedParts()
	{
		CustomizedCharacter look = Customize(UnitID.Red_Soldier, UnitFaction.CIA);
		Assert.True(look.Mask.activeSelf && look.ArmPatch.activeSelf && look.LowerBody01.activeSelf);
		// Exactly one of the three upper bodies is shown, whichever the random pick was.
		Assert.Single(new[] { look.UpperBody01, look.UpperBody02, look.UpperBody03 }, p => p.activeSelf);
		Assert.Contains(Tint(look.Mask, "_ColorTintB"), look.ColorB);
		Assert.False(look.Cap.activeSelf);
		Dispose();

		look = Customize(UnitID.Enemy_Heavy, UnitFaction.CIA);
		Assert.True(look.UpperBody03.activeSelf && look.AltynHelmet.activeSelf);
		Assert.False(look.Mask.activeSelf);
	}

	[Fact]
	public void NpcGetsOneUpperBodyTheNpcTrousersAndEitherHairOrAHat()
	{
		CustomizedCharacter look = Customize(UnitID.Npc_Ferryman, UnitFaction.NI);
		Assert.True(look.LowerBody04.activeSelf && look.Head01.activeSelf);
		Assert.Single(new[] { look.UpperBody01, look.UpperBody02, look.UpperBody03, look.UpperBody04 }, p => p.activeSelf);
		// Exactly one head covering: one of the hairs or one of the hats.
		Assert.Single(new[] { look.Hair01, look.Hair02, look.Hair03, look.Hat01, look.Hat02 }, p => p.activeSelf);
		Assert.False(look.Beard01.activeSelf);
	}
}

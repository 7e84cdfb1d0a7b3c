using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Evtelio.JAF.Items;
using EvteLio.Tx;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.LOS;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model.Phases;
using UnityEngine;
using Xunit;

/// <summary>Rules on level C14: no-path moves, hit chance, armour, criticals, cheats, cover, item kits, give and take.</summary>
public class TacticalRulesTests
{
	/// <summary>The shared generator's state, so a shot can be fired again with the same rolls.</summary>
	static object[] SaveRolls()
	{
		return typeof(System.Random).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
			.Select(f => f.GetValue(TXI.Random) is int[] ? ((int[])f.GetValue(TXI.Random)).Clone() : f.GetValue(TXI.Random)).ToArray();
	}

	static void RestoreRolls(object[] saved)
	{
		FieldInfo[] fields = typeof(System.Random).GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
		for (int i = 0; i < fields.Length; i++)
			fields[i].SetValue(TXI.Random, saved[i] is int[] ? ((int[])saved[i]).Clone() : saved[i]);
	}

	/// <summary>A move to a tile no path reaches (a wall tile) takes the command's error branch: the unit stays, no AP, the command ends.</summary>
	[Fact]
	public void MoveWithNoPathEndsWithErrorAndKeepsTheUnit()
	{
		JAFUnit merc = MainScene.StartCombat("tacr_");
		JAFTileModel start = merc.SafeTile;
		int ap = merc.AP;
		TXC.GameManager.ExecuteCommand(new MoveUnitCommand(MissionModel.Instance.GetTile(7, 7), false), merc);
		MainScene.Frames(30);
		Assert.Same(start, merc.SafeTile);
		Assert.Equal(ap, merc.AP);
		Assert.Null(merc.CurrentCommand);
	}

	/// <summary>
	/// The hit chance follows the rules settings (a head shot loses the headshot penalty, none when it is 0);
	/// with the same rolls a Kevlar vest (defence 25) cuts a torso hit by a quarter, and a sure critical multiplies it.
	/// </summary>
	[Fact]
	public void HitChanceFromRulesArmourAndCriticalDamage()
	{
		JAFUnit merc = MainScene.StartCombat("tacr_");
		JAFWeapon rifle = merc.GetEquippedWeapon();
		JAFUnit first = MainScene.Enemy(12, 12);
		int range = merc.SafeTile.Distance(first.SafeTile);
		var combat = TXC.GameRulesSettings.Combat;
		Assert.True(rifle.GetHitChance(first, UnitBodyPart.Head, range, AimingMode.Normal, AutoFireMode.None, 0)
			< rifle.GetHitChance(first, UnitBodyPart.Torso, range, AimingMode.Normal, AutoFireMode.None, 0));
		combat.HeadshotAccuracyPenalty = 0;
		Assert.Equal(rifle.GetHitChance(first, UnitBodyPart.Torso, range, AimingMode.Normal, AutoFireMode.None, 0),
			rifle.GetHitChance(first, UnitBodyPart.Head, range, AimingMode.Normal, AutoFireMode.None, 0));

		MissionModel.Instance.Cheats.AlwaysHit = true;
		combat.CriticalHitChance = 0f;
		object[] rolls = SaveRolls();
		first.Life = 1000;
		int life = first.Life;
		rifle.Activate(first, AimingMode.Normal, AutoFireMode.None, 0, UnitBodyPart.Torso);
		int bare = life - first.Life;
		Assert.True(bare > 0);

		JAFUnitItem vest = ItemsLoader.Instance.GetItemKit("Kevlar_Vest").CreateItem();
		first.EquipItem(vest, true);
		RestoreRolls(rolls);
		life = first.Life;
		rifle.Activate(first, AimingMode.Normal, AutoFireMode.None, 0, UnitBodyPart.Torso);
		int vested = life - first.Life;
		Assert.Equal(bare - Mathf.RoundToInt(bare * 25 / 100f), vested);

		combat.CriticalHitChance = 1f;
		RestoreRolls(rolls);
		life = first.Life;
		rifle.Activate(first, AimingMode.Normal, AutoFireMode.None, 0, UnitBodyPart.Torso);
		Assert.Equal(Mathf.RoundToInt(vested * combat.CriticalHitDamageMultiplier), life - first.Life);
	}

	/// <summary>Cheats: OneShotKill kills with one hit; EnemiesBlind makes an enemy's shot miss.</summary>
	[Fact]
	public void OneShotKillAndEnemiesBlindCheats()
	{
		JAFUnit merc = MainScene.StartCombat("tacr_");
		JAFUnit first = MainScene.Enemy(12, 12), second = MainScene.Enemy(13, 11);
		MissionModel.Instance.Cheats.AlwaysHit = true;
		MissionModel.Instance.Cheats.OneShotKill = true;
		first.Life = 1000;
		merc.GetEquippedWeapon().Activate(first, AimingMode.Normal, AutoFireMode.None, 0, UnitBodyPart.Torso);
		Assert.True(first.IsDead());

		MissionModel.Instance.Cheats.EnemiesBlind = true;
		int life = merc.Life;
		for (int i = 0; i < 5; i++)
			second.GetEquippedWeapon().Activate(merc, AimingMode.Normal, AutoFireMode.None, 0, UnitBodyPart.Torso);
		Assert.Equal(life, merc.Life);
	}

	/// <summary>Cover: a diagonal line past the end of the wall on column 7 (rows 5 to 9) is covered; the same line one row lower is open.</summary>
	[Fact]
	public void WallGivesCoverOpenGroundNone()
	{
		MainScene.StartCombat("tacr_");
		Assert.False(CoverHelper.Instance.CheckCoverUblocked(MissionModel.Instance.GetTile(10, 7), MissionModel.Instance.GetTile(6, 3), 0));
		Assert.True(CoverHelper.Instance.CheckCoverUblocked(MissionModel.Instance.GetTile(10, 6), MissionModel.Instance.GetTile(6, 2), 0));
	}

	/// <summary>ItemKit.CreateItem makes each kit of the items JSON its ActionClass: a rifle with its stats and fire modes, a plain armour item.</summary>
	[Fact]
	public void ItemKitsMakeTheirItemClasses()
	{
		MainScene.StartCombat("tacr_");
		JAFWeapon rifle = Assert.IsType<JAFWeapon>(ItemsLoader.Instance.GetItemKit("M16").CreateItem());
		Assert.Equal(4, rifle.ApCost);
		Assert.Equal(30, rifle.Damage);
		Assert.True(rifle.SupportsBurstFire() && rifle.SupportsAutoFire());
		Assert.False(Assert.IsType<JAFWeapon>(ItemsLoader.Instance.GetItemKit("Pistol").CreateItem()).SupportsBurstFire());
		JAFUnitItem vest = Assert.IsType<JAFUnitItem>(ItemsLoader.Instance.GetItemKit("Kevlar_Vest").CreateItem());
		Assert.Equal(ItemType.Armor, vest.Kit.Type);
		Assert.Equal(25, (int)vest.Kit.Stats.GetValue(ItemKitStatsBase.Defence));
	}

	/// <summary>In combat: taking the rifle from a dead enemy's pack costs the take AP; giving it to the body is refused.</summary>
	[Fact]
	public void TakeFromABodyAndGiveToItIsRefused()
	{
		JAFUnit merc = MainScene.StartCombat("tacr_");
		JAFUnit body = MainScene.Enemy(12, 12);
		MissionModel.Instance.Cheats.AlwaysHit = true;
		MissionModel.Instance.Cheats.OneShotKill = true;
		merc.GetEquippedWeapon().Activate(body, AimingMode.Normal, AutoFireMode.None, 0, UnitBodyPart.Torso);
		MainScene.Frames(60);
		JAFUnitItem rifle = (JAFUnitItem)body.Container.Objects.First(item => item.Id == "M16");

		int ap = merc.AP;
		TXC.GameManager.ExecuteCommand(new InventoryCommand(InventoryManipulation.Take, rifle, body), merc);
		MainScene.Frames(30);
		Assert.Contains(rifle, merc.Container.Objects);
		Assert.DoesNotContain(rifle, body.Container.Objects);
		Assert.Equal(ap - InventoryCommand.GetRequiredAP(InventoryManipulation.Take), merc.AP);

		TXC.GameManager.ExecuteCommand(new InventoryCommand(InventoryManipulation.Give, rifle, body), merc);
		MainScene.Frames(30);
		Assert.Contains(rifle, merc.Container.Objects);
		Assert.Equal(ap - InventoryCommand.GetRequiredAP(InventoryManipulation.Take), merc.AP);
		Assert.Null(merc.CurrentCommand);
	}
}

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Evtelio.JAF.Items;
using EvteLio.JAF.UI;
using EvteLio.Tx;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model.Phases;
using UnityEngine;
using Xunit;

/// <summary>The tactical actions on level C14, run in the Player's scenes as a player would.</summary>
public class TacticalActionTests
{
	/// <summary>The C key crouches the unit; the command finishes once the actor stands in the crouching idle.</summary>
	[Fact]
	public void KeyCCrouchesTheUnit()
	{
		JAFUnit merc = MainScene.StartSector("tac2a_");
		MainScene.Key(KeyCode.C);
		MainScene.Frames(30);
		Assert.Equal(UnitStance.Crouching, merc.Stance);
		Assert.Equal(UnitStance.Crouching, merc.View.ActorController.stance);
		Assert.Null(merc.CurrentCommand);
	}

	/// <summary>In combat: each stance change costs 1 AP; P prones the unit, a second P does nothing, PageUp steps up one stance.</summary>
	[Fact]
	public void CombatStanceChangesCostOneAP()
	{
		JAFUnit merc = MainScene.StartCombat("tac2a_");
		int ap = merc.AP;
		MainScene.Key(KeyCode.P);
		MainScene.Frames(30);
		Assert.Equal(UnitStance.Proning, merc.Stance);
		MainScene.Key(KeyCode.P);
		MainScene.Frames(30);
		Assert.Equal(ap - 1, merc.AP);
		MainScene.Key(KeyCode.PageUp);
		MainScene.Frames(30);
		Assert.Equal(UnitStance.Crouching, merc.Stance);
		Assert.Equal(ap - 2, merc.AP);
		Assert.Null(merc.CurrentCommand);
	}

	/// <summary>A click on a seen enemy fires the equipped rifle once: AP spent, command finished.</summary>
	[Fact]
	public void ClickOnASeenEnemyShootsIt()
	{
		JAFUnit merc = MainScene.StartCombat("tac2a_");
		int ap = merc.AP;
		MainScene.Tile(12, 12);
		MainScene.Frames(300);
		Assert.Equal(ap - 4, merc.AP);
		Assert.Null(merc.CurrentCommand);
	}

	/// <summary>
	/// In combat a move goes round the wall on column 7 (rows 5 to 9) by the A* path, tile by tile, and costs
	/// the path's AP; a wall tile is refused and a click on it leaves the unit where it stands.
	/// </summary>
	[Fact]
	public void CombatMoveGoesRoundTheWallAndSpendsThePathAP()
	{
		JAFUnit merc = MainScene.StartCombat("tac2a_");
		JAFTileModel target = MissionModel.Instance.GetTile(6, 6);
		var path = MoveUnitCommand.CalculatePath(merc, merc.Stance, target);
		Assert.DoesNotContain(path, node => node.Tile.IPos == 7 && node.Tile.JPos >= 5 && node.Tile.JPos <= 9);
		int cost = TXC.InteractionManager.GetCommandAP<MoveUnitCommand>(target, merc.Stance);
		Assert.Equal(path[path.Count - 1].AP, cost);
		Assert.Equal(-1, TXC.InteractionManager.GetCommandAP<MoveUnitCommand>(MissionModel.Instance.GetTile(7, 7), merc.Stance));

		int ap = merc.AP;
		JAFTileModel start = merc.SafeTile;
		MainScene.Tile(7, 7);
		MainScene.Frames(30);
		Assert.Same(start, merc.SafeTile);
		MainScene.Tile(6, 6);
		MainScene.Frames(300);
		Assert.Same(target, merc.SafeTile);
		Assert.Equal(ap - cost, merc.AP);
		Assert.Null(merc.CurrentCommand);
	}

	/// <summary>
	/// The radial menu's burst and auto fire (InteractionManager.PerformCommand, as its buttons call it) with
	/// every shot hitting (the AlwaysHit cheat): a burst costs 1.5 times the rifle's AP and kills, the kill gives
	/// Marksmanship XP and the body keeps the rifle in its pack; auto fire pays 4 AP for the first shot and 2 for each
	/// next, until the target dies.
	/// </summary>
	[Fact]
	public void BurstAndAutoFireKillAndGiveXP()
	{
		JAFUnit merc = MainScene.StartCombat("tac2a_");
		MissionModel.Instance.Cheats.AlwaysHit = true;
		JAFUnit first = MainScene.Enemy(12, 12), second = MainScene.Enemy(13, 11);
		UnitStatsBase stats = merc.GetPlayerUnit().Stats;
		int xp = stats.Experience.CurrentStatsXP(UnitStatsBase.Marksmanship), ap = merc.AP;
		// The stats panel (key I) hides the bar of a skill with no XP yet, and shows it again once XP is gained.
		MainScene.Key(KeyCode.I);
		MainScene.Key(KeyCode.I);

		TXC.InteractionManager.PerformCommand<AttackCommand>(first, AimingMode.Normal, AutoFireMode.Burst, UnitBodyPart.Random, null);
		MainScene.Frames(300);
		MainScene.Key(KeyCode.I);
		Assert.Equal(1f, MarksmanshipBar().alpha);
		MainScene.Key(KeyCode.I);
		Assert.True(first.IsDead());
		Assert.Equal(ap - 6, merc.AP);
		Assert.Equal(xp + UnitStatsExperience.SkillXPPerUse, stats.Experience.CurrentStatsXP(UnitStatsBase.Marksmanship));
		Assert.Contains(first.Container.Objects, item => item.Id == "M16");

		ap = merc.AP;
		int life = second.Life;
		TXC.InteractionManager.PerformCommand<AttackCommand>(second, AimingMode.Normal, AutoFireMode.Auto, UnitBodyPart.Random, null);
		MainScene.Frames(300);
		Assert.True(second.IsDead());
		Assert.InRange(ap - merc.AP, 4, 4 + 2 * 10);
		Assert.Equal(0, (ap - merc.AP) % 2);
		Assert.Null(merc.CurrentCommand);
	}

	/// <summary>
	/// In combat a click on a far body's pack is refused (looting would need a walk); once both enemies are dead
	/// and the turn is ended (combat stops), the same click walks the unit to the body and loots the pack; then the rifle is unequipped
	/// into the backpack and equipped again, free out of combat.
	/// </summary>
	[Fact]
	public void LootAFarBodyOnlyOutOfCombatThenUnequipAndEquip()
	{
		JAFUnit merc = MainScene.StartCombat("tac2a_");
		MissionModel.Instance.Cheats.AlwaysHit = true;
		JAFUnit first = MainScene.Enemy(12, 12), second = MainScene.Enemy(13, 11);
		TXC.InteractionManager.PerformCommand<AttackCommand>(first, AimingMode.Normal, AutoFireMode.Burst, UnitBodyPart.Random, null);
		MainScene.Frames(300);
		int ap = merc.AP;
		MainScene.Tile(12, 12);
		MainScene.Frames(60);
		Assert.Equal(ap, merc.AP);
		var pack = first.Container.Objects.Single();

		TXC.InteractionManager.PerformCommand<AttackCommand>(second, AimingMode.Normal, AutoFireMode.Auto, UnitBodyPart.Random, null);
		MainScene.Frames(300);
		MainScene.Click("_UIRoot/ToolsPanel/ToolsButtons/playerTurn");
		MainScene.Frames(60);
		Assert.False(MissionModel.Instance.IsPhase<CombatPhase>());
		MainScene.Tile(12, 12);
		MainScene.Frames(400);
		Assert.Empty(first.Container.Objects);
		Assert.Contains(pack, merc.Container.Objects);

		JAFWeapon rifle = merc.GetEquippedWeapon();
		TXC.InteractionManager.PerformCommand<InventoryCommand>(InventoryManipulation.Unequip, rifle);
		MainScene.Frames(30);
		Assert.Null(merc.GetEquippedWeapon());
		Assert.Contains(rifle, merc.Container.Objects);
		TXC.InteractionManager.PerformCommand<InventoryCommand>(InventoryManipulation.Equip, rifle);
		MainScene.Frames(30);
		Assert.Same(rifle, merc.GetEquippedWeapon());
	}

	/// <summary>
	/// A burst's damage is all dealt before its shots are shown, so the body flinches at a hit that did not kill
	/// and falls (the actor gives way to the ragdoll) only at the hit that did.
	/// </summary>
	[Fact]
	public void ABurstsTargetFallsOnlyAtTheKillingHit()
	{
		JAFUnit merc = MainScene.StartCombat("tac2a_");
		JAFUnit enemy = (JAFUnit)MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Enemy)[0];
		HitRecord first = new HitRecord(enemy), last = new HitRecord(enemy);
		enemy.Hit(1, merc);
		first.SetHit(1);
		last.SetHit(enemy.Hit(enemy.Life, merc));
		AttackResult result = new AttackResult(merc, merc.GetEquippedWeapon(), enemy);

		enemy.View.HitHandler.ProcessHit(first, result);
		Assert.True(enemy.View.ActorController.enabled);
		enemy.View.HitHandler.ProcessHit(last, result);
		Assert.False(enemy.View.ActorController.enabled);
	}

	/// <summary>The marksmanship bar of the stats panel.</summary>
	static UISprite MarksmanshipBar()
	{
		BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
		object progress = typeof(Stats).GetField("marksmanshipProgress", field).GetValue(TXC.GUIManager.Stats);
		return (UISprite)typeof(Progress).GetField("value1Sprite", field).GetValue(progress);
	}
}

using System;
using System.IO;
using System.Linq;
using Evtelio.JAF.Items;
using EvteLio.JAF.UI;
using EvteLio.Tx;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using GarroTix.NetworkedCombatSystem;
using GarroTix.NetworkedCombatSystem.Model.Phases;
using UnityEngine;
using Xunit;

/// <summary>The tactical HUD on level C14 (radial menu, inventory, hotkeys), used as a player would.</summary>
public class HudTests
{
	const string Radial = "_UIRoot/RadialMenu/";
	const string Inventory = "_UIRoot/AboveGui/InventoryView/";

	/// <summary>
	/// A right click on a seen enemy opens the radial menu's OnEnemy layout; hovering the single-shot button shows its AP and the hit chance;
	/// pressing it fires once (AttackCommand, every shot hitting): 4 AP spent, the target's life drops, the menu closes.
	/// </summary>
	[Fact]
	public void RadialMenuShootsTheRightClickedEnemy()
	{
		JAFUnit merc = MainScene.StartCombat("hud4_");
		MissionModel.Instance.Cheats.AlwaysHit = true;
		JAFUnit enemy = MainScene.Enemy(12, 12);
		int ap = merc.AP, life = enemy.Life;
		MainScene.Mouse(enemy.View.transform.position, 1);
		MainScene.Frames(60);
		Assert.True(MainScene.Find(Radial + "OnEnemy").activeSelf);

		MainScene.Find(Radial + "OnEnemy/shootNormal").SendMessage("OnHover", true);
		Assert.Equal("4 AP", MainScene.Find(Radial + "OnEnemy/shootApLabel").GetComponent<UILabel>().text);
		Assert.EndsWith("%", MainScene.Find(Radial + "OnEnemy/hitChanceLabel").GetComponent<UILabel>().text);
		MainScene.Click(Radial + "OnEnemy/shootNormal");
		MainScene.Frames(300);
		Assert.Equal(ap - 4, merc.AP);
		Assert.True(enemy.Life < life);
		Assert.False(MainScene.Find(Radial + "OnEnemy").activeSelf);
	}

	/// <summary>
	/// A right click on an empty tile opens the OnTile layout; Crawl moves the unit there proned, paying AP;
	/// then Look on a tile east turns the unit toward it without a move or AP.
	/// </summary>
	[Fact]
	public void RadialMenuCrawlsAndLooks()
	{
		JAFUnit merc = MainScene.StartCombat("hud4_");
		JAFTileModel start = merc.SafeTile, target = MissionModel.Instance.GetTile(start.IPos, start.JPos - 1);
		int ap = merc.AP;
		MainScene.Mouse(target.View.GetObjectPosition(), 1);
		MainScene.Frames(60);
		Assert.True(MainScene.Find(Radial + "OnTile").activeSelf);
		MainScene.Click(Radial + "OnTile/crawl");
		MainScene.Frames(300);
		Assert.Same(target, merc.SafeTile);
		Assert.Equal(UnitStance.Proning, merc.Stance);
		Assert.True(merc.AP < ap);

		ap = merc.AP;
		JAFTileModel east = MissionModel.Instance.GetTile(target.IPos + 3, target.JPos);
		MainScene.Mouse(east.View.GetObjectPosition(), 1);
		MainScene.Frames(60);
		MainScene.Click(Radial + "OnTile/look");
		MainScene.Frames(120);
		Vector3 toward = east.View.GetObjectPosition() - merc.View.transform.position;
		Assert.True(Vector3.Angle(merc.View.ActorController.transform.forward, new Vector3(toward.x, 0f, toward.z)) < 10f);
		Assert.Same(target, merc.SafeTile);
		Assert.Equal(ap, merc.AP);
	}

	/// <summary>
	/// The I key opens the inventory; the rifle dragged from the hands slot onto an empty backpack slot is
	/// unequipped (InventoryCommand), an equipped item dropped on that occupied slot stays where it is, and the rifle
	/// dragged from the backpack slot it landed in back onto the hands slot is equipped.
	/// </summary>
	[Fact]
	public void InventoryDragUnequipsAndEquips()
	{
		MainScene.Start(Path.Combine(Path.GetTempPath(), "hud4_" + Guid.NewGuid().ToString("N")));
		MainScene.Frames(90);
		JAFUnit merc = (JAFUnit)MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Player)[0];
		JAFWeapon rifle = merc.GetEquippedWeapon();
		MainScene.Key(KeyCode.I);
		Assert.True(TXC.GUIManager.InventoryView.visible);

		Drag("primary", "Backpack13");
		Assert.Null(merc.GetEquippedWeapon());
		Assert.Contains(rifle, merc.Container.Objects);
		string slot = Enumerable.Range(0, 14).Select(i => "Backpack" + i)
			.Single(name => MainScene.Find(Inventory + name).GetComponent<InventoryButton>().ItemID != ItemID.None
				&& MainScene.Find(Inventory + name).GetComponent<InventoryButton>().JAFUnitItem == rifle);
		// An equipped item dropped on the occupied backpack slot stays equipped, and the rifle stays in its slot.
		var torso = MainScene.Find(Inventory + "torso").GetComponent<InventoryButton>().JAFUnitItem;
		Assert.NotNull(torso);
		Drag("torso", slot);
		Assert.Same(torso, MainScene.Find(Inventory + "torso").GetComponent<InventoryButton>().JAFUnitItem);
		Assert.Same(rifle, MainScene.Find(Inventory + slot).GetComponent<InventoryButton>().JAFUnitItem);
		Assert.DoesNotContain(torso, merc.Container.Objects);
		Drag(slot, "primary");
		Assert.Same(rifle, merc.GetEquippedWeapon());
	}

	/// <summary>An NGUI drag of one inventory slot dropped on another (the hovered object when the drag ends).</summary>
	static void Drag(string from, string to)
	{
		GameObject item = MainScene.Find(Inventory + from);
		item.SendMessage("OnDragStart");
		UICamera.hoveredObject = MainScene.Find(Inventory + to);
		item.SendMessage("OnDragEnd");
		UICamera.hoveredObject = null;
		MainScene.Frames(30);
	}

	/// <summary>
	/// Hotkeys: a Button's KeyCombination (here Return, on the end-turn button, set as the editor sets it) answers
	/// the key's release in the OnGUI pass and runs the button: the turn passes to the enemy; another key does not.
	/// </summary>
	[Fact]
	public void HotkeyEndsTheTurn()
	{
		MainScene.StartCombat("hud4_");
		EvteLio.JAF.UI.Button endTurn = MainScene.Find("_UIRoot/ToolsPanel/ToolsButtons/playerTurn").GetComponent<EvteLio.JAF.UI.Button>();
		endTurn.HotkeyCombo = new KeyCombination { Key = KeyCode.Return };
		MainScene.Key(KeyCode.Backspace);
		Assert.Equal(UnitFaction.Player, TXC.TurnController.GetCurrentPlayer().Faction);
		MainScene.Key(KeyCode.Return);
		Assert.Equal(UnitFaction.Enemy, TXC.TurnController.GetCurrentPlayer().Faction);
	}
}

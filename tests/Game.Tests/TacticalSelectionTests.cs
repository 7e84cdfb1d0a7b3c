using System;
using System.Collections;
using System.IO;
using EvteLio.Tx;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using GarroTix.NetworkedCombatSystem.Model.Phases;
using UnityEngine;
using Xunit;

/// <summary>With a squad of three in C14: unit keys, group move, stance keys, the wheel zoom and edge pan.</summary>
public class TacticalSelectionTests : IDisposable
{
	readonly string saves = Path.Combine(Path.GetTempPath(), "tac3_" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		MainScene.Quit();
		if (Directory.Exists(saves))
			Directory.Delete(saves, true);
	}

	/// <summary>A continued campaign: two mercenaries hired in the Rolodex, then the squad deployed to C14.</summary>
	ArrayList StartWithThree()
	{
		MainScene.Continue(saves);
		TXC.WorldModel.Money = 4300;
		MainScene.Click(MainScene.SquadBox + "/SquadHireMercenary(Clone)");
		MainScene.Click("StrategicLayer/Rolodex/Grid/MercForHire(Clone)#1/Button");
		MainScene.Click("StrategicLayer/Rolodex/MercDescription/HireWithGearButton");
		MainScene.Click(MainScene.SquadBox + "/SquadHireMercenary(Clone)");
		MainScene.Click("StrategicLayer/Rolodex/Grid/MercForHire(Clone)#0/Button");
		MainScene.Click("StrategicLayer/Rolodex/MercDescription/HireWithGearButton");
		MainScene.Click(MainScene.Options + "DeployButton");
		MainScene.Frames(90);
		ArrayList units = MissionModel.Instance.GetAliveUnitsForFaction(UnitFaction.Player);
		Assert.Equal(3, units.Count);
		return units;
	}

	static JAFUnit Current { get { return TXC.TurnController.GetCurrentUnit(); } }

	/// <summary>Keys 3 and 2 pick those squad members; Tab steps to the next (wrapping), Shift+Tab to the previous.</summary>
	[Fact]
	public void NumberKeysAndTabSelectTheSquadsUnits()
	{
		ArrayList units = StartWithThree();
		MainScene.Key(KeyCode.Alpha3);
		Assert.Same(units[2], Current);
		MainScene.Key(KeyCode.Alpha2);
		Assert.Same(units[1], Current);
		MainScene.Key(KeyCode.Tab);
		Assert.Same(units[2], Current);
		MainScene.Key(KeyCode.Tab);
		Assert.Same(units[0], Current);
		PlayerLoop.PressKey(KeyCode.LeftShift);
		MainScene.Key(KeyCode.Tab);
		Assert.Same(units[2], Current);
	}

	/// <summary>Out of combat, Ctrl and a click on a second portrait adds it to the group; a tile click walks both, the nearer one to that tile, the other beside it.</summary>
	[Fact]
	public void CtrlClickedPortraitMovesWithTheCurrentUnit()
	{
		ArrayList units = StartWithThree();
		JAFUnit first = (JAFUnit)units[0], second = (JAFUnit)units[1], third = (JAFUnit)units[2];
		JAFTileModel stays = third.SafeTile;
		PlayerLoop.PressKey(KeyCode.LeftControl);
		MainScene.Frames(1);
		MainScene.Click("_UIRoot/UnitsPanel/" + second.Name);
		Assert.True(second.MultipleSelected);
		Assert.Same(first, Current);

		MainScene.Tile(4, 4);
		MainScene.Frames(300);
		// The unit nearer the tile (the second, on (3, 2); the first stands on (2, 2)) takes it; the other the next free tile.
		Assert.Same(MissionModel.Instance.GetTile(4, 4), second.SafeTile);
		Assert.InRange(Math.Abs(first.SafeTile.IPos - 4) + Math.Abs(first.SafeTile.JPos - 4), 1, 2);
		Assert.Same(stays, third.SafeTile);
		Assert.Null(first.CurrentCommand);
		Assert.Null(second.CurrentCommand);
	}

	/// <summary>In combat: no group; Ctrl and a click on a portrait only selects that unit.</summary>
	[Fact]
	public void InCombatCtrlClickSelectsOnlyThatUnit()
	{
		ArrayList units = StartWithThree();
		JAFUnit second = (JAFUnit)units[1];
		MainScene.Tile(10, 10);
		MainScene.Frames(300);
		Assert.True(MissionModel.Instance.IsPhase<CombatPhase>());
		PlayerLoop.PressKey(KeyCode.LeftControl);
		MainScene.Frames(1);
		MainScene.Click("_UIRoot/UnitsPanel/" + second.Name);
		Assert.False(second.MultipleSelected);
		Assert.Same(second, Current);
	}

	/// <summary>PageDown steps the stance down to prone and stops there.</summary>
	[Fact]
	public void PageDownStepsDownToProne()
	{
		JAFUnit merc = (JAFUnit)StartWithThree()[0];
		MainScene.Key(KeyCode.PageDown);
		MainScene.Frames(30);
		Assert.Equal(UnitStance.Crouching, merc.Stance);
		MainScene.Key(KeyCode.PageDown);
		MainScene.Frames(30);
		Assert.Equal(UnitStance.Proning, merc.Stance);
		MainScene.Key(KeyCode.PageDown);
		MainScene.Frames(30);
		Assert.Equal(UnitStance.Proning, merc.Stance);
		Assert.Null(merc.CurrentCommand);
	}

	/// <summary>The wheel turned up narrows the field of view from 45 toward the settings' minimum of 30.</summary>
	[Fact]
	public void WheelUpZoomsIn()
	{
		MainScene.Start(saves);
		MainScene.Frames(30);
		Assert.Equal(45f, Camera.main.fieldOfView, 3);
		PlayerLoop.Scroll(0.2f);
		MainScene.Frames(1);
		Assert.Equal(42f, Camera.main.fieldOfView, 3);
	}

	/// <summary>The mouse on the screen's left edge pans the camera left, only in full screen.</summary>
	[Fact]
	public void ScreenEdgePansOnlyInFullScreen()
	{
		MainScene.Start(saves);
		MainScene.Frames(30);
		Transform rig = GameObject.Find("CameraRig").transform;
		Vector3 start = rig.position;
		PlayerLoop.SetMouse(new Vector3(0f, Screen.height / 2), -1);
		MainScene.Frames(30);
		Assert.Equal(start, rig.position);
		try
		{
			Screen.fullScreen = true;
			MainScene.Frames(30);
			Assert.True(Vector3.Dot(rig.position - start, Camera.main.transform.right) < -1f);
		}
		finally
		{
			Screen.fullScreen = false;
		}
	}
}

using System.IO;
using Newtonsoft.Json;

namespace GarroTix.Core
{
	/// <summary>
	/// The rule numbers of tactical play read from Data/GameRulesSettings.json. One object, kept as
	/// TXC.GameRulesSettings; files that import TXC statically reach it by the same name.
	/// </summary>
	public class GameRulesSettings
	{
		public CombatSettings Combat = new CombatSettings();
		public DialogSettings Dialog = new DialogSettings();
		public InventorySettings Inventory = new InventorySettings();
		public DayNightSettings DayNight = new DayNightSettings();

		/// <summary>
		/// Hit chance penalties and bonuses (percent points), fire mode AP multipliers, critical
		/// hits and leg hit effects.
		/// </summary>
		public class CombatSettings
		{
			public int CoverPenaltyFull;
			public int CoverPenaltyHalf;
			public int EnemyStancePenaltyCrouch;
			public int EnemyStancePenaltyProne;
			public int AttackerWoundedPenalty;
			public int HeadshotAccuracyPenalty;
			public int LegshotAccuracyPenalty;
			public int BurstShotAccuracyPenalty1;
			public int BurstShotAccuracyPenalty2;
			public int MaxAutoShotAccuracyPenalty;
			public int AutoShotAccuracyPenaltyPerNextShot;
			public int AttackerStanceBonusCrouch;
			public int AttackerStanceBonusProne;
			public int SustainedFireBonus;
			public int AimingAccuracyBonus;
			public int BurstFireShotsCount;
			public float BurstShotAPMultiplier;
			public float AutoShotAPMultiplierForRequiredAP;
			public float AutoShotAPMultiplierPerNextShot;
			public float CriticalHitChance;
			public float CriticalHitDamageMultiplier;
			public float CriticalHeadshotHitChance;
			public float CriticalHeadshotHitDamageMultiplier;
			public float LegsHitAPPenaltyFactor;
			public float ChanceToSpawnFliesOnDeath;
		}

		/// <summary>
		/// How close a unit must be to an NPC to talk.
		/// </summary>
		public class DialogSettings
		{
			public int MinimumDistanceToStartDialog;
		}

		/// <summary>
		/// AP costs of inventory actions and the ranges for giving and looting.
		/// </summary>
		public class InventorySettings
		{
			public int APCostEquip;
			public int APCostUnequip;
			public int APCostTake;
			public int APCostGive;
			public int APCostAutoLoot;
			public int GiveItemRange;
			public int AutoLootRange;
		}

		/// <summary>
		/// Hours at which each part of the day starts and the line of sight factor for each part.
		/// </summary>
		public class DayNightSettings
		{
			public int StartHourDawn;
			public int StartHourDay;
			public int StartHourDusk;
			public int StartHourNight;
			public float LOSNerfDawn;
			public float LOSNerfDay;
			public float LOSNerfDusk;
			public float LOSNerfNight;
		}

		public static GameRulesSettings Load(string path)
		{
			return JsonConvert.DeserializeObject<GameRulesSettings>(File.ReadAllText(path));
		}
	}
}

/*
 * A weapon item that caches its kit's stats, derives hit chance, damage and AP cost from them and
 * from the combat rule settings, and resolves one shot in Activate. Activate measures the tile
 * distance to the target and rolls the hit chance. It then asks the raycast manager for hit
 * records, and applies armor reduction, a critical roll, damage and a leg-hit AP penalty to each
 * unit record. Each shot sets the attacker's SustainedEnemy to the target, which feeds the
 * sustained-fire bonus of the next GetHitChance call. The stat cache is not serialized, so it is
 * rebuilt on first access after construction or deserialization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using EvteLio.Tx.Commands;
using EvteLio.Tx.Combat;
using EvteLio.Tx.Entities;
using EvteLio.Tx.Entities.Grid;
using EvteLio.Tx.Entities.Units;
using EvteLio.Tx.LOS;
using static EvteLio.Tx.TXC;
using static EvteLio.Tx.TXI;
using UnityEngine;

namespace Evtelio.JAF.Items
{
    [System.Serializable]
    public class JAFWeapon : JAFUnitItem, ISerializable
    {
        /// <summary>
        /// On deserialization, statsLoaded and the cached stat fields are NonSerialized, so they
        /// start at false and 0 and EnsureStats reloads them on first property access.
        /// </summary>
        protected JAFWeapon(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public JAFWeapon(ItemKit kit) : base(kit) { }

        protected int loadedAmmo = 0;

        /// <summary>
        /// Once this is true, EnsureStats never reads the kit again, so the cached values stay as
        /// they were at first access for the object's lifetime.
        /// </summary>
        [System.NonSerialized]
        protected bool statsLoaded;

        /// <summary>
        /// These are valid only while statsLoaded is true, and are read through the properties
        /// below, each of which calls EnsureStats first.
        /// </summary>
        [System.NonSerialized]
        protected int _ap, _effectiveRange, _baseAccuracy, _mobility, _muzzleVelocity, _damage, _damageFalloff;

        public override int ApCost
        {
            get
            {
                EnsureStats();
                return _ap;
            }
        }

        /// <summary>
        /// ApCost in the same scaled units that ApplyHitEffects uses for IapPenaltyForTurn, which
        /// multiplies by the same JAFUnit.iapFactor.
        /// </summary>
        public int IAPCost
        {
            get
            {
                return ApCost * JAFUnit.iapFactor;
            }
        }

        public int EffectiveRange
        {
            get
            {
                EnsureStats();
                return _effectiveRange;
            }
        }

        public int Mobility
        {
            get
            {
                EnsureStats();
                return _mobility;
            }
        }

        public int BaseAccuracy
        {
            get
            {
                EnsureStats();
                return _baseAccuracy;
            }
        }

        public int MuzzleVelocity
        {
            get
            {
                EnsureStats();
                return _muzzleVelocity;
            }
        }

        public int Damage
        {
            get
            {
                EnsureStats();
                return _damage;
            }
        }

        public int DamageFalloff
        {
            get
            {
                EnsureStats();
                return _damageFalloff;
            }
        }

        /// <summary>
        /// Loads all seven stats in one pass. The (int) casts unbox the object returned by
        /// GetModifiedValue, so the kit must hand back boxed int values; any other boxed type
        /// throws InvalidCastException.
        /// </summary>
        protected void EnsureStats()
        {
            if (statsLoaded) 
            {
                return;
            }

            _ap = (int)GetModifiedValue(ItemKitStatsBase.AP);
            _effectiveRange = (int)GetModifiedValue(ItemKitStatsBase.EffectiveRange);
            _baseAccuracy = (int)GetModifiedValue(ItemKitStatsBase.BaseAccuracy);
            _mobility = (int)GetModifiedValue(ItemKitStatsBase.Mobility);
            _muzzleVelocity = (int)GetModifiedValue(ItemKitStatsBase.MuzzleVelocity);
            _damage = (int)GetModifiedValue(ItemKitStatsBase.Damage);
            _damageFalloff = (int)GetModifiedValue(ItemKitStatsBase.DamageFalloff);

            statsLoaded = true;
        }

        /// <summary>
        /// Returns the kit's base value for the stat as it is; no modifier is applied at this
        /// point.
        /// </summary>
        private object GetModifiedValue(string statName)
        {
            ItemKit kit = Kit;
            var value = kit.GetBaseValue(statName);
            return value;
        }

        /// <summary>
        /// No values are set up here, because stats are loaded lazily by EnsureStats.
        /// </summary>
        public override void InitValues ()
        {
            
        }

        /// <summary>
        /// Uses the kit's short name if it is set. Otherwise it builds two letters from Id: the
        /// first character plus the first uppercase character after it, or else the second
        /// character. For example, "assaultRifle" gives "AR" and "pistol" gives "PI". An empty Id
        /// returns an empty string. A one-character Id with no short name throws on Id[1].
        /// </summary>
        public string GetShortName()
        {
            string shortName = Kit.ShortName;
            if (!string.IsNullOrEmpty(shortName))
            {
                return shortName;
            }

            string result = string.Empty;

            for (int i = 0; i < Id.Length; i++)
            {
                if (i == 0)
                {
                    result += Id[i];
                    continue;
                }
                
                if (char.IsUpper(Id[i]))
                {
                    result += Id[i];
                }

                // This stops after the first uppercase letter, so "heavyMachineGun" gives "HM" and
                // not three letters.
                if (result.Length == 2)
                {
                    break;
                }   
            }

            // This fallback runs when no uppercase letter followed the first character.
            if (result.Length == 1)
            {
                result += Id[1];
            }

            return result.ToUpper();
        }

        public void DumpStats()
        {

        }

        public virtual bool CanAttackFreeTiles()
        {
            return false;
        }

        public virtual bool CanShoot()
        {
            return true;
        }

        /// <summary>
        /// Resolves one shot. It rolls the hit, raycasts along the path, then applies damage to
        /// every unit record returned, not only the aimed target. The result records hit or miss,
        /// the fly and path points, each hit record and any XP gained.
        /// </summary>
        public AttackResult Activate(JAFUnit target, AimingMode mode, AutoFireMode autoFire, int autoFireNumber, UnitBodyPart bodyPart)
        {
            JAFUnit attacker = GetUnit();

            IControlAttackResult result = CreateAttackResult(attacker, target);
            // This is the tile distance, and the same value drives both accuracy falloff in
            // GetHitChance and damage falloff in GetHitDamage.
            int range = attacker.SafeTile.Distance(target.SafeTile);
            
            int hitChance = GetHitChance(target, bodyPart, range, mode, autoFire, autoFireNumber);
            bool hit = RollChance(hitChance);

            //Cheats
            if (MissionModel.Instance.Cheats.AlwaysHit && attacker.Faction == UnitFaction.Allied)
            {
                hit = true;
            }
            if (MissionModel.Instance.Cheats.EnemiesBlind && attacker.Faction == UnitFaction.Enemy)
            {
                hit = false;
            }

            // Damage is computed once from range, before the per-record armor and critical
            // adjustments.
            int hitDamage = GetHitDamage(range);

            List<HitRecord> hitRecords;
            Vector3 flyTo;
            Vector3 pathTo;

            // Both raycast calls fill hitRecords, flyTo and pathTo. A miss can still return
            // records, and unit records among them take damage the same way as in a hit.
            if (hit)
            {
                ShotRaycastManager.Instance.CastUnitHit(GetUnit(), this, target, bodyPart, out hitRecords, out flyTo, out pathTo);
            }
            else
            {
                ShotRaycastManager.Instance.CastUnitMiss(GetUnit(), this, target, out hitRecords, out flyTo, out pathTo);
            }


            // Invariant: a successful roll must yield at least one record, otherwise the shot
            // could not be applied to anyone.
            if (hit && hitRecords.Count == 0)
            {
                throw new Exception("Fatal. Hit targets count cannot be 0 when hit");
            }

            if (!hit)
            {
                result.SetMissed(flyTo, pathTo);
            }
            else
            {
                result.SetTargetHit(flyTo, pathTo);
            }

            // This is set before damage is applied. The next shot at the same target with
            // autoFireNumber 0 then gets SustainedFireBonus in GetHitChance.
            attacker.SustainedEnemy = target;
      
            foreach (var record in hitRecords)
            {
                if (record.HitType == HitType.Unit)
                {
                    // Armor is a percentage cut. With applied damage 30 and defence 20, the result
                    // is 30 - round(6) = 24. A defence above 100 would go negative, so it is
                    // clamped to 0 below.
                    int expectedDamage = record.Target.GetAppliedDamage(hitDamage);
                    expectedDamage -= Mathf.RoundToInt((expectedDamage * GetArmorDamagePenalty(record) / 100f));
                    if (expectedDamage < 0)
                    {
                        expectedDamage = 0;
                    }

                    // The critical roll uses the aimed bodyPart, while the armor lookup above uses
                    // the body part of the collider that was actually hit.
                    expectedDamage = CheckCriticalHit(expectedDamage, bodyPart);

                    //Cheats
                    if (MissionModel.Instance.Cheats.OneShotKill && attacker.Faction == UnitFaction.Allied)
                    {
                        // OneShotKill sets damage to the target's remaining Life, ignoring armor
                        // and criticals.
                        expectedDamage = record.Target.Life;
                    }
                    
                    // Zero-damage records skip Hit() but are still marked and added to the result.
                    if (expectedDamage > 0)
                    {
                        record.Target.Hit(expectedDamage, attacker);
                    }

                    // Marksmanship XP is awarded only to allied attackers, and only when this
                    // record's target is dead after the hit.
                    if (record.Target.IsDead())   
                    {
                        if (attacker.Faction == UnitFaction.Allied)
                        {
                            UnitStatsBase attackerStats = attacker.GetPlayerUnit().Stats;
                            int skillXP = attackerStats.Experience.AddSkillXP(UnitStatsBase.Marksmanship, attackerStats);
                            result.AddAttackerXP(skillXP);
                        }
                    }
                    else
                    {
                        // The leg AP penalty is applied only to targets that survive the hit.
                        ApplyHitEffects(record.Target, bodyPart, expectedDamage);
                    }
                    
                    // The record stores the final damage after armor, clamping, critical and cheat
                    // adjustments.
                    record.SetHit(expectedDamage);
                }

                result.AddHitRecord(record);
            }

            // CreateAttackResult always constructs an AttackResult, so this cast does not yield
            // null.
            return result as AttackResult;
        }

        /// <summary>
        /// Lists the tiles of living enemy units that are not free, are visible by the enemy, and
        /// have line of sight from this weapon's unit. Each qualifying unit adds its SafeTile once.
        /// </summary>
        public override ArrayList GetAvailableTiles()
        {
            ArrayList tiles = new ArrayList();
            JAFUnit unit = GetUnit();

            var enemyUnits = MissionModel.Instance.GetAliveUnitsForFaction(unit.GetEnemyFaction());
            foreach (JAFUnit targetUnit in enemyUnits)
            {
                if (targetUnit.IsFree())
                {
                    continue;
                }

                if (!targetUnit.IsVisibleByEnemy())
                {
                    continue;
                }

                if (!LOSHelper.Instance.CheckLOS(unit, targetUnit))
                {
                    continue;
                }

                JAFTileModel tile = targetUnit.SafeTile;
                tiles.Add(tile);
            }

            return tiles;
        }

        /// <summary>
        /// The hit chance is (Marksmanship + Level) × (weapon accuracy + modifiers) / 100, rounded.
        /// For example, skill 60, level 5, accuracy 70 and modifier -10 give 65 × 60 / 100 = 39.
        /// Only the lower bound is clamped, to 0, so the result can exceed 100 when the factors are
        /// large.
        /// </summary>
        public int GetHitChance(
            JAFUnit target, 
            UnitBodyPart bodyPart, 
            int range, 
            AimingMode mode, 
            AutoFireMode autoFireMode, 
            int autoFireNumber)
        {
            int weaponAccuracy = GetWeaponAccuracy(range, mode);

            JAFUnit attacker = GetUnit();
            PlayerUnit attackerPlayerUnit = attacker.GetPlayerUnit();

            int attackerSkill = attackerPlayerUnit.GetBaseStatValue(UnitStatsBase.Marksmanship);
            int attackerLevel = attackerPlayerUnit.Level;

            int coverPenalty = GetCoverPenalty(attacker, target);
            int stancePenalty = GetStancePenalty(target);
            int attackerWoundedPenalty = GetAttackerWoundedPenalty();
            int bodyPartPenalty = GetBodyPartPenalty(bodyPart);
            int autoFirePenalty = GetAutoFirePenalty(autoFireMode, autoFireNumber);

            int attackersStanceBonus = GetStanceBonus();
            // The sustained-fire bonus counts only for a single shot or the first shot of a
            // sequence, since autoFireNumber is 0 only then.
            int sustainedFireBonus = autoFireNumber == 0 ? GetSustainedFireBonus(target) : 0;

            int modifier = -coverPenalty - stancePenalty - attackerWoundedPenalty - bodyPartPenalty - autoFirePenalty + attackersStanceBonus + sustainedFireBonus;
            int hitChance = Mathf.RoundToInt((attackerSkill + attackerLevel) * (weaponAccuracy + modifier) / 100f);

            if (hitChance < 0)
            {
                hitChance = 0;
            }

            return hitChance;
        }

        /// <summary>
        /// Runs two cover checks with arguments 1 and 0. If both are blocked, the full cover
        /// penalty applies. If only one is blocked, the half penalty applies.
        /// </summary>
        public int GetCoverPenalty(JAFUnit attacker, JAFUnit target)
        {
            bool partialCover = !CoverHelper.Instance.CheckCoverUblocked(attacker, target, 1);
            bool fullCover = !CoverHelper.Instance.CheckCoverUblocked(attacker, target, 0);

            if (fullCover && partialCover)
            {
                return GameRulesSettings.Combat.CoverPenaltyFull;
            }

            if (fullCover || partialCover)
            {
                return GameRulesSettings.Combat.CoverPenaltyHalf;
            }

            return 0;
        }

        public int GetStancePenalty(JAFUnit target)
        {
            if (target.Stance == UnitStance.Crouching)
            {
                return GameRulesSettings.Combat.EnemyStancePenaltyCrouch;
            }

            if (target.Stance == UnitStance.Proning)
            {
                return GameRulesSettings.Combat.EnemyStancePenaltyProne;
            }

            return 0;
        }

        public int GetAttackerWoundedPenalty()
        {
            JAFUnit attacker = GetUnit();
            if (attacker.Life < attacker.MaxHealth)
            {
                return GameRulesSettings.Combat.AttackerWoundedPenalty;
            }

            return 0;
        }

        public int GetBodyPartPenalty(UnitBodyPart bodyPart)
        {
            if (bodyPart == UnitBodyPart.Head)
            {
                return GameRulesSettings.Combat.HeadshotAccuracyPenalty;
            }

            if (bodyPart == UnitBodyPart.Legs)
            {
                return GameRulesSettings.Combat.LegshotAccuracyPenalty;
            }

            return 0;
        }

        /// <summary>
        /// For Burst, shot 0 has no penalty, shot 1 uses penalty 1 and every later shot uses
        /// penalty 2. For Auto, the penalty grows linearly with the shot index up to a cap. With 5
        /// per shot and a cap of 12, shot 3 gives min(12, 15) = 12.
        /// </summary>
        public int GetAutoFirePenalty(AutoFireMode fireMode, int number)
        {
            if (fireMode == AutoFireMode.Burst)
            {
                if (number == 0)
                {
                    return 0;
                }

                if (number == 1)
                {
                    return GameRulesSettings.Combat.BurstShotAccuracyPenalty1;
                }

                return GameRulesSettings.Combat.BurstShotAccuracyPenalty2;
            }

            if (fireMode == AutoFireMode.Auto)
            {
                if (number == 0)
                {
                    return 0;
                }

                int penalty = Math.Min(GameRulesSettings.Combat.MaxAutoShotAccuracyPenalty,
                    GameRulesSettings.Combat.AutoShotAccuracyPenaltyPerNextShot * number);

                return penalty;
            }

            return 0;
        }

        public int GetStanceBonus()
        {
            JAFUnit attacker = GetUnit();
            if (attacker.Stance == UnitStance.Crouching)
            {
                return GameRulesSettings.Combat.AttackerStanceBonusCrouch;
            }

            if (attacker.Stance == UnitStance.Proning)
            {
                return GameRulesSettings.Combat.AttackerStanceBonusProne;
            }

            return 0;
        }

        public int GetSustainedFireBonus(JAFUnit target)
        {
            JAFUnit attacker = GetUnit();
            if (attacker.SustainedEnemy == target)
            {
                return GameRulesSettings.Combat.SustainedFireBonus;
            }

            return 0;
        }

        /// <summary>
        /// Accuracy falls quadratically with distance from the effective range. Beyond that range
        /// the square is divided by MuzzleVelocity, and within it by Mobility. For example,
        /// EffectiveRange 10, range 14, BaseAccuracy 80 and MuzzleVelocity 8 give 80 - 16 / 8 = 78.
        /// At exactly the effective range there is no penalty. The aiming bonus is added before the
        /// result is clamped to 0..100.
        /// </summary>
        public int GetWeaponAccuracy(int range, AimingMode mode)
        {
            int distanceDiff = range - EffectiveRange;

            int currentAccuracy = 0;
            if (distanceDiff > 0)
            {
                currentAccuracy = Mathf.RoundToInt(BaseAccuracy - distanceDiff * distanceDiff / (float)MuzzleVelocity);
            }
            else
            {
                currentAccuracy = Mathf.RoundToInt(BaseAccuracy - distanceDiff * distanceDiff / (float)Mobility);
            }

            currentAccuracy += GetAimingAccuracy(mode);

            if (currentAccuracy > 100)
            {
                currentAccuracy = 100;
            }

            if (currentAccuracy < 0)
            {
                currentAccuracy = 0;
            }

            return currentAccuracy;
        }

        /// <summary>
        /// The bonus scales linearly with the enum's integer value, so a mode whose value is 0 adds
        /// nothing.
        /// </summary>
        private int GetAimingAccuracy(AimingMode mode)
        {
            return GameRulesSettings.Combat.AimingAccuracyBonus * (int)mode;
        }

        /// <summary>
        /// Damage drops only beyond the effective range. For example, Damage 30, 4 tiles past the
        /// range and DamageFalloff 2 give 30 - 16 / 2 = 22. The result is clamped at 0.
        /// </summary>
        public int GetHitDamage(int range)
        {
            int distanceDiff = range - EffectiveRange;

            int hitDamage = 0;
            if (distanceDiff > 0)
            {
                hitDamage = Mathf.RoundToInt(Damage - distanceDiff * distanceDiff / (float)DamageFalloff);
            }
            else
            {
                hitDamage = Damage;
            }

            if (hitDamage < 0)
            {
                hitDamage = 0;
            }

            return hitDamage;
        }

        /// <summary>
        /// For a single shot, each aiming step adds half ApCost using integer math after
        /// multiplication. With ApCost 5 and mode 1, that is 5 + 5 / 2 = 7. Burst and Auto scale
        /// ApCost by their multipliers and round. An unhandled mode logs an error and costs 0.
        /// </summary>
        public int GetAPCost(AimingMode mode, AutoFireMode autoFireMode)
        {
            if (autoFireMode == AutoFireMode.None)
            {
                return ApCost + (int)mode * ApCost / 2;
            }

            if (autoFireMode == AutoFireMode.Burst)
            {
                return Mathf.RoundToInt(ApCost * GameRulesSettings.Combat.BurstShotAPMultiplier);
            }

            if (autoFireMode == AutoFireMode.Auto)
            {
                return Mathf.RoundToInt(ApCost * GameRulesSettings.Combat.AutoShotAPMultiplierForRequiredAP);
            }
            Debug.LogError("Unhandled AutoFireMode: " + autoFireMode);
            return 0;
        }

        /// <summary>
        /// Shot 0 of an auto sequence costs the full ApCost, and every later shot costs ApCost
        /// scaled by the per-shot multiplier.
        /// </summary>
        public int GetAutoFireAP(int i)
        {
            if (i == 0)
            {
                return ApCost;
            }

            return Mathf.RoundToInt(ApCost * GameRulesSettings.Combat.AutoShotAPMultiplierPerNextShot);
        }

        /// <summary>
        /// Unlike the cached stats, this reads the kit on every call. The mode is supported only
        /// when the value is exactly 1.
        /// </summary>
        public bool SupportsBurstFire()
        {
            return (int) GetModifiedValue(ItemKitStatsBase.BurstFire) == 1;
        }

        public bool SupportsAutoFire()
        {
            return (int) GetModifiedValue(ItemKitStatsBase.AutoFire) == 1;
        }

        private IControlAttackResult CreateAttackResult(JAFUnit attacker, JAFUnit target)
        {
            IControlAttackResult result = new AttackResult(attacker, this, target);

            return result;
        }

        /// <summary>
        /// A chance of 0 is raised to 1, so a zero hit chance is rolled like a chance of 1. This
        /// roll uses the TXI random source, while the critical roll uses UnityEngine.Random.
        /// </summary>
        private bool RollChance (int chance)
        {
            if (chance == 0)
            {
                chance = 1;
            }

            int rnd = EvteLio.Tx.TXI.Random.Next(100);
            return rnd < chance;
        }

        /// <summary>
        /// Headshots replace both the critical chance and the multiplier. A critical multiplies the
        /// damage and rounds, so 24 with a multiplier of 1.5 becomes 36.
        /// </summary>
        private int CheckCriticalHit(int damage, UnitBodyPart bodyPart)
        {
            int resultHit = damage;
            float criticalChance = GameRulesSettings.Combat.CriticalHitChance;
            float hitFactor = GameRulesSettings.Combat.CriticalHitDamageMultiplier;

            if (bodyPart == UnitBodyPart.Head)
            {
                criticalChance = GameRulesSettings.Combat.CriticalHeadshotHitChance;
                hitFactor = GameRulesSettings.Combat.CriticalHeadshotHitDamageMultiplier;
            }

            bool isCritical = UnityEngine.Random.value < criticalChance;

            if (isCritical)
            {
                resultHit = Mathf.RoundToInt((float)resultHit * hitFactor);
            }

            return resultHit;
        }

        /// <summary>
        /// A legs hit sets, and does not add to, the target's per-turn penalty: round(damage ×
        /// factor) scaled by iapFactor. For example, damage 10 with factor 0.2 gives 2 × iapFactor.
        /// </summary>
        private void ApplyHitEffects(JAFUnit target, UnitBodyPart bodyPart, int damage)
        {
            if (bodyPart == UnitBodyPart.Legs)
            {
                int iapPenalty = (Mathf.RoundToInt((float)damage * GameRulesSettings.Combat.LegsHitAPPenaltyFactor)) * JAFUnit.iapFactor;
                target.IapPenaltyForTurn = iapPenalty;
            }
        }

        /// <summary>
        /// Takes the body part from the hit collider when raycast info is present, and otherwise
        /// falls back to the torso, as it does for Random and None. The head sums Head and Face
        /// armor, and any other part gets no armor.
        /// </summary>
        private int GetArmorDamagePenalty(HitRecord hitRecord)
        {
            UnitBodyPart bodyPart = UnitBodyPart.Torso;
            if (hitRecord.RaycastInfoSet)
            {
                bodyPart = hitRecord.Target.View.HitHandler.GetBodyPartFromCollider(hitRecord.HitInfo.collider);
            }

            if (bodyPart == UnitBodyPart.Random || bodyPart == UnitBodyPart.None)
            {
                bodyPart = UnitBodyPart.Torso;
            }
            
            if (bodyPart == UnitBodyPart.Torso)
            {
                return GetArmorDefence(hitRecord.Target, EquipmentClass.Torso);
            }
            
            if (bodyPart == UnitBodyPart.Legs)
            {
                return GetArmorDefence(hitRecord.Target, EquipmentClass.Legs);
            }

            if (bodyPart == UnitBodyPart.Head)
            {
                return GetArmorDefence(hitRecord.Target, EquipmentClass.Head) + GetArmorDefence(hitRecord.Target, EquipmentClass.Face);
            }

            return 0;
        }

        /// <summary>
        /// Only an equipped item whose kit type is Armor counts. Its Defence stat is unboxed to
        /// int, so it must be stored as a boxed int.
        /// </summary>
        private int GetArmorDefence(JAFUnit unit, EquipmentClass equipmentClass)
        {
            JAFUnitItem item = unit.GetEquippedItem<JAFUnitItem>(equipmentClass);
            if (item == null)
            {
                return 0;
            }

            if (item.Kit.Type != ItemType.Armor)
            {
                return 0;
            }

            int defence = (int) item.Kit.Stats.GetValue(ItemKitStatsBase.Defence);
            Debug.LW("Returning armor defence for " + equipmentClass + " of " + defence);
            return defence;
        }
    }
}

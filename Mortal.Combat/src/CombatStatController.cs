/*
 * Holds one combatant's numbers for a duel. Base values come from a CombatStat asset, and SetStat
 * wraps them in CombatStatItem objects that buffs change by adding and removing keyed modifiers.
 * Derived properties turn those items into clamped rates, multipliers, flags and caps for other
 * combat code to read. ModifyHealth, ModifyStamina and the poison and paralysis methods write
 * current values back into the asset, with clamping. Awake runs Init, which writes to the
 * serialized asset, then builds the talk pool from the serialized dialog set; SetStat must run
 * before any property backed by an item it creates is read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Combat
{
    public class CombatStatController : MonoBehaviour
    {
        /// <summary>
        /// Shared asset whose current health, stamina, poison and paralysis values are edited in
        /// place. Init writes to it during Awake, so it must be assigned in the Inspector; SetStat
        /// replaces it later.
        /// </summary>
        [SerializeField] private CombatStat _statData;
        /// <summary>
        /// Source of every dialog key array; CreateTalking reads it during Awake, so it must be set
        /// before the object wakes.
        /// </summary>
        [SerializeField] private CombatTalkingDialog _talkingDialog;
        [SerializeField] private bool _debug;
        /// <summary>
        /// Talk pool built by CreateTalking: the normal lines plus good or bad lines, chosen by
        /// Karma.
        /// </summary>
        private List<string> _currentTalking;
        public CombatStat Data => _statData;

        /// <summary>
        /// Name, title and legend are looked up through localization on every read, so they follow
        /// the current locale.
        /// </summary>
        public string CharacterName { get { return LocalizationManager.Instance.LocaleResolver.GetString(Data.GetNameKey()); } }
        public string CharacterTitle { get { return LocalizationManager.Instance.LocaleResolver.GetString(Data.GetTitleKey()); } }
        public string CharacterLegend { get { return LocalizationManager.Instance.LocaleResolver.GetString(Data.GetLegendKey()); } }
        public int MaxHealthValue => MaxHealth.FinalValue;
        public CombatStatItem MaxHealth { get; set; }
        public CombatStatItem MaxStamina { get; set; }
        public CombatStatItem Strength { get; set; }
        public CombatStatItem Stamina { get; set; }
        public int CurrentStamina => _statData.CurrentStamina;
        public CombatStatItem Dexterity { get; set; }
        public int Disposition => _statData.Disposition;
        public CombatStatItem Talking { get; set; }
        public CombatStatItem Fate { get; set; }
        public CombatStatItem Defence { get; set; }
        public int Training => _statData.Training;
        public CombatStatItem WeaponPoisonValue { get; set; }
        public CombatStatItem WeaponParalyzedValue { get; set; }
        public CombatStatItem WeaponHitValue { get; set; }
        public CombatStatItem WeaponDamageAddition { get; set; }

        public CombatStatItem Sword { get; set; }
        public CombatStatItem Fist { get; set; }
        public CombatStatItem MartialWeapon { get; set; }
        public int CurrentHealth => _statData.CurrentHealth;
        public CombatStatItem MinHealth { get; set; }
        /// <summary>
        /// Health floor used by ModifyHealth and IsMinHealth: the largest value among MinHealth's
        /// modifiers, or 0 when there are none. The item's base value is not consulted. With
        /// modifiers of 10 and 30 the floor is 30.
        /// </summary>
        private int CurrentMinHealth
        {
            get
            {
                var m = MinHealth.ModifyList
                        .OrderByDescending(x => x.Value)
                        .FirstOrDefault();

                return m == null ? 0 : m.Value;
            }
        }
        public CombatStatItem HitValue { get; set; }
        /// <summary>
        /// Hit value is a percentage turned into a 0 to 1 chance, so 120 gives 1 and -10 gives 0.
        /// </summary>
        public float HitRate => Mathf.Clamp01(HitValue.FinalValue / 100f);

        public CombatStatItem AdditionAngryValue { get; set; }
        public CombatStatItem TalkDamageAddition { get; set; }
        public CombatStatItem ActionFailure { get; set; }
        public float ActionFailureRate => Mathf.Clamp01(ActionFailure.FinalValue / 100f);
        public CombatStatItem WeaponDiceAddition { get; set; }
        public CombatStatItem AttackDiceAddition { get; set; }

        /// <summary>
        /// CanAction holds while the count is zero or above, so an effect must push the count
        /// negative to stop actions. Invincible and the Block flags below need a count above zero.
        /// </summary>
        public bool CanAction => CanActionCount.FinalValue >= 0;
        public CombatStatItem CanActionCount { get; set; }
        public bool Invincible => InvincibleCount.FinalValue > 0;
        public CombatStatItem InvincibleCount { get; set; }
        public bool BlockTalk => BlockTalkCount.FinalValue > 0;
        public CombatStatItem BlockTalkCount { get; set; }
        public bool BlockAttack => BlockAttackCount.FinalValue > 0;
        public CombatStatItem BlockAttackCount { get; set; }
        public bool BlockWeapon => BlockWeaponCount.FinalValue > 0;
        public CombatStatItem BlockWeaponCount { get; set; }
        public bool BlockUltimate => BlockUltimateCount.FinalValue > 0;
        public CombatStatItem BlockUltimateCount { get; set; }
        public bool BlockDefence => BlockDefenceCount.FinalValue > 0;
        public CombatStatItem BlockDefenceCount { get; set; }
        /// <summary>
        /// These are plain int counters. After Init sets both to 0, stamina restoring is on,
        /// because it needs zero or above. Health loss on stamina cost is off, because it needs a
        /// value below zero.
        /// </summary>
        public bool CanRestoreStamina => CanRestoreStaminaCount >= 0;
        public int CanRestoreStaminaCount { get; set; }
        public bool ReduceHealthWhenCostStamina => ReduceHealthWhenCostStaminaCount < 0;
        public int ReduceHealthWhenCostStaminaCount { get; set; }
        public float ReduceHealthRateWhenCostStamina { get; set; }
        public bool LockUltimateCheck => LockUltimateCheckCount > 0;
        public int LockUltimateCheckCount { get; set; }
        public bool IgnoreTalkDebuff => IgnoreTalkDebuffCount > 0;
        public int IgnoreTalkDebuffCount { get; set; }
        public bool IgnoreDamageAbsorb => IgnoreDamageAbsorbCount > 0;
        public int IgnoreDamageAbsorbCount { get; set; }
        public System.Func<string> SequentialTalkProvider { get; set; } 

        public CombatCrazyMode CrazyMode { get; set; }
        public CombatAddDice AddDice { get; set; }
        public CombatStatItem MeleeAttackDamageAddition { get; set; }
        /// <summary>
        /// The addition is a percentage read as a multiplier clamped to -1..1, so 150 gives 1 and
        /// -30 gives -0.3.
        /// </summary>
        public float MeleeAttackDamageMultiplier => Mathf.Clamp(MeleeAttackDamageAddition.FinalValue / 100f, -1, 1);
        public CombatStatItem UltimateAttackDamageAddition { get; set; }
        public float UltimateAttackDamageMultiplier => Mathf.Clamp(UltimateAttackDamageAddition.FinalValue / 100f, -1, 1);
        public CombatStatItem AttackDamageAddition { get; set; }
        [System.Obsolete("此數值設計不適用")]
        public float AttackDamageMultiplier => AttackDamageAddition.FinalValue / 100f;
        /// <summary>
        /// The buff weight and the debuff multiplier come straight from the item's own helpers.
        /// </summary>
        public float AttackDamageBuffWeight => AttackDamageAddition.GetBuffWeight();
        public float AttackDamageDebuffMultiplier => AttackDamageAddition.GetDebuffMultiplier();
        public CombatStatItem AttackParryAddition { get; set; }
        /// <summary>
        /// The item holds whole percentages and the asset's field holds a fraction, so 10 on the
        /// item plus 0.05 from the asset gives 0.15. None of these three rates is clamped.
        /// </summary>
        public float AttackParryRate => AttackParryAddition.FinalValue / 100f + Data.AttackParryAddition;
        public CombatStatItem BlockDodgeAddition { get; set; }
        public float BlockDodgeRate => BlockDodgeAddition.FinalValue / 100f + Data.BlockDodgeAddition;
        public CombatStatItem BlockParryAddition { get; set; }
        public float BlockParryRate => BlockParryAddition.FinalValue / 100f + Data.BlockParryAddition;
        public CombatStatItem DamagedAddition { get; set; }
        /// <summary>
        /// Extra damage taken, as a fraction. The base percentage plus the item's buff weight forms
        /// the increase. Each negative modifier scales it down by its own percentage, floored at
        /// -100 so a factor never goes below 0. The product is clamped to 0..MaxDamagedMultiplier
        /// and then 1 is taken off, so the result lies between -1 and 3. Example: base 0, a buff
        /// weight of 0.5 and one modifier of -20 give 1.5 * 0.8 = 1.2, so the rate is 0.2.
        /// </summary>
        public float DamagedAdditionRate
        {
            get
            {
                var value = DamagedAddition.BaseValue / 100f + DamagedAddition.GetBuffWeight();
                var multiplier = 1f;

                foreach (var item in DamagedAddition.ModifyList)
                {
                    if (item.Value < 0)
                    {
                        multiplier *= (1 + Mathf.Max(item.Value, -100) / 100f);
                    }
                }

                return Mathf.Clamp((1+value) * multiplier, 0, MaxDamagedMultiplier) - 1;
            }
        }
        public CombatStatItem DamageAbsorbAddition { get; set; }
        /// <summary>
        /// Fraction of damage absorbed. The base value and every modifier each become a taken-rate
        /// factor, and the factors multiply. The product is clamped to 0..MaxDamageTakenMultiplier
        /// and subtracted from 1, giving a result between -1 and 1. Base 20 with a modifier of 50
        /// gives 0.8 * 0.5 = 0.4, so 0.6 is absorbed. A modifier of -50 gives a factor of 1.5 and
        /// so lowers absorption.
        /// </summary>
        public float DamageAbsorb
        {
            get
            {
                float rate = GetDamageTakenRate(DamageAbsorbAddition.BaseValue);
                foreach (var item in DamageAbsorbAddition.ModifyList)
                {
                    rate *= GetDamageTakenRate(item.Value);
                }

                rate = Mathf.Clamp(rate, 0, MaxDamageTakenMultiplier);

                return 1 - rate;
            }
        }

        /// <summary>
        /// Absorb of 100 or more gives 0. Negative absorb has no floor, so -50 gives 1.5.
        /// </summary>
        private static float GetDamageTakenRate(int absorb) => 1 - Mathf.Min(absorb, 100) / 100f;

        public CombatStatItem DodgeAddition { get; set; }

        /// <summary>
        /// The value is clamped to 0..100 before dividing, so the dodge chance stays within 0 to 1.
        /// </summary>
        public float DodgeRate => Mathf.Clamp(DodgeAddition.FinalValue, 0, 100) / 100f;
        public CombatStatItem UltimateRateStat { get; set; }

        public CombatStatItem MaxDamagePercentCap { get; set; }

        /// <summary>
        /// Tightest cap: the smallest modifier value, or -1 when the item has no modifiers.
        /// </summary>
        public int CurrentMaxDamagePercentCap
        {
            get
            {
                var m = MaxDamagePercentCap.ModifyList
                        .OrderBy(x => x.Value)
                        .FirstOrDefault();

                return m == null ? -1 : m.Value;
            }
        }

        /// <summary>
        /// SetStat stores these rates as whole percentages, and they are divided back here. Nothing
        /// clamps them, so modifiers can push them below 0 or above 1.
        /// </summary>
        public float UltimateRate => UltimateRateStat.FinalValue / 100f;
        public CombatStatItem AttackRateStat { get; set; }

        public float AttackRate => AttackRateStat.FinalValue / 100f;

        public CombatStatItem WeaponRateStat { get; set; }

        public float WeaponRate => WeaponRateStat.FinalValue / 100f;
        public CombatStatItem TalkRateStat { get; set; }

        public float TalkRate => TalkRateStat.FinalValue / 100f;
        public CombatStatItem BlockRateStat { get; set; }

        public float BlockRate => BlockRateStat.FinalValue / 100f;
        public CombatStatItem AttackComboAddition { get; set; }
        public CombatStatItem Intention { get; set; }
        public float IntentionRate => Intention.FinalValue / 100f;
        public float DefenceMultiplier { get; set; }
        public int WeaponPoisonValueAddition { get; set; }
        public int WeaponParalyzedValueAddition { get; set; }
        public bool BlockHelp { get; set; }
        public int AttackComboCount { get; set; }
        public int CurseSideEffect { get; set; }

        /// <summary>
        /// Health as a percentage of MaxHealth's final value; for example, 45 of 150 gives 30.
        /// </summary>
        public float CurrentHealthPct => ((float)CurrentHealth / (float)MaxHealthValue) * 100f;
        public int MaxPoisonValue => _maxPoisonValue;
        public int MaxParalyzedValue => _maxParalyzedValue;
        private readonly string _combatDialogPrefix = "CombatTalking";
        /// <summary>
        /// These caps are used by ModifyPoisonValue and ModifyParalyzedValue. IsMaxPoison and
        /// IsMaxParalyzed compare against them exactly.
        /// </summary>
        private readonly int _maxPoisonValue = 150;
        private readonly int _maxParalyzedValue = 150;
        //氣力恢復
        private readonly int[] _restoreStaminaLevel = new int[] { 3, 4, 5, 6, 7 };
        /// <summary>
        /// Upper bound on the damage-taken factor in DamagedAdditionRate, so that rate never
        /// exceeds 3.
        /// </summary>
        const float MaxDamagedMultiplier = 4f;
        /// <summary>
        /// Upper bound on the multiplied taken-rate in DamageAbsorb, so absorption never drops
        /// below -1.
        /// </summary>
        const float MaxDamageTakenMultiplier = 2f;

        /// <summary>
        /// Init writes to Data and CreateTalking reads both serialized fields, so both fields must
        /// be set before this runs.
        /// </summary>
        private void Awake()
        {
            Init();
            CreateTalking();
        }

        /// <summary>
        /// Creates the counters and the items SetStat does not build, and zeroes five fields on the
        /// shared asset. The items SetStat builds stay null until it is called.
        /// </summary>
        private void Init()
        {
            InvincibleCount = new CombatStatItem(0);
            BlockTalkCount = new CombatStatItem(0);
            BlockAttackCount = new CombatStatItem(0);
            BlockWeaponCount = new CombatStatItem(0);
            BlockUltimateCount = new CombatStatItem(0);
            BlockDefenceCount = new CombatStatItem(0);
            MinHealth = new CombatStatItem(0);
            MaxDamagePercentCap = new CombatStatItem(0);
            CanRestoreStaminaCount = 0;
            ReduceHealthWhenCostStaminaCount = 0;
            CrazyMode = CombatCrazyMode.None;
            AttackComboCount = 0;
            LockUltimateCheckCount = 0;
            IgnoreTalkDebuffCount = 0;
            IgnoreDamageAbsorbCount = 0;
            AddDice = new CombatAddDice();
            AddDice.Attack = 0;
            AddDice.Weapon = 0;
            AddDice.Ultimate = 0;
            Data.StrategyLevel = 0;
            Data.Confucianism = 0;
            Data.Taoism = 0;
            Data.Buddhism = 0;
            Data.Xingyi = 0;
            MeleeAttackDamageAddition = new CombatStatItem(0);
            UltimateAttackDamageAddition = new CombatStatItem(0);
            AttackComboAddition = new CombatStatItem(0);
            Intention = new CombatStatItem(0);
        }

        /// <summary>
        /// Maps a stat type to its item for ModifyStat and RemoveStat. Types without a case return
        /// null, and so do items SetStat has not built yet.
        /// </summary>
        public CombatStatItem GetStatItem(CombatStatType type)
        {
            switch (type)
            {
                case CombatStatType.體力:
                    return Strength;
                case CombatStatType.輕功:
                    return Dexterity;
                case CombatStatType.內力:
                    return Stamina;
                case CombatStatType.刀劍:
                    return Sword;
                case CombatStatType.暗器:
                    return MartialWeapon;
                case CombatStatType.拳掌:
                    return Fist;
                case CombatStatType.嘴力:
                    return Talking;
                case CombatStatType.毒藥:
                    return WeaponPoisonValue;
                case CombatStatType.麻痺:
                    return WeaponParalyzedValue;
                case CombatStatType.防禦:
                    return Defence;
                case CombatStatType.命中:
                    return HitValue;
                case CombatStatType.暗器命中:
                    return WeaponHitValue;
                case CombatStatType.迴避:
                    return DodgeAddition;
                case CombatStatType.捅人格檔:
                    return AttackParryAddition;
                case CombatStatType.備揍格檔:
                    return BlockParryAddition;
                case CombatStatType.暗器傷害:
                    return WeaponDamageAddition;
                case CombatStatType.嘴功傷害:
                    return TalkDamageAddition;
                case CombatStatType.所有傷害:
                    return AttackDamageAddition;
                case CombatStatType.額外暗器骰:
                    return WeaponDiceAddition;
                case CombatStatType.額外武器骰:
                    return AttackDiceAddition;
                case CombatStatType.傷害減免:
                    return DamageAbsorbAddition;
                case CombatStatType.嘴攻機率:
                    return TalkRateStat;
                case CombatStatType.捅人機率:
                    return AttackRateStat;
                case CombatStatType.暗器機率:
                    return WeaponRateStat;
                case CombatStatType.備揍機率:
                    return BlockRateStat;
                case CombatStatType.絕招機率:
                    return UltimateRateStat;
                case CombatStatType.捅人傷害:
                    return MeleeAttackDamageAddition;
                case CombatStatType.絕招傷害:
                    return UltimateAttackDamageAddition;
                case CombatStatType.命運:
                    return Fate;
            }

            return null;
        }

        /// <summary>
        /// Replaces the asset and rebuilds each base item from it, which drops every modifier
        /// earlier added to those items. WeaponPoisonValueAddition and WeaponParalyzedValueAddition
        /// are folded into the base here, so set them before this call. Rate fields are fractions
        /// in the asset and become whole percentages, e.g. 0.35 becomes 35. HitValue starts at 100,
        /// a sure hit through HitRate. Items made by Init keep their modifiers, and the talk pool
        /// is not rebuilt.
        /// </summary>
        public void SetStat(CombatStat data)
        {
            _statData = data;
            MaxHealth = new CombatStatItem(_statData.MaxHealth);
            MaxStamina = new CombatStatItem(_statData.MaxStamina);
            Stamina = new CombatStatItem(_statData.Stamina);
            Sword = new CombatStatItem(_statData.Sword);
            Dexterity = new CombatStatItem(_statData.Dexterity);
            Strength = new CombatStatItem(_statData.Strength);
            MartialWeapon = new CombatStatItem(_statData.MartialWeapon);
            Fist = new CombatStatItem(_statData.Fist);
            Talking = new CombatStatItem(_statData.Talking);
            Fate = new CombatStatItem(_statData.Fate);
            Defence = new CombatStatItem(0);
            WeaponPoisonValue = new CombatStatItem(_statData.WeaponPoisonValue + WeaponPoisonValueAddition);
            WeaponParalyzedValue = new CombatStatItem(_statData.WeaponParalyzedValue + WeaponParalyzedValueAddition);
            WeaponDamageAddition = new CombatStatItem(_statData.WeaponDamageAddition);
            WeaponHitValue = new CombatStatItem(_statData.WeaponHitAddition);
            HitValue = new CombatStatItem(100);
            AdditionAngryValue = new CombatStatItem(0);
            TalkDamageAddition = new CombatStatItem(0);
            AttackDamageAddition = new CombatStatItem(0);
            AttackParryAddition = new CombatStatItem(0);
            BlockDodgeAddition = new CombatStatItem(0);
            BlockParryAddition = new CombatStatItem(0);
            DamagedAddition = new CombatStatItem(0);
            DamageAbsorbAddition = new CombatStatItem(0);
            CanActionCount = new CombatStatItem(0);
            DodgeAddition = new CombatStatItem(0);
            WeaponDiceAddition = new CombatStatItem(_statData.WeaponDiceAddition);
            AttackDiceAddition = new CombatStatItem(_statData.AttackDiceAddition);
            ActionFailure = new CombatStatItem(0);
            AttackRateStat = new CombatStatItem(Mathf.RoundToInt(_statData.AttackRate * 100));
            WeaponRateStat = new CombatStatItem(Mathf.RoundToInt(_statData.WeaponkRate * 100));
            TalkRateStat = new CombatStatItem(Mathf.RoundToInt(_statData.TalkRate * 100));
            BlockRateStat = new CombatStatItem(Mathf.RoundToInt(_statData.BlockRate * 100));
            UltimateRateStat = new CombatStatItem(Mathf.RoundToInt(_statData.UltimateRate * 100));
        }

        /// <summary>
        /// Restores stamina from the default table only while CanRestoreStaminaCount is zero or
        /// above.
        /// </summary>
        public IEnumerator RestoreStamina()
        {
            if (CanRestoreStamina)
            {
                yield return RestoreStamina(_restoreStaminaLevel);
            }
        }

        /// <summary>
        /// Picks the amount by integer division of Disposition by 20, capped at index 4.
        /// Disposition 45 gives index 2, which is 5 in the default table; 130 gives index 4. The
        /// table needs an entry at the chosen index.
        /// </summary>
        public IEnumerator RestoreStamina(int[] restoreLevel)
        {
            var statDiv = 20;
            var idx = Disposition / statDiv;
            if (idx >= 5)
            {
                idx = 4;
            }

            var value = restoreLevel[idx];
            yield return ModifyStamina(value);
        }

        /// <summary>
        /// Adds the change and then clamps to 0..MaxStamina's final value, so any overshoot is
        /// lost. The final yield waits one frame, so callers can chain this inside a coroutine.
        /// </summary>
        public IEnumerator ModifyStamina(int value)
        {
            _statData.CurrentStamina += value;
            _statData.CurrentStamina = Mathf.Clamp(_statData.CurrentStamina, 0, MaxStamina.FinalValue);
            LogMessage($"修改氣力 {value}");
            LogMessage($"目前氣力 {_statData.CurrentStamina}");
            yield return null;
        }

        /// <summary>
        /// Clamps between the current health floor and the asset's MaxHealth. With a floor of 30,
        /// health 40 taking -25 ends at 30 instead of 15.
        /// </summary>
        public IEnumerator ModifyHealth(int value)
        {
            _statData.CurrentHealth += value;
            _statData.CurrentHealth = Mathf.Clamp(_statData.CurrentHealth, CurrentMinHealth, _statData.MaxHealth);
            LogMessage($"修改體力 {value}");
            LogMessage($"目前體力{_statData.CurrentHealth}");
            yield return null;
        }

        /// <summary>
        /// Exact equality works because ModifyPoisonValue clamps to the cap, so any overshoot lands
        /// on 150.
        /// </summary>
        public bool IsMaxPoison()
        {
            return _statData.CurrentPoisonValue == _maxPoisonValue;
        }

        public void ModifyPoisonValue(int value)
        {
            _statData.CurrentPoisonValue += value;
            _statData.CurrentPoisonValue = Mathf.Clamp(_statData.CurrentPoisonValue, 0, _maxPoisonValue);
        }

        public bool IsMaxParalyzed()
        {
            return _statData.CurrentParalyzedValue == _maxParalyzedValue;
        }

        public void ModifyParalyzedValue(int value)
        {
            _statData.CurrentParalyzedValue += value;
            _statData.CurrentParalyzedValue = Mathf.Clamp(_statData.CurrentParalyzedValue, 0, _maxParalyzedValue);
        }

        /// <summary>
        /// Returns an empty string when the pool is empty. Integer Random.Range excludes its upper
        /// bound, so every index in the pool can be picked.
        /// </summary>
        public string GetTalkingDialog()
        {
            if (_currentTalking.Count <= 0)
            {
                return "";
            }

            var random = UnityEngine.Random.Range(0, _currentTalking.Count);
            var key = _currentTalking[random];
            return GetCombatTalkDialog(key);
        }

        /// <summary>
        /// Same random pick over StopAction. This and the similar getters below read their arrays
        /// without a null check.
        /// </summary>
        public string GetStopActionDialog()
        {
            if (_talkingDialog.StopAction.Length == 0)
            {
                return "";
            }

            var random = UnityEngine.Random.Range(0, _talkingDialog.StopAction.Length);
            var key = _talkingDialog.StopAction[random];
            return GetCombatTalkDialog(key);
        }

        public string GetStopTalkDialog()
        {
            if (_talkingDialog.StopTalk.Length == 0)
            {
                return "";
            }

            var random = UnityEngine.Random.Range(0, _talkingDialog.StopTalk.Length);
            var key = _talkingDialog.StopTalk[random];
            return GetCombatTalkDialog(key);
        }

        public string GetTalkAttackedDialog()
        {
            if (_talkingDialog.TalkAttacked.Length == 0)
            {
                return "";
            }

            var random = UnityEngine.Random.Range(0, _talkingDialog.TalkAttacked.Length);
            var key = _talkingDialog.TalkAttacked[random];
            return GetCombatTalkDialog(key);
        }

        /// <summary>
        /// Coward is the only dialog array also checked for null, so a dialog set may leave it
        /// unset.
        /// </summary>
        public string GetCowardDialog()
        {
            if (_talkingDialog.Coward == null || _talkingDialog.Coward.Length == 0)
            {
                return "";
            }

            var random = UnityEngine.Random.Range(0, _talkingDialog.Coward.Length);
            var key = _talkingDialog.Coward[random];
            return GetCombatTalkDialog(key);
        }

        public string GetAutoAttackDialog()
        {
            if (_talkingDialog.AutoAttack.Length == 0)
            {
                return "";
            }

            var random = UnityEngine.Random.Range(0, _talkingDialog.AutoAttack.Length);
            var key = _talkingDialog.AutoAttack[random];
            return GetCombatTalkDialog(key);
        }

        public string GetNoActionDialog()
        {
            if (_talkingDialog.NoAction.Length == 0)
            {
                return "";
            }

            var random = UnityEngine.Random.Range(0, _talkingDialog.NoAction.Length);
            var key = _talkingDialog.NoAction[random];
            return GetCombatTalkDialog(key);
        }

        /// <summary>
        /// Keys are looked up under the CombatTalking prefix. A null or empty localization result
        /// becomes a fixed placeholder string.
        /// </summary>
        private string GetCombatTalkDialog(string key)
        {
            var text = LocalizationManager.Instance.LocaleResolver.GetString($"{_combatDialogPrefix}/{key}");
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }

            return "[未知]";
        }

        /// <summary>
        /// Hands off to the asset's own Reset; the stat items and counters held here are left as
        /// they are.
        /// </summary>
        public void ResetData()
        {
            _statData.Reset();
        }

        /// <summary>
        /// Rebuilds the talk pool so the new set takes effect, using the Karma of the asset held
        /// now.
        /// </summary>
        public void SetTalkingDialog(CombatTalkingDialog dialog)
        {
            _talkingDialog = dialog;
            CreateTalking();
        }

        /// <summary>
        /// True when health sits exactly on the floor; with no MinHealth modifiers that floor is 0.
        /// </summary>
        public bool IsMinHealth()
        {
            return CurrentHealth == CurrentMinHealth;
        }

        /// <summary>
        /// The modifier is a share of the item's current final value, so existing modifiers affect
        /// its size. A final value of 80 with rate 0.25 adds 20 under key, and with rate -0.5 adds
        /// -40. RemoveStat takes it off by the same key.
        /// </summary>
        public void ModifyStat(string key, CombatStatType type, float rate)
        {
            var targetStat = GetStatItem(type);
            var addValue = Mathf.RoundToInt(targetStat.FinalValue * rate);
            targetStat.AddModify(key, addValue);
        }

        public void RemoveStat(string key, CombatStatType type)
        {
            var targetStat = GetStatItem(type);
            targetStat.RemoveModify(key);
        }

        /// <summary>
        /// Sums the final values of Strength, Stamina, Fist, MartialWeapon, Sword and Dexterity.
        /// </summary>
        public int GetSixStatTotalValue()
        {
            int total = 0;
            total += Strength.FinalValue;
            total += Stamina.FinalValue;
            total += Fist.FinalValue;
            total += MartialWeapon.FinalValue;
            total += Sword.FinalValue;
            total += Dexterity.FinalValue;

            return total;
        }

        /// <summary>
        /// Adds 300 when the checked mission flag has state 0, then clamps to 0..600. A sum of 250
        /// with that flag gives 550; a sum of 400 gives 600.
        /// </summary>
        public int GetStatTotalValue()
        {
            int total = GetSixStatTotalValue();
            if (MissionManagerData.Instance.GetFlag("Z00001").State == 0)
            {
                total += 300;
            }

            return Mathf.Clamp(total, 0, 600);
        }

        /// <summary>
        /// Scales the clamped total to 0..1, so 550 gives about 0.92.
        /// </summary>
        public float GetStatTotalRate()
        {
            return GetStatTotalValue() / 600f;
        }

        /// <summary>
        /// Copies NormalTalk into a new list, so adding lines leaves the asset's array unchanged.
        /// Karma above 50 adds GoodTalk, below 50 adds BadTalk, and exactly 50 adds neither.
        /// </summary>
        private void CreateTalking()
        {
            _currentTalking = _talkingDialog.NormalTalk.ToList();
            var karma = _statData.Karma;
            if (karma > 50)
            {
                _currentTalking.AddRange(_talkingDialog.GoodTalk);
            }
            else if (karma < 50)
            {
                _currentTalking.AddRange(_talkingDialog.BadTalk);
            }
        }

        /// <summary>
        /// Prints only when _debug is on, tagged with this object's name.
        /// </summary>
        private void LogMessage(string message)
        {
            if (_debug)
            {
                Debug.Log($"[CombatStatController][{name}]{message}");
            }
        }
    }
}

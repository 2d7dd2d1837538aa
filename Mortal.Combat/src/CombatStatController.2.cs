/*
 * Holds one combatant's stats during combat: the raw CombatStat data plus a CombatStatItem for
 * each value that effects can modify, and the live health, stamina, poison and paralysis values
 * kept inside the data and clamped on every change. Awake runs Init, which creates the counter
 * items and clears several data fields, and then builds the pool of talk lines. SetStat creates
 * the remaining items from a CombatStat, so properties that read them (health maximum, hit, dodge,
 * damage rates and more) depend on SetStat having run. Dialog getters choose a random key from the
 * assigned CombatTalkingDialog and resolve it through localization under a fixed prefix.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Mortal.Core;
using UnityEngine.Serialization;

namespace Mortal.Combat
{
    public class CombatStatController : MonoBehaviour
	{
        /// <summary>
        /// Localization keys are built as this prefix, a slash and the dialog key.
        /// </summary>
        private readonly string _combatDialogPrefix = "CombatTalking";
        private readonly int _maxPoisonValue = 150;
        private readonly int _maxParalyzedValue = 150;
        /// <summary>
        /// Stamina restored per turn, one entry per 20-point disposition band; RestoreStamina reads
        /// indices 0 to 4.
        /// </summary>
        private readonly int[] _restoreStaminaLevel = new int[] { 3, 4, 5, 6, 7 };

        [SerializeField] private CombatStat _statData;
        [SerializeField] private CombatTalkingDialog _talkingDialog;
        [SerializeField] private bool _debug;

        /// <summary>
        /// Copy of the normal lines plus the good or bad lines for the current karma; rebuilt by
        /// CreateTalking.
        /// </summary>
        private List<string> _currentTalking;

        /// <summary>
        /// Health floor used when clamping health: the largest Value among MinHealth's modifiers,
        /// or 0 with none, e.g. modifiers 10 and 30 give 30; the item's own base value is not
        /// consulted.
        /// </summary>
        private int CurrentMinHealth
        {
            get
            {
                CombatEffectModifyItem item = MinHealth.ModifyList.OrderByDescending(x => x.Value).FirstOrDefault();
                if(item == null)
                {
                    return 0;
                }
                return item.Value;
            }
        }

        #region Property

        public CombatStatItem MinHealth { get; set; }

        public CombatStat Data
        {
            get
            {
                return _statData;
            }
        }

        public string CharacterName
        {
            get { return LocalizationManager.Instance.LocaleResolver.GetString(Data.GetNameKey()); }
        }

        public string CharacterTitle
        {
            get { return LocalizationManager.Instance.LocaleResolver.GetString(Data.GetTitleKey()); }
        }

        public string CharacterLegend
        {
            get { return LocalizationManager.Instance.LocaleResolver.GetString(Data.GetLegendKey()); }
        }

        public int MaxHealthValue
        {
            get
            {
                // Uses the modified maximum, while ModifyHealth clamps against the raw
                // _statData.MaxHealth.
                return MaxHealth.FinalValue;
            }
        }
        public CombatStatItem MaxHealth { get; set; }
        public CombatStatItem MaxStamina { get; set; }

        public CombatStatItem Strength { get; set; }
        public CombatStatItem Stamina { get; set; }
        public int CurrentStamina
        {
            get
            {
                return _statData.CurrentStamina;
            }
        }

        public CombatStatItem Dexterity { get; set; }

        public int Disposition
        {
            get
            {
                return _statData.Disposition;
            }
        }

        public CombatStatItem Talking { get; set; }
        public CombatStatItem Defence { get; set; }

        public int Training
        {
            get
            {
                return _statData.Training;
            }
        }

        public CombatStatItem WeaponPoisonValue { get; set; }
        public CombatStatItem WeaponParalyzedValue { get; set; }
        public CombatStatItem WeaponHitValue { get; set; }
        public CombatStatItem WeaponDamageAddition { get; set; }
        public CombatStatItem Sword { get; set; }
        public CombatStatItem Fist { get; set; }
        public CombatStatItem MartialWeapon { get; set; }
        public int CurrentHealth
        {
            get
            {
                return _statData.CurrentHealth;
            }
        }
        public CombatStatItem HitValue { get; set; }
        public float HitRate
        {
            get
            {
                // Percentage points turned into a 0 to 1 chance; the base of 100 set in SetStat
                // gives 1, and 150 also gives 1 after clamping.
                return Mathf.Clamp01(HitValue.FinalValue / 100f);
            }
        }

        public CombatStatItem AdditionAngryValue { get; set; }
        public CombatStatItem TalkDamageAddition { get; set; }
        public CombatStatItem ActionFailure { get; set; }
        public float ActionFailureRate
        {
            get
            {
                return Mathf.Clamp01(ActionFailure.FinalValue / 100f);
            }
        }

        public CombatStatItem WeaponDiceAddition { get; set; }
        /// <summary>
        /// 額外武器骰
        /// </summary>
        public CombatStatItem AttackDiceAddition { get; set; }

        public bool CanAction
        {
            get
            {
                // Zero or more means the combatant may act; only a negative total blocks acting.
                return CanActionCount.FinalValue >= 0;
            }
        }

        public CombatStatItem CanActionCount { get; set; }

        public bool Invincible
        {
            get
            {
                // These flags are on only while their count total is strictly positive.
                return InvincibleCount.FinalValue > 0;
            }
        }
        public CombatStatItem InvincibleCount { get; set; }

        public bool BlockTalk
        {
            get
            {
                return BlockTalkCount.FinalValue > 0;
            }
        }
        public CombatStatItem BlockTalkCount { get; set; }

        public bool BlockAttack
        {
            get
            {
                return BlockAttackCount.FinalValue > 0;
            }
        }
        public CombatStatItem BlockAttackCount { get; set; }

        public bool BlockWeapon
        {
            get
            {
                return BlockWeaponCount.FinalValue > 0;
            }
        }
        public CombatStatItem BlockWeaponCount { get; set; }

        public bool BlockUltimate
        {
            get
            {
                return BlockUltimateCount.FinalValue > 0;
            }
        }

        public CombatStatItem BlockUltimateCount { get; set; }

        public bool CanRestoreStamina
        {
            get
            {
                // Plain int counters, not modifier items: restoring stamina is allowed at zero or
                // above, while the health-cost flag below is on only while its count is negative.
                return CanRestoreStaminaCount >= 0;
            }
        }

        public int CanRestoreStaminaCount { get; set; }

        public bool ReduceHealthWhenCostStamina
        {
            get
            {
                return ReduceHealthWhenCostStaminaCount < 0;
            }
        }

        public int ReduceHealthWhenCostStaminaCount { get; set; }

        public float ReduceHealthRateWhenCostStamina { get; set; }

        public bool LockUltimateCheck
        {
            get
            {
                return LockUltimateCheckCount > 0;
            }
        }

        public int LockUltimateCheckCount { get; set; }

        public CombatCrazyMode CrazyMode { get; set; }

        public CombatAddDice AddDice { get; set; }

        public CombatStatItem MeleeAttackDamageAddition { get; set; }

        public float MeleeAttackDamageMultiplier
        {
            get
            {
                // Clamped to ±100 %, e.g. a total of 250 gives 1 and -30 gives -0.3.
                return Mathf.Clamp(MeleeAttackDamageAddition.FinalValue / 100f, -1f, 1f);
            }
        }

        public CombatStatItem AttackDamageAddition { get; set; }

        [Obsolete("此數值設計不適用")]
        public float AttackDamageMultiplier
        {
            get
            {
                return AttackDamageAddition.FinalValue / 100f;
            }
        }

        public float AttackDamageBuffWeight
        {
            get
            {
                return AttackDamageAddition.GetBuffWeight();
            }
        }

        public float AttackDamageDebuffMultiplier
        {
            get
            {
                return AttackDamageAddition.GetDebuffMultiplier();
            }
        }

        public CombatStatItem AttackParryAddition { get; set; }

        public float AttackParryRate
        {
            get
            {
                // Modifier percentage as a fraction plus the raw addition stored in Data, with no
                // clamp, e.g. 20 gives 0.2 plus the data value; the two rates below work the same
                // way.
                return (AttackParryAddition.FinalValue / 100f) + Data.AttackParryAddition;
            }
        }

        public CombatStatItem BlockDodgeAddition { get; set; }

        public float BlockDodgeRate
        {
            get
            {
                return (BlockDodgeAddition.FinalValue / 100f) + Data.BlockDodgeAddition;
            }
        }

        public CombatStatItem BlockParryAddition { get; set; }

        public float BlockParryRate
        {
            get
            {
                return (BlockParryAddition.FinalValue / 100f) + Data.BlockParryAddition;
            }
        }

        public CombatStatItem DamagedAddition { get; set; }

        public float DamagedAdditionRate
        {
            get
            {
                // Not clamped, so totals above 100 or below 0 give fractions outside 0 to 1.
                return DamagedAddition.FinalValue / 100f;
            }
        }

        public CombatStatItem DamageAbsorbAddition { get; set; }

        public float DamageAbsorb
        {
            get
            {
                return DamageAbsorbAddition.FinalValue / 100f;
            }
        }

        public CombatStatItem DodgeAddition { get; set; }

        public float DodgeRate
        {
            get
            {
                // The integer total is clamped to 0 to 100 before dividing, e.g. 130 gives 1 and
                // -20 gives 0.
                return Mathf.Clamp(DodgeAddition.FinalValue, 0, 100) / 100f;
            }
        }

        public float DefenceMultiplier { get; set; }

        /// <summary>
        /// Added to the weapon poison base only when SetStat builds the item, so it must be set
        /// before SetStat to take effect; the paralysis addition below works the same way.
        /// </summary>
        public int WeaponPoisonValueAddition { get; set; }

        public int WeaponParalyzedValueAddition { get; set; }

        /// <summary>
        /// 阻檔支教指令
        /// </summary>
        public bool BlockHelp { get; set; }

        /// <summary>
        /// 一次combat中武功接連次數
        /// </summary>
        public int AttackComboCount { get; set; }

        public float CurrentHealthPct
        {
            get
            {
                // Returns a 0 to 100 percentage rather than a fraction, e.g. 45 of 150 gives 30.
                return ((float)CurrentHealth / (float)MaxHealthValue) * 100f;
            }
        }

        public int MaxPoisonValue
        {
            get
            {
                return _maxPoisonValue;
            }
        }

        public int MaxParalyzedValue
        {
            get
            {
                return _maxParalyzedValue;
            }
        }
        #endregion

        #region Public Methods

        private void Awake()
        {
            // Init writes into the serialized _statData and CreateTalking reads _talkingDialog, so
            // both must be assigned in the inspector before Awake.
            Init();
            CreateTalking();
        }

        private void Init()
        {
            // MinHealth is created only here, so calling SetStat again keeps existing health
            // floors.
            InvincibleCount = new CombatStatItem(0);
            BlockTalkCount = new CombatStatItem(0);
            BlockAttackCount = new CombatStatItem(0);
            BlockWeaponCount = new CombatStatItem(0);
            BlockUltimateCount = new CombatStatItem(0);
            MinHealth = new CombatStatItem(0);
            CanRestoreStaminaCount = 0;
            ReduceHealthWhenCostStaminaCount = 0;
            CrazyMode = CombatCrazyMode.None;
            AttackComboCount = 0;
            LockUltimateCheckCount = 0;
            AddDice = new CombatAddDice();
            AddDice.Attack = 0;
            AddDice.Weapon = 0;
            AddDice.Ultimate = 0;

            // 武功等級歸零
            Data.StrategyLevel = 0;
            Data.Confucianism = 0;
            Data.Taoism = 0;
            Data.Buddhism = 0;
            Data.Xingyi = 0;

            // 重置近身攻擊加成
            MeleeAttackDamageAddition = new CombatStatItem(0);
        }

        /// <summary>
        /// Maps each listed stat type to its item; any other type returns null, so ModifyStat and
        /// RemoveStat throw a NullReferenceException for it.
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
                default:
                    return null;
            }
        }

        /// <summary>
        /// Every item is rebuilt from scratch, so any modifiers added before are dropped; items not
        /// listed here (MinHealth and the counters made in Init) are kept.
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
            // Defence, hit, the damage and parry additions and the action counter start from fixed
            // bases rather than from the data.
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
        }
        

        public System.Collections.IEnumerator RestoreStamina()
        {
            if (CanRestoreStamina)
            {
                // Skipped entirely while CanRestoreStaminaCount is negative.
                yield return RestoreStamina(_restoreStaminaLevel);
            }
        }

        public System.Collections.IEnumerator RestoreStamina(int[] restoreLevel)
        {
            int dispositionInterval = 20;
            // Integer division picks the band, e.g. Disposition 45 gives index 2 and restores 5;
            // 80 or more is capped at index 4, which gives 7.
            int index = (int)Disposition / dispositionInterval;
            if (index >= 5)
            {
                index = 4;
            }

            // A negative disposition gives a negative index and an array shorter than the chosen
            // index throws, so the array needs at least five entries.
            int restoreValue = restoreLevel[index];
            yield return ModifyStamina(restoreValue);
        }

        public System.Collections.IEnumerator ModifyStamina(int value)
        {
            _statData.CurrentStamina += value;
            // Clamped between 0 and the modified stamina maximum, e.g. 8 of 10 plus 5 gives 10.
            _statData.CurrentStamina = Mathf.Clamp(_statData.CurrentStamina, 0, MaxStamina.FinalValue);
            LogMessage(string.Format("修改氣力 {0}", value));
            LogMessage(string.Format("目前氣力 {0}", _statData.CurrentStamina));
            // Waits one frame so callers can yield on the change inside a coroutine.
            yield return null;
        }

        public System.Collections.IEnumerator ModifyHealth(int value)
        {
            _statData.CurrentHealth += value;
            // Health cannot drop below the current floor, e.g. 20 with a -50 change and a floor of
            // 1 ends at 1; the upper bound is the raw data maximum, not MaxHealthValue.
            _statData.CurrentHealth = Mathf.Clamp(_statData.CurrentHealth, CurrentMinHealth, _statData.MaxHealth);
            LogMessage(string.Format("修改體力 {0}", value));
            LogMessage(string.Format("目前體力{0}", _statData.CurrentHealth));
            yield return null;
        }

        public bool IsMaxPoison()
        {
            // Exact equality works because ModifyPoisonValue clamps the value to 0 to 150, so
            // reaching the cap always lands on 150.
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

        public string GetTalkingDialog()
        {
            // Returns an empty string when the pool has no lines.
            if(_currentTalking.Count <= 0)
            {
                return "";
            }

            // The int Range excludes its upper bound, so every line in the pool can be picked with
            // equal chance.
            int index = UnityEngine.Random.Range(0, _currentTalking.Count);
            string key = _currentTalking[index];
            return GetCombatTalkDialog(key);
        }

        public string GetStopActionDialog()
        {
            // Each getter below returns an empty string for an empty array and otherwise localizes
            // a random entry.
            if(_talkingDialog.StopAction.Length == 0)
            {
                return "";
            }
            int index = UnityEngine.Random.Range(0, _talkingDialog.StopAction.Length);
            string key = _talkingDialog.StopAction[index];
            return GetCombatTalkDialog(key);
        }

        public string GetStopTalkDialog()
        {
            if (_talkingDialog.StopTalk.Length == 0)
            {
                return "";
            }
            int index = UnityEngine.Random.Range(0, _talkingDialog.StopTalk.Length);
            string key = _talkingDialog.StopTalk[index];
            return GetCombatTalkDialog(key);
        }

        public string GetTalkAttackedDialog()
        {
            if (_talkingDialog.TalkAttacked.Length == 0)
            {
                return "";
            }
            int index = UnityEngine.Random.Range(0, _talkingDialog.TalkAttacked.Length);
            string key = _talkingDialog.TalkAttacked[index];
            return GetCombatTalkDialog(key);
        }

        public string GetAutoAttackDialog()
        {
            if(_talkingDialog.AutoAttack.Length == 0)
            {
                return "";
            }
            int index = UnityEngine.Random.Range(0, _talkingDialog.AutoAttack.Length);
            string key = _talkingDialog.AutoAttack[index];
            return GetCombatTalkDialog(key);
        }

        public string GetNoActionDialog()
        {
            if(_talkingDialog.NoAction.Length == 0)
            {
                return "";
            }
            int index = UnityEngine.Random.Range(0, _talkingDialog.NoAction.Length);
            string key = _talkingDialog.NoAction[index];
            return GetCombatTalkDialog(key);
        }

        private string GetCombatTalkDialog(string key)
        {
            // A missing or empty translation falls back to a fixed placeholder, so callers always
            // get a non-empty string.
            string value = LocalizationManager.Instance.LocaleResolver.GetString(_combatDialogPrefix + "/" + key);
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }
            return "[未知]";
        }

        public void ResetData()
        {
            _statData.Reset();
        }

        #endregion

        public void SetTalkingDialog(CombatTalkingDialog dialog)
        {
            // The pool is a copy, so it must be rebuilt when the dialog source changes.
            _talkingDialog = dialog;
            CreateTalking();
        }

        public bool IsMinHealth()
        {
            // True when health sits exactly on the floor, including 0 when no floor modifiers
            // exist.
            return CurrentHealth == CurrentMinHealth;
        }

        public void ModifyStat(string key, CombatStatType type, float rate)
        {
            CombatStatItem stat = GetStatItem(type);
            // The change is a share of the current total, modifiers included, e.g. a total of 80
            // with rate 0.25 adds 20 and -0.5 adds -40.
            int value = Mathf.RoundToInt(stat.FinalValue * rate);
            // The key identifies the modifier so RemoveStat can later remove it by the same key
            // and type.
            stat.AddModify(key, value);
        }

        public void RemoveStat(string key, CombatStatType type)
        {
            CombatStatItem stat = GetStatItem(type);
            stat.RemoveModify(key);
        }

        /// <summary>
        /// 取得總和能力值 (上限 600)
        /// </summary>
        /// <returns></returns>
        public int GetStatTotalValue()
        {
            // Sums the six core attributes using their modified totals.
            int value = 0;
            value += Strength.FinalValue;
            value += Stamina.FinalValue;
            value += Fist.FinalValue;
            value += MartialWeapon.FinalValue;
            value += Sword.FinalValue;
            value += Dexterity.FinalValue;
            // While this mission flag's state is 0, a flat 300 is added before clamping.
            if(MissionManagerData.Instance.GetFlag("Z00001").State == 0)
            {
                value += 300;
            }
            // Clamped to 0 to 600, e.g. 250 plus 300 gives 550 and 400 plus 300 gives 600.
            return Mathf.Clamp(value, 0, 600);
        }

        public float GetStatTotalRate()
        {
            // A 0 to 1 fraction of the 600 cap.
            return GetStatTotalValue() / 600f;
        }

        #region Private Methods

        private void CreateTalking()
        {
            // ToList copies the normal lines so adding to the pool leaves the dialog arrays
            // unchanged.
            _currentTalking = _talkingDialog.NormalTalk.ToList();
            int karma = _statData.Karma;
            // Karma above 50 adds the good lines and below 50 the bad ones; exactly 50 keeps only
            // the normal lines.
            if(karma > 50)
            {
                _currentTalking.AddRange(_talkingDialog.GoodTalk);
            }
            else if(karma < 50)
            {
                _currentTalking.AddRange(_talkingDialog.BadTalk);
            }
        }

        private void LogMessage(string message)
        {
            if (_debug)
            {
                // Logs only when the inspector debug flag is set; the object name tells combatants
                // apart.
                Debug.Log("[CombatStatController][" + name + "]" + message);
            }
        }
        #endregion
    }
}

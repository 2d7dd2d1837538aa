/*
 * Binds one combatant's CombatStat and CombatStatController to the name label, level text and four
 * CombatStatBar widgets. SetStat must run before the other methods, since health and stamina read
 * max values from the controller and current values from the data it supplies. The update methods
 * are coroutines that wait for the bar animations. Poison and paralysis tips pick their localized
 * text by the level stored through SetPoisonLevel and SetParalyzedLevel.
 */
using Mortal.Core;
using OBB.Framework;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Combat
{
    public class CombatStatUI : MonoBehaviour
    {
        #region Variables
        [SerializeField,
            NaughtyAttributes.Label("數值資料")]
        private CombatStat _statData;
        [SerializeField,
            NaughtyAttributes.Label("名稱")]
        private Text _nameText;
        [SerializeField,
            NaughtyAttributes.Label("HP")]
        private CombatStatBar _hpBar;
        [SerializeField,
            NaughtyAttributes.Label("MP")]
        private CombatStatBar _mpBar;
        [SerializeField,
            NaughtyAttributes.Label("境界")]
        private TextMeshProUGUI _levelText;
        [SerializeField,
            NaughtyAttributes.Label("中毒累積值")]
        private CombatStatBar _poisonProgress;
        [SerializeField,
            NaughtyAttributes.Label("麻痺累積值")]
        private CombatStatBar _paralyzedProgress;
        private int _currentPoisonLevel;
        private int _currentParalyzedLevel;
        private int _currentHealth;
        private int _currentStamina;
        private LocalizationManager _localizationManager;
        private CombatStatController _combatStatController;
        #endregion

        #region LifeCycle
        private void Awake()
        {
            _localizationManager = LocalizationManager.Instance;
        }
        #endregion

        #region Method
        /// <summary>
        /// 設定 HP
        /// </summary>
        public IEnumerator UpdateHealth()
        {
            int max = _combatStatController.MaxHealth.FinalValue;
            int value = _statData.CurrentHealth;
            yield return _hpBar.Setup(value, max);
        }

        /// <summary>
        /// 設定 MP
        /// </summary>
        public IEnumerator UpdateStamina()
        {
            int max = _combatStatController.MaxStamina.FinalValue;
            int value = _statData.CurrentStamina;
            yield return _mpBar.Setup(value, max);
        }

        public void SetStat(CombatStatController statController)
        {
            _combatStatController = statController;
            // Overrides any CombatStat set in the inspector with the controller's Data, so the
            // current and max values read later come from the same combatant.
            _statData = _combatStatController.Data;
        }

        public void SetLevelText(int level)
        {
            string locale = LocalizationManager.Instance.LocaleResolver.GetString("CombatInfo/staminaLevel");
            // Level 0 or below clears the text. A positive level is turned into a Chinese numeral
            // by GameStatUtils and inserted into the localized format.
            string newStr = level > 0 ? string.Format(locale, GameStatUtils.ChineseNumber(level)) : "";
            _levelText.text = newStr;
        }

        public void Setup()
        {
            string value = _localizationManager.LocaleResolver.GetString(_statData.GetNameKey());
            _nameText.text = value;
            // Passing 0 clears the level text until SetLevelText is called with a positive level.
            SetLevelText(0);
        }

        public IEnumerator UpdatePoisonValue(int max)
        {
            yield return _poisonProgress.Setup(_statData.CurrentPoisonValue, max);
        }

        public IEnumerator UpdateParalyzedValue(int max)
        {
            yield return _paralyzedProgress.Setup(_statData.CurrentParalyzedValue, max);
        }

        public void SetPoisonLevel(int level)
        {
            _currentPoisonLevel = level;
        }

        public void SetParalyzedLevel(int level)
        {
            _currentParalyzedLevel = level;
        }

        public void UpdatePoisonTip(int value)
        {
            // Builds the key from the stored level, so level 2 reads "CombatInfo/poison2", then
            // formats it with value. Without a prior SetPoisonLevel the field's default of 0 is
            // used.
            var tip = string.Format(_localizationManager.LocaleResolver.GetString($"CombatInfo/poison{_currentPoisonLevel}"), value);
            _poisonProgress.SetTipText(tip);
        }

        public void UpdateParalyzedTip(int value)
        {
            var tip = string.Format(_localizationManager.LocaleResolver.GetString($"CombatInfo/paralyzed{_currentParalyzedLevel}"), value);
            _paralyzedProgress.SetTipText(tip);
        }

        private int GetLevel(int value)
        {
            int grade = 20;
            // Integer division buckets values by 20, and the result is capped at 4: 45 gives 2,
            // and 120 gives 6, which becomes 4.
            int level = value / grade;
            if (level >= 5)
            {
                level = 4;
            }
            return level;
        }
        #endregion

    }
}

/*
 * At the start of an action, if the source's combo count reaches the threshold, resets the combo
 * to zero, refreshes its display and grants a fixed amount of stamina.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/特殊/連擊系/清除連擊獲得氣力", fileName = "S_056")]
    public class S_056 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// 連擊門檻
        /// </summary>
        [SerializeField][Label("連擊門檻")] int _comboThreshold = 1;

        /// <summary>
        /// 氣力
        /// </summary>
        [SerializeField][Label("氣力")] int _addStamina = 10;

        public override IEnumerator ApplyInitAction(CombatStateEffectParameter param)
        {
            var source = param.Source;
            // With the default threshold of 1, any combo of one or more triggers; a threshold of 0
            // would trigger even with no combo.
            if (source.Stat.AttackComboCount >= _comboThreshold)
            {
                yield return param.UI.Cast();
                // Reset before UpdateAttackCombo so that the refreshed display shows zero.
                source.Stat.AttackComboCount = 0;
                yield return source.UpdateAttackCombo();
                yield return param.CombatManager.DisplayStamina(_addStamina, source);
                yield return source.ModifyStamina(_addStamina);
                yield return param.UI.CastFinish();
            }
        }
    }
}

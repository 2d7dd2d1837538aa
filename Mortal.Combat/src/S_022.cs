/*
 * Before each action, restores the source's stamina by a fixed amount plus a share of its Training
 * stat, showing the number before applying it.
 */
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/氣力系/高手風範", fileName = "S_022")]
    public class S_022 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("恢復氣力"), MinValue(0)]
        private int _restoreStamina = 1;

        [SerializeField, Label("轉換率"), Min(0), MaxValue(1)]
        private float _rate = 0.05f;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            int training = source.Stat.Data.Training;

            // Example: Training 70 at 0.05 gives 3.5, which rounds to the even 4, and adding 1
            // makes 5.
            int value = Mathf.RoundToInt(training * _rate) + _restoreStamina;
            yield return param.CombatManager.DisplayStamina(value, source);
            yield return source.ModifyStamina(value);
        }
    }
}

/*
 * After a 備揍 action whose combo exceeds _combo, adds a levelled state effect to the source; its
 * key is built from _prefx and a level.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
menuName = "Mortal/決鬥/狀態效果/特殊/連擊系/歸元",
fileName = "S_010")]
    public class S_010 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("護體氣罩")]
        private string _prefx = "B112";
        [SerializeField, Label("連擊數")]
        private int _combo = 2;
        [SerializeField, Label("最高等級")]
        private int _maxLevel = 5;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            int combo = source.Stat.AttackComboCount;
            if (source.CurrentActionResult.Action == CombatActionType.備揍 && combo > _combo)
            {
                // The level is the part of the combo beyond the threshold, capped at _maxLevel:
                // with the defaults, combo 5 adds key B112_3 and combo 10 is capped to B112_5.
                int value = combo - _combo;
                value = Mathf.Clamp(value, 1, _maxLevel);
                string key = string.Format("{0}_{1}", _prefx, value);
                yield return source.AddStateEffect(key);
            }
        }
    }
}

/*
 * Each time the after-attacked hook fires, this adds fixed poison and then paralysis build-up to
 * the parameter's target, one after the other, with no UI cast and no roll.
 */
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/中毒麻痺/萬壽屍血針", fileName = "S_019")]
    public class S_019 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// The inspector keeps both values at zero or more, so this effect only ever adds build-up.
        /// </summary>
        [SerializeField, Label("中毒累積"), MinValue(0)]
        private int _poisonValue = 10;

        [SerializeField, Label("麻痺累積"), MinValue(0)]
        private int _paralyzedValue = 10;

        public override IEnumerator TriggerAfterAttacked(CombatStateEffectParameter param)
        {
            CombatActionController target = param.Target;
            yield return target.ModifyPoisonValue(_poisonValue);
            yield return target.ModifyParalyzedValue(_paralyzedValue);
        }
    }
}

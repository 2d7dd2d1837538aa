/*
 * Gives the source a standing damage-absorb modifier for the whole life of the effect, added in
 * Init under the effect key and removed in Remove.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/數值/減傷與免疫/自身傷害減免", fileName = "B_Defence_001")]
    public class B_Defence_001 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("傷害減免率"), MinValue(0), MaxValue(1)]
        private float _rate;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            // The 0–1 rate is stored scaled by 100, so 0.3 becomes 30 and 1 becomes 100.
            int value = Mathf.RoundToInt(_rate * 100);
            source.Stat.DamageAbsorbAddition.AddModify(param.Effect.Key, value);
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Source.Stat.DamageAbsorbAddition.RemoveModify(param.Effect.Key);
            yield return null;
        }
    }
}

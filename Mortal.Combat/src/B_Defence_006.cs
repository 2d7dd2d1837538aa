/*
 * Sets a MaxDamagePercentCap modifier on the source for the effect's lifetime. Init adds it under
 * the effect key and Remove drops it.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/防禦/單次傷害上限_血量比例", fileName = "B_Defence_006")]
    public class B_Defence_006 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("最大傷害佔血量比例"), MinValue(0), MaxValue(1)]
        private float _rate = 1f;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            // The value is stored scaled by 100, so a rate of 0.25 becomes 25 and the default 1
            // becomes 100.
            int value = Mathf.RoundToInt(_rate * 100);
            param.Source.Stat.MaxDamagePercentCap.AddModify(param.Effect.Key, value);
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Source.Stat.MaxDamagePercentCap.RemoveModify(param.Effect.Key);
            yield return null;
        }
    }
}

/*
 * Adds a flat attack-damage bonus that grows as the source's Mental stat drops below a threshold.
 * InitCheck decides whether the effect applies at all. Init adds the modifier under the effect's
 * key, and Remove takes it off by that same key.
 */
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Combat
{
    // 性格屬性觸發
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/性格屬性觸發/苦惱拳", fileName = "S_015")]
    public class S_015 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// This is the bonus per point of Mental under the threshold. The product is rounded to an
        /// int before it is added.
        /// </summary>
        [SerializeField, Label("攻擊加成率")]
        private float _rate;

        [SerializeField, Label("心相觸發臨界值")]
        private int _threshold;

        public override bool InitCheck(CombatStateEffectParameter param)
        {
            int mental = param.Source.Stat.Data.Mental;
            // The test is strict, so a Mental equal to the threshold does not qualify.
            return mental < _threshold;
        }

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;

            // 計算屬性修改
            int mental = source.Stat.Data.Mental;
            CombatStatItem attack = source.Stat.AttackDamageAddition;
            // The threshold is checked again here, so a Mental at or above it adds no modifier.
            if (mental < _threshold)
            {
                // Example: with a threshold of 50, Mental 30 and a rate of 1.5, the bonus is (50 -
                // 30) * 1.5 = 30.
                int value = Mathf.RoundToInt((_threshold - mental) * _rate);
                attack.AddModify(key, value);
            }
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            param.Source.Stat.AttackDamageAddition.RemoveModify(key);
            yield return null;
        }
    }
}

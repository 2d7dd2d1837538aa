/*
 * Adds a flat bonus derived from the source's TotalMartial to selected stats while the effect
 * lasts. Init computes one value and adds it under the effect key to every listed stat. Remove
 * takes the keyed modifiers off again.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/數值/總武學加成/總武學-直接加成自身數值", fileName = "B_Stat_024")]
    public class B_Stat_024 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("影響數值")]
        private CombatStatType[] _relationStat;

        [SerializeField, Label("加成率")]
        private float _rate = 1;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            var castTarget = param.Source;

            var martial = castTarget.Stat.Data.TotalMartial;

            // TotalMartial 120 with _rate 0.5 gives 60, which is added unchanged to each stat. The
            // value is not recomputed if TotalMartial changes later.
            int addValue = Mathf.RoundToInt(martial * _rate);

            foreach (var statType in _relationStat)
            {
                var item = castTarget.Stat.GetStatItem(statType);
                item.AddModify(key, addValue);
            }

            yield return null;
        }

        /// <summary>
        /// Removal has to target the same source's stats that Init changed, because the keyed
        /// modifiers were placed on param.Source.
        /// </summary>
        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            var castTarget = param.Source;

            foreach (var statType in _relationStat)
            {
                var item = castTarget.Stat.GetStatItem(statType);
                item.RemoveModify(key);
            }

            yield return null;
        }
    }
}

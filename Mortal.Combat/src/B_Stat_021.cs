/*
 * Raises selected stats of the effect's source in proportion to its Xingyi value while the effect
 * is active. Init adds one modifier per listed stat under the effect's key. Remove takes those
 * same keyed modifiers off the source's stats, so the two calls must be made as a pair.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/精通與境界/形意拳等級_提升數值", fileName = "B_Stat_021")]
    public class B_Stat_021 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("影響數值")]
        private CombatStatType[] _relationStat;

        [SerializeField, Label("加成率")]
        private float _rate = 1;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            var castTarget = param.Source;

            var xingyi = castTarget.Stat.Data.Xingyi;
            // Each bonus is FinalValue × Xingyi × _rate, rounded. For example, Xingyi 2 and _rate
            // 0.1 give 0.2, so a FinalValue of 50 gains 10. The amount is fixed when Init runs.
            float totalRate = xingyi * _rate;

            foreach (var statType in _relationStat)
            {
                var item = castTarget.Stat.GetStatItem(statType);
                int addValue = Mathf.RoundToInt(item.FinalValue * totalRate);
                item.AddModify(key, addValue);
            }

            yield return null;
        }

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

/*
 * Raises the source's own stats by a share of their value that grows with its strategy level. The
 * level is read once at Init, and Remove clears the modifier by the effect key.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{

    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/精通與境界/戰術等級_提升數值", fileName = "B_Stat_006")]

    public class B_Stat_006 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("影響數值")]
        private CombatStatType[] _relationStat;
        [SerializeField, Label("加成率")]
        private float _rate = 1;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            var source = param.Source;
            var lv = source.Stat.Data.StrategyLevel;
            // Example: level 2 at rate 0.1 gives 0.2, so a FinalValue of 50 gains 10; at level 0
            // every modifier is 0. The level used is whatever Data holds when this Init runs.
            var rate = lv * _rate;

            foreach (var stat in _relationStat)
            {
                var item = source.Stat.GetStatItem(stat);
                var addition = Mathf.RoundToInt(item.FinalValue * rate);
                item.AddModify(key, addition);
            }

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            var source = param.Source;

            foreach (var stat in _relationStat)
            {
                var item = source.Stat.GetStatItem(stat);
                item.RemoveModify(key);
            }

            yield return null;
        }
    }
}

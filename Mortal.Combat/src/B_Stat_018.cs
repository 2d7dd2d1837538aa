/*
 * Raises the source's own stats by a share of their value scaled by its Buddhism level. The level
 * is read once at Init, and Remove clears the modifier by the effect key.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{

    [UnityEngine.CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/精通與境界/佛學等級_提升數值", fileName = "B_Stat_018")]
    public class B_Stat_018 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("影響數值")]
        private CombatStatType[] _relationStat;
        [SerializeField, Label("加成率")]
        private float _rate = 1;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            var source = param.Source;
            var lv = source.Stat.Data.Buddhism;
            // Example: level 3 at rate 0.05 gives 0.15, so FinalValue 40 gains 6; at level 0 every
            // modifier is 0. A level set after this Init does not change the bonus.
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

            // Removal goes only by key, so a level change since Init does not affect it.
            foreach (var stat in _relationStat)
            {
                var item = source.Stat.GetStatItem(stat);
                item.RemoveModify(key);
            }

            yield return null;
        }
    }
}

/*
 * Boosts the source's own stats in proportion to the sum of its selected mastery levels. The four
 * flags each decide whether one level from the source's data is counted. The modifier is applied
 * once at Init under the effect key and removed by that key.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/精通與境界/自身精通影響數值", fileName = "B_Stat_004")]
    public class B_Stat_004 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("儒學")]
        private bool _confucianism = true;
        [SerializeField, Label("釋學")]
        private bool _buddhism = true;
        [SerializeField, Label("道學")]
        private bool _taoism = true;
        [SerializeField, Label("形意")]
        private bool _xingyi = true;

        [SerializeField, Label("影響數值")]
        private CombatStatType[] _statType;
        [SerializeField, Label("加成率")]
        private float _rate;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            var controller = param.Source;
            // This holds the sum of the enabled levels. With all flags off it stays 0, and every
            // added modifier is 0.
            var lv = 0;

            if (_confucianism)
                lv += controller.Stat.Data.Confucianism;

            if (_buddhism)
                lv += controller.Stat.Data.Buddhism;

            if (_taoism)
                lv += controller.Stat.Data.Taoism;

            if (_xingyi)
                lv += controller.Stat.Data.Xingyi;

            foreach (var stat in _statType)
            {
                var item = controller.Stat.GetStatItem(stat);
                // Example: with Confucianism 2 and Taoism 1 enabled and the others off, rate 0.05
                // and FinalValue 100 give 100 × 0.05 × 3 = 15. Levels are read only here, so
                // levels set later by other effects do not change the bonus.
                var change = Mathf.RoundToInt(item.FinalValue * _rate * lv);
                item.AddModify(param.Effect.Key, change);
            }

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            // Always the source, matching Init.
            var controller = param.Source;

            foreach (var stat in _statType)
            {
                var item = controller.Stat.GetStatItem(stat);
                item.RemoveModify(param.Effect.Key);
            }

            yield return null;
        }
    }
}

/*
 * Adds a fixed amount to chosen stats of one character, as a modifier under the effect key kept
 * from Init until Remove. Unlike the rate-based effects, the amount does not depend on any current
 * value.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/其他/直接提升數值", fileName = "B_Stat_009")]

    public class B_Stat_009 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("目標對象")]
        private CombatCharacterType _target = CombatCharacterType.我方;
        [SerializeField, Label("數值")]
        private CombatStatType[] _statType;
        [SerializeField, Label("提升數值")]
        private int _addValue;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            var controller = GetController(_target, param);

            foreach (var stat in _statType)
            {
                var item = controller.Stat.GetStatItem(stat);
                // A negative _addValue lowers the stats; 0 adds a modifier of 0.
                item.AddModify(param.Effect.Key, _addValue);
            }

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            // Must resolve to the same character as Init, so the key is removed where it was
            // added.
            var controller = GetController(_target, param);

            foreach (var stat in _statType)
            {
                var item = controller.Stat.GetStatItem(stat);
                item.RemoveModify(param.Effect.Key);
            }

            yield return null;
        }
    }
}

/*
 * Scales chosen stats of one character by a fraction of their own current value. The change is
 * held as a modifier under the effect key until Remove takes it off.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/其他/數值變化", fileName = "B_Stat_003")]
    public class B_Stat_003 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("目標對象")]
        private CombatCharacterType _target = CombatCharacterType.我方;
        [SerializeField, Label("數值")]
        private CombatStatType[] _statType;
        [SerializeField, Label("加成率")]
        private float _rate;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            var controller = GetController(_target, param);

            foreach (var stat in _statType)
            {
                var item = controller.Stat.GetStatItem(stat);
                // The change is based on FinalValue at Init, which may already include other
                // modifiers. At rate 0.1, a FinalValue of 45 gives 4.5, rounded to 4; a negative
                // rate lowers the stat.
                var change = Mathf.RoundToInt(item.FinalValue * _rate);
                item.AddModify(param.Effect.Key, change);
            }

            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            // The controller is resolved again here, so it must pick the same character as in
            // Init.
            var controller = GetController(_target, param);

            foreach (var stat in _statType)
            {
                var item = controller.Stat.GetStatItem(stat);
                // Removal needs only the key, so the rounding done in Init does not matter here.
                item.RemoveModify(param.Effect.Key);
            }

            yield return null;
        }
    }
}

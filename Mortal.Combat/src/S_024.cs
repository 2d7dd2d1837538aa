/*
 * When the source's action is an attack, sets a damage modifier for the exchange. It is a bonus if
 * the target carries the configured state effect and a reduction otherwise. ApplyAfterResult
 * removes the modifier under the same key only when IsAttackAction is true again, so both hooks
 * must see the same action type for it to be cleared.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/防禦反制/犯劍", fileName ="S_024")]
    public class S_024 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("捅人傷害減免"), Min(0), MaxValue(5)]
        private float _attackDamageAbsorb = 0.8f;

        [SerializeField, Label("額外傷害加成"), Min(0), MaxValue(5)]
        private float _rate = 1;

        [SerializeField]
        private CombatStateEffectScriptable _checkTargetEffect;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            string key = param.Effect.Key;

            if (source.CurrentActionResult.IsAttackAction())
            {
                int value = 0;
                if (target.ExistEffect(_checkTargetEffect.Key))
                {
                    // 目標存在指定狀態，額外傷害
                    value = Mathf.RoundToInt(_rate * 100);
                }
                else
                {
                    // This is negated, so an absorb of 0.8 gives -80 and lowers attack damage. If
                    // the target effect is present at a rate of 1, the modifier is +100 instead.
                    value = Mathf.RoundToInt(_attackDamageAbsorb * 100) * -1;
                }
                source.Stat.AttackDamageAddition.AddModify(key, value);
            }

            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;

            if (source.CurrentActionResult.IsAttackAction())
            {
                source.Stat.AttackDamageAddition.RemoveModify(param.Effect.Key);
                yield return null;
            }
        }
    }
}

/*
 * After the round's results, grants an effect when the source used 備揍 successfully and was then
 * hit by an attack. The gates read CurrentActionResult on both sides. Only if every gate passes
 * does AddEffect roll the chance once and add the effect _castCount times to the side chosen by
 * _castType.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/狀態/賦予狀態_使用備揍被攻擊命中", fileName = "C_Effect_009")]
    public class C_Effect_009 : CombatStateEffectUnitScriptable
    {
        [Header("動作處理")]
        [SerializeField, Label("觸發機率")][Min(0)][MaxValue(1)] private float _castRate = 1;
        [SerializeField, Label("發動數量")][Min(1)] private int _castCount = 1;
        [SerializeField, Label("施放對象")] private CombatCharacterType _castType = CombatCharacterType.我方;
        [SerializeField, Label("賦予狀態")] private CombatStateEffectScriptable _effect;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            var source = param.Source;
            var target = param.Target;

            var sourceResult = source.CurrentActionResult;
            var targetResult = target.CurrentActionResult;

            // Any other action, or a failed 備揍, ends the coroutine here.
            if (sourceResult.Action != CombatActionType.備揍 || sourceResult.IsSuccess == false)
                yield break;

            // The target's result must both hit and be an attack action.
            if (!targetResult.IsHit || !targetResult.IsAnyAttackAction())
                yield break;

            yield return AddEffect(param);
        }
        private IEnumerator AddEffect(CombatStateEffectParameter param)
        {
            var actionController = GetController(_castType, param);

            // A single roll covers every stack: rate 0.5 with count 3 yields three stacks or none.
            if (UnityEngine.Random.value <= _castRate)
            {
                for (var count = 0; count < _castCount; count++)
                {
                    yield return actionController.AddStateEffect(_effect.Key);
                }
            }
        }
    }
}

/*
 * Grants a state effect after the round's results, but only when the source successfully used 備揍
 * and the target's result is a hit during an attack action. ApplyAfterResult reads both
 * CurrentActionResult objects and exits early unless both checks pass. AddEffect then rolls once
 * against _castRate. On success it adds the effect _castCount times to the side chosen by
 * _castType.
 */
using System;
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/狀態/賦予狀態_使用備揍被攻擊命中", fileName = "C_Effect_009")]
    public class C_Effect_009 : CombatStateEffectUnitScriptable
    {
        [Header("動作處理")]
        [SerializeField, Label("賦予狀態")]
        private CombatStateEffectScriptable _effect;
        [SerializeField, Label("觸發機率"), Min(0), MaxValue(1)]
        private float _castRate = 1f;
        [SerializeField,Label("發動數量"), Min(1)]
        private int _castCount = 1;
        [SerializeField, Label("施放對象")]
        private CombatCharacterType _castType = CombatCharacterType.我方;
        
        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            CombatActionController sourceController = param.Source;
            CombatActionController targetController = param.Target;
            CombatActionResult sourceActionResult = sourceController.CurrentActionResult;
            CombatActionResult targetActionResult = targetController.CurrentActionResult;
            
            // 如果不是使用備揍
            if (sourceActionResult.Action != CombatActionType.備揍 || !sourceActionResult.IsSuccess)
            {
                yield break;
            }
            
            // 如果沒被命中或不是被攻擊
            if (!targetActionResult.IsHit || !targetActionResult.IsAnyAttackAction())
            {
                yield break;
            }

            yield return AddEffect(param);
        }

        private IEnumerator AddEffect(CombatStateEffectParameter param)
        {
            var actionController = GetController(_castType, param);
            
            // A single roll covers all stacks, so either every one of the _castCount additions
            // happens or none does.
            if (UnityEngine.Random.value <= _castRate)
            {
                for (int count = 0; count < _castCount; count++)
                {
                    yield return actionController.AddStateEffect(_effect.Key);
                }
            }
        }
    }
}

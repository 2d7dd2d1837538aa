/*
 * Grants a state with a chance that grows with the source's attack combo count, followed by a
 * second, independent roll against the item's own CastRate.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/狀態/連擊數_賦予狀態", fileName = "C_Effect_012")]
    public class C_Effect_012 : C_Effect_Base
    {
        [Header("動作處理")]
        [SerializeField, Label("連擊數觸發機率"), Min(0), MaxValue(1)]
        private float _castRate = 1f;
        [SerializeField, Label("狀態")]
        private CombatApplyStateItem _applyState;
        
        protected override IEnumerator Action(CombatStateEffectParameter param)
        {
            // Three combos at rate 0.2 give 0.6; from five combos at that rate the value reaches 1
            // and the check always passes.
            var count = param.Source.Stat.AttackComboCount * _castRate;
            
            if (Random.value <= count)
            {
                var actionController = GetController(_applyState.CastType, param);
                
                // 檢查隨機觸發機率
                if (Random.value <= _applyState.CastRate)
                {
                    yield return actionController.AddStateEffect(_applyState.Effect.Key);
                }
            }
        }
    }
}

/*
 * Grants one state effect with a chance that grows with the source's attack combo count. A second
 * roll against the item's own CastRate follows.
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
        [SerializeField, Label("連擊數觸發機率")][Min(0)][MaxValue(1)] private float _castRate = 1;
        [SerializeField, Label("狀態")] private CombatApplyStateItem _applyState;
        protected override IEnumerator Action(CombatStateEffectParameter param)
        {
            // Example: 3 combos at 0.2 give 0.6, and at 5 combos the product reaches 1 so the
            // first roll always passes. 0 combos give 0.
            var triggerRate = param.Source.Stat.AttackComboCount * _castRate;
            if (UnityEngine.Random.value <= triggerRate)
            {
                var target = GetController(_applyState.CastType, param);
                if (UnityEngine.Random.value <= _applyState.CastRate)
                {
                    // Only one stack is added, because CastCount is not read here.
                    yield return target.AddStateEffect(_applyState.Effect.Key);
                }
            }
        }
    }
}

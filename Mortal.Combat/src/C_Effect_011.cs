/*
 * Raises the attack combo count of the chosen side by _combo steps after one successful roll. A
 * combo value of zero or less adds nothing.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/連擊系/增加連擊_條件", fileName = "C_Effect_011")]
    public class C_Effect_011 : C_Effect_Base
    {
        [Header("動作處理")]
        [SerializeField, Label("觸發機率")][Min(0)][MaxValue(1)] private float _castRate = 1;
        [SerializeField, Label("施放對象")] private CombatCharacterType _castType = CombatCharacterType.我方;
        [SerializeField, Label("增加連擊數")] private int _combo;
        protected override IEnumerator Action(CombatStateEffectParameter param)
        {
            var actionController = GetController(_castType, param);

            // One roll covers all steps: rate 0.5 and combo 2 give either +2 or +0.
            if (UnityEngine.Random.value <= _castRate)
            {
                for (var i = 0; i < _combo; i++)
                    yield return actionController.AddAttackCombo();
            }
        }
    }
}

/*
 * Adds attack combos to the side chosen by _castType, with one roll against _castRate gating all
 * of them at once.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/增加連擊_條件", fileName = "C_Effect_011")]
    public class C_Effect_011 : C_Effect_Base
    {
        [Header("動作處理")]
        [SerializeField, Label("增加連擊數")]
        private int _combo;
        [SerializeField, Label("觸發機率"), Min(0), MaxValue(1)]
        private float _castRate = 1f;
        [SerializeField, Label("施放對象")]
        private CombatCharacterType _castType = CombatCharacterType.我方;

        protected override IEnumerator Action(CombatStateEffectParameter param)
        {
            var actionController = GetController(_castType, param);
            // With a rate of 0.5 and _combo of 3, half the time all three combos are added and
            // otherwise none are.
            if (Random.value <= _castRate)
            {
                for (int i = 0; i < _combo; i++)
                {
                    yield return actionController.AddAttackCombo();
                }
            }
        }
    }
}

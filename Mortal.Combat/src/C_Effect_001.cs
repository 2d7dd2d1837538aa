/*
 * Grants a configured state effect to one side of the duel, optionally after a visual effect.
 * Action runs CastVFX to completion before AddEffect, so any VFX wait delays the grant. AddEffect
 * rolls the chance once. On success it adds the same effect _castCount times to the controller
 * that GetController resolves for _castType; on failure it adds nothing.
 */
using System.Collections;
using System.Collections.Generic;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/狀態/賦予狀態_條件", fileName = "C_Effect_001")]
    public class C_Effect_001 : C_Effect_Base
    {
        [Header("動作處理")]
        [SerializeField, Label("觸發機率")][Min(0)][MaxValue(1)] private float _castRate = 1;
        /// <summary>
        /// Example: rate 0.3 and count 2 give a 30% chance of two stacks and a 70% chance of none.
        /// </summary>
        [SerializeField, Label("發動數量")][Min(1)] private int _castCount = 1;
        [SerializeField, Label("施放對象")] private CombatCharacterType _castType = CombatCharacterType.我方;
        [SerializeField, Label("賦予狀態")] private CombatStateEffectScriptable _effect;

        [Header("特效")]
        [SerializeField, Label("施展特效")] private bool _castVFX;
        [SerializeField, ShowIf("_castVFX")] private CombatVFXItem _caseVFXItem;
        protected override IEnumerator Action(CombatStateEffectParameter param)
        {
            yield return CastVFX(param);
            yield return AddEffect(param);
        }
        private IEnumerator AddEffect(CombatStateEffectParameter param)
        {
            var actionController = GetController(_castType, param);

            if (UnityEngine.Random.value <= _castRate)
            {
                for (var count = 0; count < _castCount; count++)
                {
                    yield return actionController.AddStateEffect(_effect.Key);
                }
            }
        }
        private IEnumerator CastVFX(CombatStateEffectParameter param)
        {
            if (_castVFX)
            {
                Vector3 vfxPosition = param.Source.Character.GetVFXPosition(_caseVFXItem.Position);
                var flipX = _caseVFXItem.Relative ? !param.Source.Character.RightPosition : false;
                // A character on the right side uses EnemyPrefab, otherwise Prefab. flipX is set
                // only when the item is Relative and the source is not on the right.
                var vfxPrefab = param.Source.Character.RightPosition ? _caseVFXItem.EnemyPrefab : _caseVFXItem.Prefab;
                param.CombatManager.CreateVFX(vfxPrefab, vfxPosition, flipX);

                if (_caseVFXItem.Sound != null) SoundManager.Instance.PlaySound(_caseVFXItem.Sound.Key);

                // A Duration of zero or less skips the wait, and the trailing yield null still
                // costs one frame.
                if (_caseVFXItem.Duration > 0)
                    yield return new WaitForSeconds(_caseVFXItem.Duration);
            }
            yield return null;
        }
    }
}

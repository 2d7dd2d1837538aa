/*
 * Before the action, grants a state when the checked side's health percentage is at or below
 * _thresold. If the check passes, the cast animation, an optional VFX and the cast-finish
 * animation wrap a single AddStateEffect. That effect goes to the side chosen by the item's
 * CastType, which may differ from the side whose health was checked. Neither UI call runs when
 * param.UI is null.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/狀態/賦予狀態_檢查HP門檻", fileName = "C_Effect_014")]
    public class C_Effect_014 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("檢查對象")]
        private CombatCharacterType _castType = CombatCharacterType.我方;
        [SerializeField, Label("低於門檻百分比")]
        private float _thresold = 50f;
        [SerializeField, Label("賦予狀態")]
        private CombatApplyStateItem _item;

        
        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            var controller = GetController(_castType, param);
            var current = controller.Stat.CurrentHealthPct;
            // With a threshold of 50, a value of 50 triggers, while 50.1 exits before any
            // animation plays.
            if (current > _thresold)
            {
                yield break;
            }

            // 施展動畫演出
            if (param.UI != null)
            {
                yield return param.UI.Cast();
            }
            
            // 特效
            var vfx = _item.VFXItem;
            if (vfx.Prefab != null)
            {
                var pos = param.Source.Character.GetVFXPosition(vfx.Position);
                var flip = vfx.Relative ? !param.Source.Character.RightPosition : false;
                var prefab = param.Source.Character.RightPosition ? vfx.EnemyPrefab: vfx.Prefab;
                param.CombatManager.CreateVFX(prefab, pos, flip);
                SoundManager.Instance.PlaySound(vfx.Sound.Key);
                yield return new WaitForSeconds(vfx.Duration);
            }

            // 賦予指定狀態
            var castController = GetController(_item.CastType, param);
            // Exactly one stack; the item's CastRate and CastCount are not consulted here.
            yield return castController.AddStateEffect(_item.Effect.Key);
            
            // 施展完成動畫
            if (param.UI != null)
            {
                yield return param.UI.CastFinish();
            }
        }
    }
}

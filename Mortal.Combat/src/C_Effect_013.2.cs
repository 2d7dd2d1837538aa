/*
 * Before the action, picks one entry uniformly at random and tries to grant it. The cast animation
 * and any VFX play before that entry's CastRate roll, so they show even when the roll fails.
 * Stacks are added only on success, and the cast-finish animation closes the sequence. Both UI
 * calls are skipped when param.UI is null.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/狀態/賦予狀態_多組隨機發動一個", fileName = "C_Effect_013")]
    public class C_Effect_013 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("賦予狀態")]
        private CombatApplyStateItem[] _item;
        
        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            // The integer Range excludes its max, so 3 entries give index 0, 1 or 2 with equal
            // chance; an empty array leaves no valid index.
            var index = Random.Range(0, _item.Length);
            var applyState = _item[index];
            var actionController = GetController(applyState.CastType, param);
            
            // 施展動畫演出
            if (param.UI != null)
            {
                yield return param.UI.Cast();
            }
            
            // 特效
            var vfx = applyState.VFXItem;
            if (vfx.Prefab != null)
            {
                var pos = param.Source.Character.GetVFXPosition(vfx.Position);
                var flip = vfx.Relative ? !param.Source.Character.RightPosition : false;
                // EnemyPrefab is used when the source is on the right, and Prefab otherwise.
                var prefab = param.Source.Character.RightPosition ? vfx.EnemyPrefab: vfx.Prefab;
                param.CombatManager.CreateVFX(prefab, pos, flip);
                SoundManager.Instance.PlaySound(vfx.Sound.Key);
                yield return new WaitForSeconds(vfx.Duration);
            }
            
            // 檢查隨機觸發機率
            if (Random.value <= applyState.CastRate)
            {
                // 賦予指定狀態
                for (int count = 0; count < applyState.CastCount; count++)
                {
                    // Adds CastCount stacks one after another, each awaited before the next.
                    yield return actionController.AddStateEffect(applyState.Effect.Key);
                }
            }
            
            // 施展完成動畫
            if (param.UI != null)
            {
                yield return param.UI.CastFinish();
            }
        }
    }
}

/*
 * Before the action, walks the list of state-grant entries and rolls each one independently, so
 * none, some or all may fire. For each entry that passes its CastRate, it plays the cast
 * animation, an optional VFX and a shake on the receiving side. It then adds the effect CastCount
 * times and plays the cast-finish animation. Entries run strictly in array order, one full
 * sequence after another.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/狀態/賦予狀態_多組隨機發動", fileName = "C_Effect_010")]
    public class C_Effect_010 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("賦予狀態")]
        private CombatApplyStateItem[] _item;
        
        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            foreach (CombatApplyStateItem item in _item)
            {
                // Resolved per entry, so different entries can land on different sides.
                var actionController = GetController(item.CastType, param);
                
                // 檢查隨機觸發機率
                if (Random.value <= item.CastRate)
                {
                    // 施展動畫演出
                    yield return param.UI.Cast();

                    // 特效
                    var vfx = item.VFXItem;
                    if (vfx.Prefab != null)
                    {
                        var pos = param.Source.Character.GetVFXPosition(vfx.Position);
                        // Flips only for Relative items, and then only when the source is not on
                        // the right.
                        var flip = vfx.Relative ? !param.Source.Character.RightPosition : false;
                        // EnemyPrefab is used when the source stands on the right; otherwise the
                        // regular Prefab is used.
                        var prefab = param.Source.Character.RightPosition ? vfx.EnemyPrefab: vfx.Prefab;
                        param.CombatManager.CreateVFX(prefab, pos, flip);
                        SoundManager.Instance.PlaySound(vfx.Sound.Key);
                        yield return new WaitForSeconds(vfx.Duration);
                    }
                    
                    yield return actionController.Shake(0.2f);

                    // 賦予指定狀態
                    for (int index = 0; index < item.CastCount; index++)
                    {
                        // Each iteration is awaited, so stacks are added one at a time before the
                        // finish animation.
                        yield return actionController.AddStateEffect(item.Effect.Key);
                    }
                    
                    // 施展完成動畫
                    yield return param.UI.CastFinish();
                }
            }
        }
    }
}

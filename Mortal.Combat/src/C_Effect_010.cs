/*
 * Before the action, walks every configured item and rolls each one separately, so several items
 * can fire in one call. Each firing item shows the UI cast and plays its VFX and sound if a prefab
 * is set. It then shakes its own target, adds its effect CastCount times and finishes the cast
 * before the next item is rolled.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/狀態/賦予狀態_多組隨機發動", fileName = "C_Effect_010")]
    public class C_Effect_010 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("賦予狀態")] private CombatApplyStateItem[] _item;
        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            foreach (var item in _item)
            {
                // Each item can aim at a different side through its own CastType.
                var actionController = GetController(item.CastType, param);
                // Rolls are independent: two items at 0.5 each give a 25% chance that both fire.
                if (UnityEngine.Random.value <= item.CastRate)
                {
                    yield return param.UI.Cast();

                    var vfxItem = item.VFXItem;
                    if (vfxItem.Prefab != null)
                    {
                        Vector3 vfxPosition = param.Source.Character.GetVFXPosition(vfxItem.Position);
                        var flipX = vfxItem.Relative ? !param.Source.Character.RightPosition : false;
                        // Right-side characters use EnemyPrefab, and flipping requires Relative
                        // and a source not on the right.
                        var vfxPrefab = param.Source.Character.RightPosition ? vfxItem.EnemyPrefab : vfxItem.Prefab;
                        param.CombatManager.CreateVFX(vfxPrefab, vfxPosition, flipX);

                        Mortal.Core.SoundManager.Instance.PlaySound(vfxItem.Sound.Key);
                        yield return new WaitForSeconds(vfxItem.Duration);
                    }

                    // The shake hits the item's receiving controller, which is not necessarily the
                    // source.
                    yield return actionController.Shake(0.2f);
                    for (var count = 0; count < item.CastCount; count++)
                    {
                        yield return actionController.AddStateEffect(item.Effect.Key);
                    }
                    yield return param.UI.CastFinish();
                }
            }
        }
    }
}

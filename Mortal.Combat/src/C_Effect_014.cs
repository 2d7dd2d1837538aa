/*
 * Before the action, grants an effect when the checked side's health percent is at or below a
 * threshold. The side that is checked (_castType) and the side that receives the effect
 * (_item.CastType) can differ. The item's CastRate and CastCount are not read, so exactly one
 * stack is added once the check passes.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/狀態/賦予狀態_檢查HP門檻", fileName = "C_Effect_014")]
    public class C_Effect_014 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("檢查對象")] private CombatCharacterType _castType = CombatCharacterType.我方;
        /// <summary>
        /// The test is inclusive: at 50, a character at 50% qualifies and one at 51% does not.
        /// </summary>
        [SerializeField, Label("低於門檻百分比")] private float _thresold = 50;
        [SerializeField, Label("賦予狀態")] private CombatApplyStateItem _item;
        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            var checkTarget = GetController(_castType, param);
            if (checkTarget.Stat.CurrentHealthPct > _thresold)
            {
                yield break;
            }

            // UI calls are skipped when no UI is supplied.
            if (param.UI != null)
                yield return param.UI.Cast();

            var vfxItem = _item.VFXItem;
            var castController = GetController(_item.CastType, param);
            if (vfxItem.Prefab != null)
            {
                Vector3 vfxPosition = param.Source.Character.GetVFXPosition(vfxItem.Position);
                var flipX = vfxItem.Relative ? !param.Source.Character.RightPosition : false;
                // Right-side characters use EnemyPrefab, and flipping requires Relative and a
                // source not on the right.
                var vfxPrefab = param.Source.Character.RightPosition ? vfxItem.EnemyPrefab : vfxItem.Prefab;
                param.CombatManager.CreateVFX(vfxPrefab, vfxPosition, flipX);

                Mortal.Core.SoundManager.Instance.PlaySound(vfxItem.Sound.Key);
                yield return new WaitForSeconds(vfxItem.Duration);
            }
            yield return castController.AddStateEffect(_item.Effect.Key);

            if (param.UI != null)
                yield return param.UI.CastFinish();
        }
    }
}

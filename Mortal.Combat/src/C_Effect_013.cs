/*
 * Before the action, picks one configured item at random and tries to apply it. The choice is
 * uniform. The UI cast and VFX play for the chosen item whatever the outcome, and only then is its
 * CastRate rolled. On success the effect is added CastCount times. UI calls are skipped when
 * param.UI is null.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/狀態/賦予狀態_多組隨機發動一個", fileName = "C_Effect_013")]
    public class C_Effect_013 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("賦予狀態")] private CombatApplyStateItem[] _item;
        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            // The integer overload of Random.Range excludes its upper bound, so the index runs
            // from 0 to Length-1.
            var diceResult = UnityEngine.Random.Range(0, _item.Length);
            var item = _item[diceResult];
            var actionController = GetController(item.CastType, param);
            if (param.UI != null)
                yield return param.UI.Cast();

            var vfxItem = item.VFXItem;
            // The VFX plays before the chance roll, so it shows even when no effect is added.
            if (vfxItem.Prefab != null)
            {
                Vector3 vfxPosition = param.Source.Character.GetVFXPosition(vfxItem.Position);
                var flipX = vfxItem.Relative ? !param.Source.Character.RightPosition : false;
                var vfxPrefab = param.Source.Character.RightPosition ? vfxItem.EnemyPrefab : vfxItem.Prefab;
                param.CombatManager.CreateVFX(vfxPrefab, vfxPosition, flipX);

                Mortal.Core.SoundManager.Instance.PlaySound(vfxItem.Sound.Key);
                yield return new WaitForSeconds(vfxItem.Duration);
            }
            // On a failed roll nothing is added, but CastFinish still runs.
            if (UnityEngine.Random.value <= item.CastRate)
            {
                for (var count = 0; count < item.CastCount; count++)
                {
                    yield return actionController.AddStateEffect(item.Effect.Key);
                }
            }

            if (param.UI != null)
                yield return param.UI.CastFinish();
        }
    }
}

/*
 * Adds poison and paralysis build-up to param.Target after an optional VFX and a short shake. The
 * VFX block runs only when a prefab is set. It plays the item's sound and waits for the item's
 * full Duration. The shake always runs, and a build-up of zero skips its Modify call.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;
namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/通用指令觸發/觸發累積值_條件", fileName = "C_Effect_007")]
    public class C_Effect_007 : C_Effect_Base
    {
        [Header("傷害設定")]
        [SerializeField, Label("毒素累積")] private int _poison;
        [SerializeField, Label("麻痺累積")] private int _paralyzed;
        [SerializeField, Label("特效")] private CombatVFXItem _vfxItem;
        protected override IEnumerator Action(CombatStateEffectParameter param)
        {
            var combatManager = param.CombatManager;
            var source = param.Source;
            var target = param.Target;

            if (_vfxItem.Prefab)
            {
                Vector3 vfxPosition = source.Character.GetVFXPosition(_vfxItem.Position);
                // The VFX flips only when the item is Relative and the source is not on the right.
                var flip = _vfxItem.Relative ? !param.Source.Character.RightPosition : false;
                param.CombatManager.CreateVFX(_vfxItem.Prefab, vfxPosition, flip);

                SoundManager.Instance.PlaySound(_vfxItem.Sound.Key);
                yield return new WaitForSeconds(_vfxItem.Duration);
            }
            yield return target.Shake(0.2f);

            // Values are passed as changes, and negative values are forwarded as they are.
            if (_poison != 0)
                yield return target.ModifyPoisonValue(_poison);

            if (_paralyzed != 0)
                yield return target.ModifyParalyzedValue(_paralyzed);
        }
    }
}

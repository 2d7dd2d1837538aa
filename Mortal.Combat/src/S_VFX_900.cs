/*
 * Plays a VFX item on the effect's own character. It plays once at Init when _init is set, and
 * before each action otherwise. ApplyVFX plays the item's sound, spawns its prefab unflipped at
 * the item's position, waits the item's Duration, and then shakes the character.
 */
using System.Collections;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/自身特效", fileName = "S_VFX_900")]
    public class S_VFX_900 : CombatStateEffectUnitScriptable
    {
        [SerializeField]
        [NaughtyAttributes.Label("特效")]
        private CombatVFXItem _vfxItem;

        [SerializeField]
        [NaughtyAttributes.Label("搖晃時間")]
        private float _shakeDuration;

        [SerializeField]
        [NaughtyAttributes.Label("初始特效")]
        private bool _init;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            // _init picks the trigger: only one of Init and ApplyBeforeAction ever plays the
            // effect.
            if (_init)
            {
                yield return ApplyVFX(param);
            }
        }

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            if (!_init)
            {
                yield return ApplyVFX(param);
            }
        }

        private IEnumerator ApplyVFX(CombatStateEffectParameter param)
        {
            var source = param.Source;
            var combatManager = param.CombatManager;
            if (_vfxItem.Sound != null)
            {
                SoundManager.Instance.PlaySound(_vfxItem.Sound.Key);
            }

            if (_vfxItem.Prefab != null)
            {
                source.Character.CreateVFX(_vfxItem.Prefab, source.Character.GetVFXPosition(_vfxItem.Position), false);
                // The wait applies only when a prefab was spawned, so the shake starts after the
                // effect's duration.
                if (_vfxItem.Duration > 0)
                {
                    yield return new WaitForSeconds(_vfxItem.Duration);
                }
            }

            // A shake duration of zero or less skips the shake.
            if (_shakeDuration > 0)
            {
                yield return source.Character.Shake(_shakeDuration);
            }
        }
    }
}

/*
 * Plays a dust effect on intro, and on Action1 plays a throw effect and sound and fires launcher
 * projectiles: one at the skill's own position, then one per _poisonCount round at a randomly
 * picked collider within _attackRadius of the transform. Begin/End accessibility calls bracket
 * each stretch of work, closed before each yield and reopened after it.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Battle {
    public class SkillBrother2 : BattleSkillController {
        // =================================================================================
        // [物件參考]
        // =================================================================================
        [Header("物件參考")]
        [SerializeField]
        GameObject          _render;            // 範圍縮放圖
        [SerializeField]
        WeaponLauncher      _weaponLauncher;

        // =================================================================================
        // [角色特效]
        // =================================================================================
        [Header("角色特效")]
        [SerializeField, Label("煙塵1")]
        ParticleSystem      _dustVFX_1;
        [SerializeField, Label("吸收特效")]
        ParticleSystem      _collectVFX_1;
        [SerializeField, Label("丟特效")]
        ParticleSystem      _throwVFX_1;

        // =================================================================================
        // [角色音效]
        // =================================================================================
        [Header("音效")]
        [SerializeField]
        SoundData _throwSound;

        // =================================================================================
        // [技能設定]
        // =================================================================================
        [Header("技能設定")]
        [SerializeField, Label("毒藥瓶數量")]
        int     _poisonCount        = 1;
        /// <summary>
        /// Sphere radius around the transform itself, with no forward offset; the gizmo below draws
        /// the same sphere.
        /// </summary>
        [SerializeField, Label("攻擊範圍")]
        float   _attackRadius       = 5;        // 攻擊半徑

        private void OnDrawGizmosSelected() {
            // 畫出施放範圍
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);
        }

        public override IEnumerator Intro() {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _dustVFX_1.Play();
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            // Waits a single frame; the pair reopened after it encloses no work.
            yield return null;
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        public override IEnumerator Action1() {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _throwVFX_1.Play();

            var pos = transform.position;
            pos.y += 1f;

            SoundManager.Instance.PlaySound(_throwSound.Key);
            // This launch goes to the skill's own position before any target search, so it happens
            // even with no enemies in range.
            _weaponLauncher.Launch(transform.position, 1f);

            // Each round runs a fresh query and random pick, so with the default count of 1 and
            // two enemies in range only one is targeted; a count of 0 or less launches nothing at
            // enemies.
            for (int i = 0; i < _poisonCount; i++) {
                var cols = Physics.OverlapSphere(transform.position, _attackRadius, _layerMask);
                // An empty query skips the round with no launch.
                if (cols.Length == 0) { continue; }

                int index = Random.Range(0, cols.Length);
                var enemy = cols[index].GetComponent<Character>();
                if (enemy != null) {
                    _weaponLauncher.Launch(enemy.transform.position, 1f);
                }
            }

            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            // Yields once per Action1 call, after every launch has been issued in the same frame.
            yield return null;
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }
    }
}

/*
 * Runs a two-stage area attack in a sphere ahead of the character. Intro sizes an entrance effect
 * to the cast radius and plays it, then starts fire and dust 0.4 s later. Attack fixes the sphere
 * centre once through SetCastTransform, makes up to _coinAttackCount coin strikes on randomly
 * picked colliders, then three launcher shots, then waits _lastDisplayTime and calls Exit.
 * OnDrawGizmosSelected draws the same sphere in the editor. Each synchronous stretch is wrapped in
 * Begin/End accessibility calls, ended before every yield and begun again after it.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Battle {
    public class SkillBrother1 : BattleSkillController {
        // =================================================================================
        // [物件參考]
        // =================================================================================
        [Header("物件參考")]
        [SerializeField, Label("武器發射器"), ]
        WeaponLauncher      _weaponLauncher;

        // =================================================================================
        // [角色特效]
        // =================================================================================
        [Header("角色特效")]
        [SerializeField, Label("進場特效"), ]
        DropEffectVFX       _introVFX;
        [SerializeField, Label("發射金錢標"), ]
        ParticleSystem      _coinAttackVFX;
        [SerializeField, Label("火光"), ]
        ParticleSystem      _fireVFX;
        [SerializeField, Label("煙塵1"), ]
        ParticleSystem      _dustVFX_1;
        [SerializeField, Label("煙塵2"), ]
        ParticleSystem      _dustVFX_2;

        // =================================================================================
        // [攻擊特效]
        // =================================================================================
        [Header("攻擊特效")]
        [SerializeField, Label("打擊特效"), ]
        GameObject          _coinHitVFX;

        // =================================================================================
        // [角色音效]
        // =================================================================================
        [Header("音效")]
        [SerializeField, Label("金錢標打擊"), ]
        SoundData           _hitSoundVFX;
        [SerializeField, Label("金錢標咻咻"), ]
        SoundData           _whooshSoundVFX;
        [SerializeField, Label("雷火彈發射"), ]
        SoundData           _ballWhooshSoundVFX;

        // =================================================================================
        // [技能設定]
        // =================================================================================
        [Header("技能設定")]
        [SerializeField, Label("最後顯示時間"), MinValue(0)]
        float   _lastDisplayTime    = 5;
        /// <summary>
        /// Damage passed to TakeDamage for each coin that lands on a Character; the launcher shots
        /// do not use it.
        /// </summary>
        [SerializeField, Label("傷害"), MinValue(0)]
        int     _damage             = 5;
        /// <summary>
        /// Number of coin rounds, not guaranteed hits: a round that finds no collider, or a
        /// collider without a Character, ends with no damage and no delay.
        /// </summary>
        [SerializeField, Label("金錢標攻擊數量"), MinValue(1)]
        int     _coinAttackCount    = 18;      // 每一次的攻擊數量

        // =================================================================================
        // [施放範圍]
        // =================================================================================
        [Header("施放範圍")]
        [SerializeField, Label("X 軸偏移量")]
        float   _castOffsetX        = 5;       // 施放中心距離角色前方的距離
        /// <summary>
        /// Used both to size the intro effect and as the OverlapSphere radius, so the shown area
        /// and the hit area match.
        /// </summary>
        [SerializeField, Label("半徑"), MinValue(0)]
        float   _castRadius         = 5;       // 攻擊半徑

        /// <summary>
        /// Written only by SetCastTransform; Attack and the gizmo read it after calling that
        /// method.
        /// </summary>
        private Vector3 _castCenter;        // 攻擊判定的實際世界座標中心

        /// <summary>
        /// Recomputes the centre first so the drawn sphere matches where Attack would query from
        /// the current position.
        /// </summary>
        private void OnDrawGizmosSelected() {
            SetCastTransform();
            
            // 畫出施放範圍
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(_castCenter, _castRadius);
        }

        public override IEnumerator Intro() {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _introVFX.Setup(_castRadius);
            _introVFX.PlayEffect();
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);

            yield return new WaitForSeconds(0.4f);
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _fireVFX.Play();
            _dustVFX_1.Play();
            _dustVFX_2.Play();
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        public override IEnumerator Attack() {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            // =================================================================================
            // 開始技能表演
            // =================================================================================
            _coinAttackVFX.Play();
            
            // Computed once, so the strike area stays where it was at the start even if the
            // character moves during the attack.
            SetCastTransform();
            // One WaitForSeconds instance is reused for every 0.1 s pause.
            var wait = new WaitForSeconds(0.1f);

            for (int i = 0; i < _coinAttackCount; i++) {
                SoundManager.Instance?.PlaySound(_whooshSoundVFX.Key);

                // 隨機對指定範圍進行攻擊
                var cols = Physics.OverlapSphere(_castCenter, _castRadius, _layerMask);
                // With nothing in range the round skips the wait, so empty rounds finish in the
                // same frame, though the whoosh above still plays for each.
                if (cols.Length == 0) { continue; }

                // Each round picks independently: with only one Character collider in range, all
                // 18 default rounds hit it, giving 18 TakeDamage(5, false) calls over about 1.8 s.
                int index = Random.Range(0, cols.Length);
                var enemy = cols[index].GetComponent<Character>();
                if (enemy != null) {
                    var vfx = EffectManager.Instance.CreateVFX(_coinHitVFX, enemy.EffectPoint.position);
                    vfx.SetActive(true);
                    vfx.GetComponent<ParticleSystem>().Play();
                    SoundManager.Instance?.PlaySound(_hitSoundVFX.Key);

                    enemy.StateEffect.AddStiffEffect(0.15f);
                    enemy.TakeDamage(_damage, false);

                    // The pair is closed before yielding and reopened after, so no Begin stays
                    // open across a frame.
                    LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
                    yield return wait;
                    LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
                }
            }

            _coinAttackVFX.Stop();
            var wait2 = new WaitForSeconds(0.25f);

            for (int i = 0; i < 3; i++) {
                SoundManager.Instance?.PlaySound(key: _ballWhooshSoundVFX.Key);

                // 隨機對指定範圍進行攻擊
                var cols = Physics.OverlapSphere(_castCenter, _castRadius, _layerMask);
                if (cols.Length == 0) { continue; }

                int index = Random.Range(0, cols.Length);
                var enemy = cols[index].GetComponent<Character>();
                if (enemy != null) {
                    // Aimed at the picked enemy's position; three rounds with 0.25 s pauses take
                    // about 0.75 s when each finds a target.
                    _weaponLauncher.Launch(enemy.transform.position, 1.5f);

                    LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
                    yield return wait2;
                    LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
                }
            }

            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            // Final hold before Exit, 5 s by default.
            yield return new WaitForSeconds(_lastDisplayTime);
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            Exit();
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        private void SetCastTransform() {
            var pos = transform.position;
            // ScaleX scales and can flip the offset: with _castOffsetX 5 and ScaleX -1 the centre
            // lands 5 units left of the transform, with y and z unchanged.
            float offsetX = _castOffsetX * ScaleX;
            _castCenter = new Vector3(pos.x + offsetX, pos.y, pos.z);
        }
    }
}

/*
 * Runs a battle skill in two phases: Intro plays the entry effects, and Attack samples targets in
 * a sphere offset along X from the caster, first striking them with coin hits that deal damage and
 * a short stiff effect, then launching three projectiles at random targets, before holding and
 * calling Exit. SetCastTransform must run before the sphere is used, because _castCenter is
 * refreshed only there, and both Attack and the editor gizmo call it first. Every stretch of code
 * between yields is wrapped in a Begin/End pair of AccessibilityRuntime calls, closed before each
 * yield and reopened after it.
 */
using DG.Tweening;
using LegendOfMortalAccessibilityMod;
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class SkillBrother1 : BattleSkillController
    {
        #region 物件參考
        [Header("物件參考")]
        [SerializeField, Label("武器發射器")]
        WeaponLauncher _weaponLauncher;
        #endregion

        #region 角色特效
        [Header("角色特效")]
        [SerializeField, Label("進場特效")] DropEffectVFX _introVFX;
        [SerializeField, Label("發射金錢標")] ParticleSystem _coinAttackVFX;
        [SerializeField, Label("火光")] ParticleSystem _fireVFX;
        [SerializeField, Label("煙塵1")] ParticleSystem _dustVFX_1;
        [SerializeField, Label("煙塵2")] ParticleSystem _dustVFX_2;
        #endregion

        #region 攻擊特效
        [Header("攻擊特效")]
        [SerializeField, Label("打擊特效")] GameObject _coinHitVFX;
        #endregion

        #region 音效
        [Header("音效")]
        [SerializeField, Label("金錢標打擊")] SoundData _hitSoundVFX;
        [SerializeField, Label("金錢標咻咻")] SoundData _whooshSoundVFX;
        [SerializeField, Label("雷火彈發射")] SoundData _ballWhooshSoundVFX;
        #endregion

        #region 技能設定
        [Header("技能設定")]
        [SerializeField, Label("最後顯示時間"), MinValue(0)] float _lastDisplayTime = 5;
        [SerializeField, Label("傷害"), MinValue(0)] int _damage = 5;
        [SerializeField, Label("金錢標攻擊數量"), MinValue(1)] int _coinAttackCount = 18;
        #endregion

        #region 施放範圍
        [Header("施放範圍")]
        [SerializeField, Label("X 軸偏移量")] float _castOffsetX = 5;
        [SerializeField, Label("半徑"), MinValue(0)] float _castRadius = 5;

        /// <summary>
        /// Sphere centre shared by the gizmo and Attack; it holds a stale position until
        /// SetCastTransform runs.
        /// </summary>
        Vector3 _castCenter;

        private void OnDrawGizmosSelected()
        {
            SetCastTransform();
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(_castCenter, _castRadius);
        }

        private void SetCastTransform()
        {
            var pos = transform.position;
            // The offset is multiplied by ScaleX, so with _castOffsetX 5 and a ScaleX of -1 the
            // centre lands 5 units left of the caster, while y and z follow the caster unchanged.
            float offsetX =  _castOffsetX * ScaleX;
            _castCenter = new Vector3(pos.x + offsetX, pos.y, pos.z);
        }
        #endregion

        public override IEnumerator Intro()
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            // The intro effect is sized to the cast radius, so it matches the sphere that Attack
            // samples.
            _introVFX.Setup(_castRadius);
            _introVFX.PlayEffect();
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            // Fire and dust start 0.4 seconds after the intro effect.
            yield return new WaitForSeconds(.4f);
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _fireVFX.Play();

            // 播放兩個煙塵特效
            _dustVFX_1.Play();
            _dustVFX_2.Play();
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        public override IEnumerator Attack()
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _coinAttackVFX.Play();
            // The centre is set once per attack, so movement of the caster during the attack is
            // not followed, while targets are re-sampled on every pass.
            SetCastTransform();
            // One WaitForSeconds is reused for every coin hit, giving 0.1 seconds between hits.
            WaitForSeconds delay = new WaitForSeconds(.1f);
            for (int i = 0; i < _coinAttackCount; i++)
            {
                // ★ 在這裡播放咻咻聲
                SoundManager.Instance?.PlaySound(_whooshSoundVFX.Key);

                // Each pass queries the sphere again, so the same target can be picked more than
                // once; Random.Range with int bounds excludes the upper bound, so 3 hits give an
                // index from 0 to 2.
                Collider[] hits = Physics.OverlapSphere(_castCenter, _castRadius, (int)_layerMask);
                // When nothing is in range, or the picked collider has no Character, the pass ends
                // without waiting, so the remaining passes can all run in the same frame, each
                // still playing the whoosh sound.
                if (hits.Length == 0) continue;
                int randomIndex = Random.Range(0, hits.Length);
                Character character = hits[randomIndex].GetComponent<Character>();
                if (character != null)
                {
                    var coins = EffectManager.Instance.CreateVFX(_coinHitVFX, character.EffectPoint.position);
                    coins.SetActive(true);
                    coins.GetComponent<ParticleSystem>().Play();

                    SoundManager.Instance?.PlaySound(_hitSoundVFX.Key);
                    // 受到傷害
                    character.StateEffect.AddStiffEffect(0.15f);
                    character.TakeDamage(_damage);

                    AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
                    yield return delay;
                    AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
                }
            }

            _coinAttackVFX.Stop();
            // Projectile phase: a fixed three passes with 0.25 seconds between launches, using the
            // same target sampling as the coin phase.
            delay = new WaitForSeconds(.25f);
            for (int i = 0; i < 3; i++)
            {
                // ★ 在這裡播放雷火彈發射聲
                SoundManager.Instance?.PlaySound(_ballWhooshSoundVFX.Key);

                Collider[] hits = Physics.OverlapSphere(_castCenter, _castRadius, (int)_layerMask);
                if (hits.Length == 0) continue;
                int randomIndex = Random.Range(0, hits.Length);
                Character character = hits[randomIndex].GetComponent<Character>();
                if (character != null)
                {
                    // The launcher is aimed at the target's transform position, not its
                    // EffectPoint.
                    _weaponLauncher.Launch(character.transform.position, 1.5f);
                    AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
                    yield return delay;
                    AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
                }
            }
            // Holds for _lastDisplayTime seconds, 5 by default, before Exit ends the skill, after
            // which the Begin/End pair is closed once more.
            var lastDisplay = new WaitForSeconds(_lastDisplayTime);
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return lastDisplay;
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            Exit();
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }
    }
}

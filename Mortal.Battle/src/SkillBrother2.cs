/*
 * Runs a throw skill. Intro plays dust and waits one frame. Action1 plays the throw effect and
 * sound, launches one weapon at the caster's own position, then launches one more per _poisonCount
 * at a randomly picked Character inside _attackRadius around the caster. All launches happen in
 * the same frame, before the single yield. Each stretch of code between yields is wrapped in a
 * Begin/End pair of AccessibilityRuntime calls.
 */
using LegendOfMortalAccessibilityMod;
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class SkillBrother2 : BattleSkillController
    {
        #region 物件參考
        [Header("物件參考")]
        [SerializeField] GameObject _render;
        [SerializeField] WeaponLauncher _weaponLauncher;
        #endregion

        #region 角色特效
        [Header("角色特效")]
        [SerializeField, Label("煙塵1")] ParticleSystem _dustVFX_1;
        [SerializeField, Label("吸收特效")] ParticleSystem _collectVFX_1;
        [SerializeField, Label("丟特效")] ParticleSystem _throwVFX_1;
        #endregion

        #region 音效
        [Header("音效")]
        [SerializeField] SoundData _throwSound;
        #endregion

        #region 技能設定
        [Header("技能設定")]
        [SerializeField, Label("毒藥瓶數量")] int _poisonCount = 1;
        #endregion

        #region 攻擊範圍
        /// <summary>
        /// Radius around the caster's own position, with no X offset; the gizmo draws it and
        /// Action1 uses it.
        /// </summary>
        [SerializeField, Label("攻擊範圍")] float _attackRadius = 5f;

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _attackRadius);
        }
        #endregion

        public override IEnumerator Intro() 
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _dustVFX_1.Play();
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return null;
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        public override IEnumerator Action1()
        {
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _throwVFX_1.Play();
            SoundManager.Instance.PlaySound(_throwSound.Key);
            // The first launch goes to the caster's own position, whether or not any target is in
            // range.
            _weaponLauncher.Launch(transform.position, 1f);
            for (int i = 0; i < _poisonCount; i++)
            {
                // The sphere is queried again on each pass, so with _poisonCount 3 and two targets
                // in range, one target can receive more than one launch; a pass with an empty
                // result launches nothing.
                Collider[] hits = Physics.OverlapSphere(transform.position, _attackRadius, (int)_layerMask);
                if (hits.Length == 0) continue;
                int randomIndex = Random.Range(0, hits.Length);
                Character character = hits[randomIndex].GetComponent<Character>();
                if (character != null)
                {
                    _weaponLauncher.Launch(character.transform.position, 1f);
                }
            }
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            // The single yield waits one frame, after which the coroutine closes with an empty
            // Begin/End pair.
            yield return null;
            AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }
    }
}

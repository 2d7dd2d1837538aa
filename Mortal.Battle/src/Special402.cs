/*
 * Runs a battle skill that strikes a sphere a set distance in front of the character. Init orients
 * the body and `_direction` by the sign of the given direction, then places and sizes the warning
 * effect. Intro shows that warning, Attack damages every Character in the sphere, rolling critical
 * hits, and Action1 hides the warning. Each step ends its Begin/End pair on the runtime before
 * yielding.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Battle
{
    public class Special402 : BattleSkillController
    {
        [Header("角色特效")]
        [SerializeField][Label("進場特效")] private DropEffectVFX _castVFX;
        [SerializeField][Label("煙塵1")] private ParticleSystem _dustVFX_1;
        [SerializeField][Label("煙塵2")] private ParticleSystem _dustVFX_2;
        [Header("攻擊特效")]
        [SerializeField][Label("打擊特效1")] private GameObject _hitVFX_1;
        [Header("音效")]
        [SerializeField][Label("打擊")] private SoundData _hitSoundVFX_1;

        [Header("物件參考")]
        [Header("技能設定")]
        [SerializeField][Label("傷害")][MinValue(0)] private int _damage = 5;
        [SerializeField][Label("爆擊率")] private float _criticalRate = 0.5f;

        [Header("施放範圍")]
        [SerializeField][Label("攻擊半徑")][MinValue(0)] private float _castRadius = 5f;
        [SerializeField][Label("攻擊方向")] private Vector3 _direction = Vector3.zero;
        [SerializeField][Label("攻擊距離")] private float _castDitance = 1f;

        /// <summary>
        /// Recomputed by SetCastTransform whenever it is needed, so it always follows the
        /// character's current position.
        /// </summary>
        private Vector3 _castCenter;

        private void OnDrawGizmosSelected()
        {
            // The gizmo recomputes the center live. Before Init, `_direction` is zero, so the
            // sphere sits on the character itself.
            SetCastTransform();
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(_castCenter, _castRadius);
        }

        private void SetCastTransform()
        {
            var selfPos = transform.position;
            selfPos += _direction * _castDitance;
            _castCenter = selfPos;
        }

        public override IEnumerator Init(Vector3 direction)
        {
            // The base Init completes before facing is set here.
            yield return base.Init(direction);

            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            var currentScale = _body.localScale;
            float directionX = 1f;
            // x = 0 counts as facing right. `_direction` becomes a unit X vector, so the center is
            // the position ± `_castDitance`. For example, at (2, 0, 0) facing left with distance
            // 1, the center is (1, 0, 0).
            if (direction.x >= 0f)
            {
                directionX = 1f;
            }
            else
            {
                directionX = -1f;
            }
            currentScale.x = directionX;
            _body.localScale = currentScale;
            _direction = new Vector3(directionX, 0f, 0f);

            // 預警圓放置位置
            var castVFX_Pos = _castVFX.transform.localPosition;
            // The warning's local X is set to the same distance used for the hit center, and Setup
            // gets the same radius the sphere check uses.
            castVFX_Pos.x = _castDitance;
            _castVFX.transform.localPosition = castVFX_Pos;
            _castVFX.Setup(_castRadius);
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        public override IEnumerator Intro()
        {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _castVFX.PlayEffect();
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return null;
        }

        public override IEnumerator Attack()
        {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            SetCastTransform();

            // The center is recomputed here, so any movement after Init changes where the hit
            // lands.
            Collider[] hits = Physics.OverlapSphere(_castCenter, _castRadius, _layerMask);

            // When nothing overlaps, the pair is closed and the coroutine ends with no sound or
            // effect.
            if (hits.Length == 0)
            {
                LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
                yield break;
            }

            // One hit sound plays per attack, however many targets are hit.
            SoundManager.Instance?.PlaySound(_hitSoundVFX_1.Key);

            foreach (var hit in hits)
            {
                var character = hit.GetComponent<Character>();
                if (character != null)
                {
                    // 打擊特效
                    var hitVFX = EffectManager.Instance.CreateVFX(_hitVFX_1, character.EffectPoint.position);
                    hitVFX.SetActive(true);
                    hitVFX.GetComponent<ParticleSystem>().Play();

                    // GetDamage takes the base damage and critical rate; its damage value and
                    // critical flag are both passed on to TakeDamage.
                    var damageData = WeaponUtils.GetDamage(_damage, _criticalRate);
                    character.TakeDamage(damageData.Damage, damageData.IsCriticalHit);
                    // Characters are damaged one frame apart; the pair is closed before each yield
                    // and reopened after it.
                    LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
                    yield return null;
                    LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
                }
            }

            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
        }

        public override IEnumerator Action1()
        {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            // Hides the warning circle shown in Intro.
            _castVFX.StopEffect();
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return null;
        }
    }
}

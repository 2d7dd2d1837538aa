/*
 * Runs a battle skill in which the character dashes sideways across the arena near the top edge
 * and damages every character swept along the path. Intro places the character a set distance
 * inside the top edge, aims the dash toward x = 0 and plays the start effects. Attack plays a
 * mirrored slash, tweens the dash, then checks a capsule from the start point to the end point for
 * hits. Action1 steps back in Z and reverses direction for another pass, and Action2 drifts a
 * short way to finish. `_direction`, `_previousPosition` and `_nextPosition` are shared between
 * these steps, so Intro or Action1 must run before Attack.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Mortal.Core;

namespace Mortal.Battle
{
    public class SkillSpecial_003 : BattleSkillController
    {
        [Header("物件參考")]
        [SerializeField][Label("施放點")] private Transform _castPoint;
        [SerializeField][Label("場景邊緣")] private GameEdge _gameEdge;

        [Header("角色特效")]
        [SerializeField][Label("進場特效")] private DropEffectVFX _introVFX;
        [SerializeField][Label("施展特效")] private ParticleSystem _castVFX;
        [SerializeField][Label("煙塵1")] private ParticleSystem _dustVFX_1;
        [SerializeField][Label("煙塵2")] private ParticleSystem _dustVFX_2;
        [Header("攻擊特效")]
        [SerializeField][Label("打擊特效")] private GameObject _hitVFX;
        [SerializeField][Label("劍光特效")] private GameObject _slashVFX;
        [Header("音效")]
        [SerializeField][Label("攻擊")] private SoundData _hitSoundVFX;
        [SerializeField][Label("咻咻聲")] private SoundData _whooshSoundVFX;

        [Header("技能設定")]
        [SerializeField][Label("最後顯示時間")][MinValue(0)] private float _lastDisplayTime = 5f;
        [SerializeField][Label("傷害")][MinValue(0)] private int _damage = 5;
        [SerializeField][Label("衝刺時間")] private float _dashDuration = 0.2f;
        [SerializeField][Label("結束移動時間")] private float _finalMoveDuration = 1f;

        [SerializeField][Label("下次位移距離Z")] private float _nextMoveZ = 1f;
        [Header("施放範圍")]
        [SerializeField][Label("邊緣距離X")] private float _edgeDistanceX = 5f;
        [SerializeField][Label("邊緣距離Z")] private float _edgeDistanceZ = 5f;
        [SerializeField][Label("攻擊半徑")][MinValue(0)] private float _castRadius = 5f;
        [SerializeField][Label("衝刺方向")] private Vector3 _direction = Vector3.zero;
        [SerializeField][Label("衝刺距離")] private float _dashDistance = 8f;

        /// <summary>
        /// Start point of the latest dash, written by Dash and used by Attack as one end of the hit
        /// capsule.
        /// </summary>
        private Vector3 _previousPosition;
        /// <summary>
        /// Dash target, set by SetInitPosition and Action1 and read by both Dash and the capsule
        /// check; it stays zero until one of those runs.
        /// </summary>
        private Vector3 _nextPosition;

        /// <summary>
        /// 衝刺
        /// </summary>
        private IEnumerator Dash()
        {
            // The start position is saved just before the tween, so the capsule covers the path
            // actually travelled, including after Action1 has moved the character.
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _previousPosition = transform.position;
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            // WaitForCompletion keeps the coroutine suspended until the tween ends, so Attack's
            // hit check runs only after the character arrives.
            yield return transform.DOMove(_nextPosition, _dashDuration).WaitForCompletion();
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            // Drawn from `_castPoint`, not the transform. With the default zero `_direction`, the
            // line has no length until SetInitPosition sets X.
            Vector3 castCenter = _castPoint.position;
            Vector3 targetPos = castCenter + _direction * _dashDistance;

            Gizmos.DrawLine(castCenter, targetPos);
            Gizmos.DrawWireSphere(castCenter, _castRadius);
        }

        /// <summary>
        /// ================================================================================================
        /// 初始化
        /// ================================================================================================
        /// </summary>
        private void SetInitPosition()
        {
            Vector3 selfPos = transform.position;
            // Only Z is replaced; with TopEdgeZ 10 and `_edgeDistanceZ` 5, the character sits at z
            // = 5 and keeps its X.
            selfPos.z = _gameEdge.TopEdgeZ - _edgeDistanceZ;
            transform.position = selfPos;
            // 設定方向
            if (selfPos.x >= 0f)
            {
                _direction.x = -1f;
            }
            else
            {
                _direction.x = 1f;
            }
            // 設定目標位置
            _nextPosition = selfPos + _direction * _dashDistance;
            // 設定角色朝向
            SetBodyScaleX();
        }

        /// <summary>
        /// 角色朝向
        /// </summary>
        private void SetBodyScaleX()
        {
            Vector3 currentScale = _body.localScale;
            // Facing is shown by the sign of scale X, which is forced to exactly ±1, replacing any
            // other magnitude.
            if (_direction.x >= 0f)
            {
                currentScale.x = 1f;
            }
            else
            {
                currentScale.x = -1f;
            }

            _body.localScale = currentScale;
        }

        /// <summary>
        /// ================================================================================================
        /// 階段
        /// ================================================================================================
        /// </summary>
        public override IEnumerator Intro()
        {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            SetInitPosition();
            _introVFX.PlayEffect();
            _dustVFX_1.Play();
            _dustVFX_2.Play();
            _castVFX.Play();
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return new WaitForSeconds(0.1f);
        }

        public override IEnumerator Attack()
        {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            // 劍光
            var slashVFX = EffectManager.Instance.CreateVFX(_slashVFX, transform.position);
            slashVFX.SetActive(true);
            Vector3 slashVFXScale = slashVFX.transform.localScale;
            if (_direction.x >= 0f)
            {
                slashVFXScale.x = 1f;
            }
            else
            {
                slashVFXScale.x = -1f;
            }
            slashVFX.transform.localScale = slashVFXScale;
            slashVFX.GetComponent<ParticleSystem>().Play();
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);

            // The Begin/End pair is closed before this nested yield, so it does not span the
            // tween; Dash opens its own pair.
            yield return Dash();

            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            SoundManager.Instance?.PlaySound(_whooshSoundVFX.Key);

            // 攻擊判定
            var previousPos = _previousPosition;
            var newPos = _nextPosition;
            // 用 OverlapCapsule 判斷過程中碰到的所有角色
            Collider[] hits = Physics.OverlapCapsule(previousPos, newPos, _castRadius, _layerMask);

            if (hits.Length > 0)
            {
                foreach (var hit in hits)
                {
                    // Colliders without a Character component are skipped; each Character found
                    // gets its own hit effect and sound.
                    Character alreadyDamagedCharacter = hit.GetComponent<Character>();
                    if (alreadyDamagedCharacter != null)
                    {
                        // 打擊特效
                        var hitVFX = EffectManager.Instance.CreateVFX(_hitVFX, alreadyDamagedCharacter.EffectPoint.position);
                        hitVFX.SetActive(true);
                        hitVFX.GetComponent<ParticleSystem>().Play();
                        SoundManager.Instance?.PlaySound(_hitSoundVFX.Key);
                        // 處理受傷硬直
                        alreadyDamagedCharacter.StateEffect.AddStiffEffect(0.15f);
                        alreadyDamagedCharacter.TakeDamage(_damage);
                    }
                }
            }
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);

            yield return null;
        }

        public override IEnumerator Action1()
        {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            _dustVFX_1.Play();
            _dustVFX_2.Play();

            // Action1 moves the character `_nextMoveZ` toward lower Z and reverses the direction.
            // From (-5, 0, 5) with a step of 1, it moves to (-5, 0, 4) with direction +1, giving a
            // target of (3, 0, 4), so repeated Attack/Action1 pairs zigzag away from the top edge.
            var currentPos = transform.position;
            currentPos.z -= _nextMoveZ;
            transform.position = currentPos;

            _direction.x *= -1f;
            _nextPosition = currentPos + _direction * _dashDistance;

            SetBodyScaleX();
            _castVFX.Play();
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return null;
        }

        public override IEnumerator Action2()
        {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamageIfOwned(this);
            // 以 X 軸移動
            float currentX = transform.position.x;
            // Moves 2 units along the current dash direction over `_finalMoveDuration`; only X is
            // tweened, so Y and Z stay put.
            float targetX = currentX + _direction.x * 2f;
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamageIfOwned(this);
            yield return transform.DOMoveX(targetX, _finalMoveDuration).WaitForCompletion();
        }
    }
}

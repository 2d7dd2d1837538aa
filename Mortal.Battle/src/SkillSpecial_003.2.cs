/*
 * Drives a dashing battle skill. SetInitPosition, called from Intro, places the object near the
 * top scene edge and points it toward x=0. Each Attack then slashes in a straight line to a
 * precomputed point and damages every Character inside a capsule spanning that dash. _direction,
 * _nextPosition and _previousPosition are shared by the coroutines: Intro or Action1 must set
 * _nextPosition before Attack runs, and Dash records _previousPosition so the capsule covers the
 * path travelled. Action1 steps back in Z and reverses the heading for another pass, and Action2
 * slides the object a short distance further along X.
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
        [Header("技能設定")]
        [SerializeField, Label("最後顯示時間"), MinValue(0)]
        private float _lastDisplayTime = 5f;
        [SerializeField, Label("傷害"), MinValue(0)]
        private int _damage = 5;
        [SerializeField, Label("衝刺時間")]
        private float _dashDuration = 0.2f;
        [SerializeField, Label("結束移動時間")]
        private float _finalMoveDuration = 1f;
        [SerializeField, Label("下次位移距離Z")]
        private float _nextMoveZ = 1f;

        [Header("施放範圍")]
        [SerializeField, Label("邊緣距離X")]
        private float _edgeDistanceX = 5f;
        [SerializeField, Label("邊緣距離Z")]
        private float _edgeDistanceZ = 5f;
        [SerializeField, Label("攻擊半徑"), MinValue(0)]
        private float _castRadius = 5f;
        [SerializeField, Label("衝刺方向")]
        private Vector3 _direction = Vector3.zero;
        [SerializeField, Label("衝刺距離")]
        private float _dashDistance = 8f;

        [Header("物件參考")]
        [SerializeField, Label("施放點")]
        private Transform _castPoint;
        [SerializeField, Label("場景邊緣")]
        private GameEdge _gameEdge;

        [Header("角色特效")]
        [SerializeField, Label("進場特效")]
        private DropEffectVFX _introVFX;
        [SerializeField, Label("施展特效")]
        private ParticleSystem _castVFX;
        [SerializeField, Label("煙塵1")]
        private ParticleSystem _dustVFX_1;
        [SerializeField, Label("煙塵2")]
        private ParticleSystem _dustVFX_2;

        [Header("攻擊特效")]
        [SerializeField, Label("打擊特效")]
        private GameObject _hitVFX;
        [SerializeField, Label("劍光特效")]
        private GameObject _slashVFX;

        [Header("音效")]
        [SerializeField, Label("攻擊")]
        private SoundData _hitSoundVFX;
        [SerializeField, Label("咻咻聲")]
        private SoundData _whooshSoundVFX;

        /// <summary>
        /// Start of the latest dash, captured in Dash so Attack can sweep from here to
        /// _nextPosition.
        /// </summary>
        private Vector3 _previousPosition;
        /// <summary>
        /// Target of the next dash: the current position plus _direction scaled by _dashDistance.
        /// </summary>
        private Vector3 _nextPosition;

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Vector3 castPointPosition = _castPoint.position;
            // Previews the dash path; with the default zero _direction the line collapses to a
            // point until a direction is set.
            Vector3 endVec = castPointPosition + (_direction * _dashDistance);
            Gizmos.DrawLine(castPointPosition, endVec);
            Gizmos.DrawWireSphere(castPointPosition, _castRadius);
        }

        /// <summary> 衝刺 </summary>
        private IEnumerator Dash()
        {
            // Recorded before the tween starts, so the capsule in Attack begins where the dash
            // began.
            _previousPosition = transform.position;
            // Waits for the DOTween move to finish, so the hit check in Attack runs only after
            // arrival.
            yield return transform.DOMove(_nextPosition, _dashDuration).WaitForCompletion();
        }

        public override IEnumerator Intro()
        {
            // Sets position, heading and the first dash target before any Attack can read them.
            SetInitPosition();
            _introVFX.PlayEffect();
            _dustVFX_1.Play();
            _dustVFX_2.Play();
            _castVFX.Play();
            yield return new WaitForSeconds(0.1f);
        }

        public override IEnumerator Attack()
        {
            GameObject hitVFX = EffectManager.Instance.CreateVFX(_slashVFX, transform.position);
            hitVFX.SetActive(true);
            Vector3 scale = hitVFX.transform.localScale;
            // Mirrors the slash effect by the heading sign with the same rule as SetBodyScaleX,
            // where zero counts as positive.
            if (_direction.x >= 0f)
                scale.x = 1f;
            else
                scale.x = -1f;
            hitVFX.transform.localScale = scale;
            hitVFX.GetComponent<ParticleSystem>().Play();

            // Blocks until the dash tween completes.
            yield return Dash();
            SoundManager.Instance?.PlaySound(_whooshSoundVFX.Key);
            Vector3 capsuleStart = _previousPosition;
            Vector3 capsuleEnd = _nextPosition;
            // A capsule from dash start to end with radius _castRadius hits everything along the
            // path, not only at the endpoint. Dashing from x=3 to x=-5 with radius 5 covers the
            // band between those points plus 5 units around it.
            Collider[] hitColliders = Physics.OverlapCapsule(capsuleStart, capsuleEnd, _castRadius, (int)_layerMask);
            if (hitColliders.Length != 0)
            {
                foreach (Collider collider in hitColliders)
                {
                    // Colliders without a Character component are ignored.
                    Character character = collider.GetComponent<Character>();
                    if (character != null)
                    {
                        GameObject hitVFX1 = EffectManager.Instance.CreateVFX(_hitVFX, character.EffectPoint.position);
                        hitVFX1.SetActive(true);
                        hitVFX1.GetComponent<ParticleSystem>().Play();
                        SoundManager.Instance?.PlaySound(_hitSoundVFX.Key);
                        // Applies a short stiffness before the damage.
                        character.StateEffect.AddStiffEffect(0.15f);
                        character.TakeDamage(_damage, false);
                    }
                }
            }
            // Finishes one frame later.
            yield return null;
        }

        public override IEnumerator Action1()
        {
            _dustVFX_1.Play();
            _dustVFX_2.Play();
            // After a dash this equals the previous _nextPosition.
            Vector3 position = transform.position;
            position.z -= _nextMoveZ;
            transform.position = position;
            // Reverses the heading, and the new target is built from the shifted position. After
            // dashing from x=3 to x=-5 with distance 8, the next target is x=3 again, _nextMoveZ
            // lower in Z.
            _direction.x *= -1f;
            _nextPosition = position + (_direction * _dashDistance);
            SetBodyScaleX();
            _castVFX.Play();
            yield return null;
        }

        public override IEnumerator Action2()
        {
            // Moves 2 units further along the current heading, for example from x=3 heading +1 to
            // x=5; only X changes.
            float xPosition = transform.position.x + (_direction.x * 2f);
            yield return transform.DOMoveX(xPosition, _finalMoveDuration).WaitForCompletion();
        }

        private void SetInitPosition()
        {
            Vector3 position = transform.position;
            // Places the object _edgeDistanceZ inside the top edge while keeping X and Y.
            position.z = _gameEdge.TopEdgeZ - _edgeDistanceZ;
            transform.position = position;

            // Heads toward x=0. At x=3 the direction becomes -1, so with distance 8 the first
            // target is x=-5; at exactly x=0 the heading is also negative.
            if (position.x >= 0f)
                _direction.x = -1f;
            else
                _direction.x = 1f;

            _nextPosition = position + (_direction * _dashDistance);
            SetBodyScaleX();
        }

        private void SetBodyScaleX()
        {
            // Mirrors _body by the sign of the heading, changing only its local X scale.
            Vector3 scale = _body.localScale;
            if (_direction.x >= 0f)
                scale.x = 1f;
            else
                scale.x = -1f;
            _body.localScale = scale;
        }
    }
}

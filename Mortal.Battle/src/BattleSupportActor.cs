/*
 * Drives a support character's animation. It plays named Animator states for throwing and leaving,
 * turns the body toward a point by flipping its X scale, and relays the OnAttack event of a
 * CharacterAnimationEvent as OnThrow. Callers play the throw and act when OnThrow fires; Leave
 * then waits, plays the exit state and destroys the object.
 */
using System;
using System.Collections;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mortal.Battle
{
    /// <summary>
    /// 支援角色：播放出手 / 離場動畫，並在動畫事件的時點觸發實際行為
    /// </summary>
    public class BattleSupportActor : MonoBehaviour
    {
        /// <summary>
        /// Starts with an empty handler, so invoking it never hits a null delegate even with no
        /// outside subscribers.
        /// </summary>
        public event Action OnThrow = () => { };

        [SerializeField, Label("動畫")]
        private Animator _animator;

        [SerializeField, Label("動畫事件")]
        private CharacterAnimationEvent _animationEvent;

        [SerializeField, Label("發射點(空白則使用自身位置)")]
        private Transform _launchPoint;

        [SerializeField, Label("鏡頭焦點(空白則使用自身位置)")]
        private Transform _focusPoint;

        [SerializeField, Label("翻轉物件")]
        private Transform _body;

        [SerializeField, FormerlySerializedAs("_throwTrigger"), Label("丟擲動畫狀態名稱")]
        private string _throwState = "Throw";

        [SerializeField, FormerlySerializedAs("_exitTrigger"), Label("離場動畫狀態名稱(空白則直接消失)")]
        private string _exitState = "";

        [SerializeField, Label("離場動畫秒數")]
        private float _exitDuration = 0.5f;

        [SerializeField, Label("圖片預設面向右")]
        private bool _defaultFaceRight = true;

        public Transform LaunchPoint => _launchPoint != null ? _launchPoint : transform;
        public Transform FocusPoint => _focusPoint != null ? _focusPoint : transform;

        /// <summary>
        /// True when the sign of the body's X scale matches the default facing: with
        /// _defaultFaceRight true, a scale.x of -1 gives false. C# evaluates &gt;= before ==.
        /// Without a body, the default facing is reported.
        /// </summary>
        public bool IsFacingRight =>
            _body != null ? _body.localScale.x >= 0f == _defaultFaceRight : _defaultFaceRight;

        private void Awake()
        {
            if (_animator == null)
            {
                _animator = GetComponentInChildren<Animator>();
            }

            if (_animationEvent == null)
            {
                _animationEvent = GetComponentInChildren<CharacterAnimationEvent>();
            }

            // Subscribed in Awake and removed in OnDestroy; without the event component, OnThrow
            // is never raised.
            if (_animationEvent != null)
            {
                _animationEvent.OnAttack += HandleAttack;
            }
            else
            {
                Debug.LogWarning($"[BattleSupportActor] {name} 沒有 CharacterAnimationEvent，無法接收出手的動畫事件");
            }
        }

        private void OnDestroy()
        {
            if (_animationEvent != null)
            {
                _animationEvent.OnAttack -= HandleAttack;
            }
        }

        /// <summary>
        /// 面向指定位置
        /// </summary>
        public void FaceTo(Vector3 position)
        {
            if (_body == null) return;

            var dx = position.x - transform.position.x;
            // A target at the same X keeps the current facing.
            if (Mathf.Approximately(dx, 0f)) return;

            var faceRight = dx > 0f;
            var scale = _body.localScale;
            // Keeps the scale magnitude and sets only its sign, which is positive when the wanted
            // side equals the default. For example, default right with a target to the left gives
            // -|x|.
            scale.x = Mathf.Abs(scale.x) * (faceRight == _defaultFaceRight ? 1f : -1f);
            _body.localScale = scale;
        }

        public void PlayThrow()
        {
            PlayState(_throwState);
        }

        /// <summary>
        /// 播放離場動畫後銷毀本物件
        /// </summary>
        public void Leave(float delay)
        {
            StartCoroutine(LeaveRoutine(delay));
        }

        private IEnumerator LeaveRoutine(float delay)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }

            // When the exit state is empty or missing, the object is destroyed right after the
            // delay without waiting _exitDuration.
            if (PlayState(_exitState))
            {
                yield return new WaitForSeconds(_exitDuration);
            }

            Destroy(gameObject);
        }

        private bool PlayState(string stateName)
        {
            // Returns false without playing when the Animator is missing or the name is empty; an
            // unknown state logs an error and also returns false.
            if (_animator == null || string.IsNullOrEmpty(stateName)) return false;

            var hash = Animator.StringToHash(stateName);
            if (!_animator.HasState(0, hash))
            {
                Debug.LogError($"[BattleSupportActor] {name} 的 Animator Controller 找不到狀態 {stateName}");
                return false;
            }

            // Jumps layer 0 straight to the state from its start, so a second call restarts the
            // animation.
            _animator.Play(hash, 0, 0f);
            return true;
        }

        private void HandleAttack()
        {
            OnThrow();
        }
    }
}

/*
 * Slides a UI RectTransform between two anchored positions with DOTween. The origin is captured
 * once in Awake. The standby position is computed in OnEnable as the current anchored position
 * plus a configured offset, and the panel is snapped there on each enable. Callers can jump to
 * either position at once, or yield on the Move coroutines, which tween there and return when the
 * tween completes. MovePanel starts no coroutines itself, so the caller's StartCoroutine decides
 * how long a move lives.
 */
using System.Collections;
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    public class MovePanel : MonoBehaviour
    {

        [Header("設定")]
        [SerializeField, Label("準備位置偏移量")]
        private Vector3 _standbyOffset = Vector3.zero;
        [SerializeField, Label("移動時間")]
        private float _moveDuration = 1.0f;
        [SerializeField, Label("移動曲線")]
        private Ease _moveEaseType = Ease.Linear;
        private RectTransform _rectTransform;
        private Vector3 _originAnchoredPosition;
        /// <summary>
        /// Standby target. It is recomputed on every OnEnable from wherever the panel sits at that
        /// moment, so it equals origin plus offset only if the panel is at its origin when enabled.
        /// </summary>
        private Vector3 _standbyAhcoredPosition;

        public Vector3 OriginAnchoredPosition => _originAnchoredPosition;
        public Vector3 StandByAnchoredPosition => _standbyAhcoredPosition;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _originAnchoredPosition = _rectTransform.anchoredPosition;
        }

        private void OnEnable()
        {
            SetStandByPosition();
        }

        /// <summary>
        /// Awake runs before the first OnEnable, so _rectTransform is already set here.
        /// anchoredPosition is a Vector2, so the z offset stays in the stored value but is dropped
        /// when written back. Example: at (0, 100) with offset (0, 300, 5), the standby is (0, 400,
        /// 5) and the panel lands at (0, 400).
        /// </summary>
        private void SetStandByPosition()
        {
            _standbyAhcoredPosition = _rectTransform.anchoredPosition;
            _standbyAhcoredPosition.x += _standbyOffset.x;
            _standbyAhcoredPosition.y += _standbyOffset.y;
            _standbyAhcoredPosition.z += _standbyOffset.z;

            _rectTransform.anchoredPosition = _standbyAhcoredPosition;
        }

        /// <summary>
        /// 重設到結束位置
        /// </summary>
        public void ResetToOrigin()
        {
            // _rectTransform is only assigned in Awake, so calls made before the object has ever
            // been active do nothing.
            if (_rectTransform == null) { return; }

            _rectTransform.anchoredPosition = _originAnchoredPosition;
        }

        /// <summary>
        /// 重設到準備位置
        /// </summary>
        public void ResetToStandby()
        {
            if (_rectTransform == null) { return; }

            _rectTransform.anchoredPosition = _standbyAhcoredPosition;
        }

        /// <summary>
        /// 移到結束位置
        /// </summary>
        /// <param name="ignoreTimeScale"></param>
        /// <returns></returns>
        public IEnumerator MoveToOrigin(bool ignoreTimeScale = false)
        {
            // Delegates to the three-argument overload with the inspector duration and ease.
            // Yielding the nested enumerator runs it to completion inside the caller's coroutine.
            yield return MoveToOrigin(_moveDuration, _moveEaseType, ignoreTimeScale);
        }

        /// <summary>
        /// 移到結束位置
        /// </summary>
        /// <param name="ignoreTimeScale"></param>
        /// <returns></returns>
        public IEnumerator MoveToOrigin(float duration, Ease ease, bool ignoreTimeScale = false)
        {
            if (_rectTransform == null) { yield break; }

            // SetUpdate(true) makes the tween run on unscaled time, so the panel still moves when
            // Time.timeScale is 0. False keeps it tied to the time scale.
            var tween = _rectTransform
                .DOAnchorPos(_originAnchoredPosition, duration)
                .SetEase(ease)
                .SetUpdate(ignoreTimeScale);

            // WaitForCompletion suspends the coroutine until the tween finishes, so the caller
            // resumes only once the panel has arrived.
            yield return tween.WaitForCompletion();
        }

        /// <summary>
        /// 移到準備位置
        /// </summary>
        /// <param name="ignoreTimeScale"></param>
        /// <returns></returns>
        public IEnumerator MoveToStandby(bool ignoreTimeScale = false)
        {
            if (_rectTransform == null) { yield break; }

            // Same tween as MoveToOrigin, but it always uses the inspector duration and ease; no
            // overload takes them as arguments.
            var tween = _rectTransform
                .DOAnchorPos(_standbyAhcoredPosition, _moveDuration)
                .SetEase(_moveEaseType)
                .SetUpdate(ignoreTimeScale);

            yield return tween.WaitForCompletion();
        }

        /// <summary>
        /// 移動到指定位置
        /// </summary>
        /// <param name="position"></param>
        /// <param name="duration"></param>
        /// <param name="easeType"></param>
        /// <returns></returns>
        public IEnumerator LocalMoveTo(Vector3 position, float duration, Ease easeType)
        {
            if (_rectTransform == null) { yield break; }

            // There is no SetUpdate call, so this tween follows DOTween's default update mode
            // instead of taking an ignoreTimeScale choice. The target is any anchored position,
            // not tied to origin or standby.
            var tween = _rectTransform
                .DOAnchorPos(position, duration)
                .SetEase(easeType);

            yield return tween.WaitForCompletion();
        }
    }
}

/*
 * Slides a UI RectTransform between two anchored positions, an origin and a standby position,
 * using DOTween. The origin is captured once in Awake. The standby position is recomputed on every
 * enable as the current anchored position plus a serialized offset, and the panel is placed there
 * at once. The Move methods are coroutines that wait for the tween to finish, while the Reset
 * methods jump to a position immediately.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

namespace Mortal.Core
{
    public class MovePanel : MonoBehaviour
    {
        [Header("設定")]
        [SerializeField, NaughtyAttributes.Label("準備位置偏移量")] private Vector3 _standbyOffset = Vector3.zero;
        [SerializeField, NaughtyAttributes.Label("移動時間")] private float _moveDuration = 1;
        [SerializeField, NaughtyAttributes.Label("移動曲線")] private Ease _moveEaseType = Ease.Linear;

        private RectTransform _rectTransform;
        /// <summary>
        /// Taken from the anchored position the panel has when Awake runs, before OnEnable moves it
        /// to standby.
        /// </summary>
        private Vector3 _originAnchoredPosition;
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
        /// Builds the standby position from the position at enable time plus _standbyOffset. For
        /// example, origin (0, 0) with offset (0, -200, 0) gives (0, -200), and the panel is placed
        /// there.
        /// </summary>
        private void SetStandByPosition()
        {
            _standbyAhcoredPosition = _rectTransform.anchoredPosition;

            _standbyAhcoredPosition.x += _standbyOffset.x;
            _standbyAhcoredPosition.y += _standbyOffset.y;
            _standbyAhcoredPosition.z += _standbyOffset.z;

            // anchoredPosition is a Vector2, so any z part of the offset is dropped here.
            _rectTransform.anchoredPosition = _standbyAhcoredPosition;
        }

        public void ResetToOrigin()
        {
            // _rectTransform is null until Awake has run, so calls made before that do nothing.
            if (_rectTransform == null)
            {
                return;
            }
            _rectTransform.anchoredPosition = _originAnchoredPosition;            
        }

        public void ResetToStandby()
        {
            if (_rectTransform == null)
            {
                return;
            }
            _rectTransform.anchoredPosition = _standbyAhcoredPosition;
        }

        public IEnumerator MoveToOrigin(bool ignoreTimeScale = false)
        {
            // Uses the serialized duration and ease.
            yield return MoveToOrigin(_moveDuration, _moveEaseType, ignoreTimeScale);
        }

        public IEnumerator MoveToOrigin(float duration, Ease ease, bool ignoreTimeScale = false)
        {
            if (_rectTransform == null)
            {
                yield break;
            }

            Tween tween = _rectTransform
                .DOAnchorPos(_originAnchoredPosition, duration)
                .SetEase(ease)
                .SetUpdate(ignoreTimeScale);
            yield return tween.WaitForCompletion();
        }

        public IEnumerator MoveToStandby(bool ignoreTimeScale = false)
        {
            if (_rectTransform == null)
            {
                yield break;
            }

            Tween tween = _rectTransform
                .DOAnchorPos(_standbyAhcoredPosition, _moveDuration)
                .SetEase(_moveEaseType)
                .SetUpdate(ignoreTimeScale);
            yield return tween.WaitForCompletion();
        }

        /// <summary>
        /// Tweens to any anchored position. No update mode is set, so the tween follows the scaled
        /// time DOTween uses by default.
        /// </summary>
        public IEnumerator LocalMoveTo(Vector3 position, float duration, Ease easeType)
        {
            if (_rectTransform == null)
            {
                yield break;
            }
            Tween tween = _rectTransform
                .DOAnchorPos(position, duration)
                .SetEase(easeType);
            yield return tween.WaitForCompletion();
        }
    }
}

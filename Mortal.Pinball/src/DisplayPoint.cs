/*
 * Shows a floating score label at a world position. Play sets the text and colour, projects the
 * jittered start point onto the canvas, and builds a DOTween sequence: the label pops up in scale
 * while fading in, slides upward along a curve, holds, then fades and shrinks before it hands
 * itself back to GenericObjectPool. World Space canvases are handled by transforming into the
 * canvas's own local frame, and screen-space canvases go through RectTransformUtility. Awake must
 * run before Play, because it caches the RectTransform and the base font size. LateUpdate keeps
 * world-space labels turned toward the camera given to Play, and OnDisable kills any running
 * sequence.
 */
using System;
using DG.Tweening;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Pinball
{
    /// <summary>
    /// 飄字顯示時的顏色主題。
    /// </summary>
    public enum DisplayTypeEum
    {
        /// <summary>
        /// Play's switch has no default branch, so a value outside these three keeps whatever
        /// colour the pooled label had last time.
        /// </summary>
        Normal,
        Bonus,
        Break
    }

    /// <summary>
    /// 將世界座標投影為 UI 飄字，播放放大/上浮/淡出動畫後回池。
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class DisplayPoint : MonoBehaviour
    {
        [Header("Anim")]
        /// <summary> 整體上浮距離（世界單位）。 </summary>
        [SerializeField] private float _riseDistance = 1.2f;
        /// <summary> 動畫總時長（秒）。 </summary>
        [SerializeField] private float _duration = 0.8f;
        /// <summary> 停留時間（秒）。 </summary>
        [SerializeField] private float _holdTime = 0.05f;
        /// <summary> 進場縮放倍率。 </summary>
        [SerializeField] private float _scaleIn = 1.15f;
        /// <summary> 出場縮放倍率。 </summary>
        [SerializeField] private float _scaleOut = 0.9f;
        /// <summary>
        /// Maps normalized rise time (0..1) to the interpolation factor. Because Play uses
        /// LerpUnclamped, a curve value of 1.1 places the label 10% beyond the end point instead of
        /// clamping.
        /// </summary>
        [SerializeField] private AnimationCurve _verticalCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        [Header("Style")]
        [SerializeField] private Color _normalColor = Color.white;
        [SerializeField] private Color _bonusColor = new Color(1.0f, 0.85f, 0.20f);
        [SerializeField] private Color _breakColor = new Color(1.0f, 0.85f, 0.20f);

        [Header("Refs")]
        [SerializeField] private TMPro.TextMeshProUGUI tmp;
        [SerializeField] private Canvas _canvas;
        [SerializeField] private CanvasGroup _canvasGroup;

        /// <summary> 本生飄字 RectTransform 快取。 </summary>
        private RectTransform _rt;
        /// <summary> 本生飄字動畫 Tween 序列。 </summary>
        private Sequence _seq;
        /// <summary> 觸發時傳入的相機引用。 </summary>
        private Camera _cam;
        /// <summary> 本生飄字的起始世界座標。 </summary>
        private Vector3 _worldStart;

        /// <summary>
        /// Read once in Awake and reapplied at the start of every Play, so a reused pooled label
        /// starts from the authored size.
        /// </summary>
        private float _baseFontSize;

        /// <summary>
        /// 快取 RectTransform、CanvasGroup、TMP，並推導 Canvas 與原始字號。
        /// </summary>
        void Awake()
        {
            _rt = this.GetComponent<RectTransform>();

            if (!_canvasGroup)
            {
                _canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            if (!tmp)
            {
                tmp = GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
            }

            if (!_canvas)
            {
                // Prefers the canvas the text reports. If there is none, it uses the nearest
                // parent Canvas, including inactive ones.
                _canvas = tmp && tmp.canvas ? tmp.canvas : GetComponentInParent<Canvas>(true);
            }

            // By this point tmp must have been assigned or found, because fontSize is read without
            // a null check.
            _baseFontSize = tmp.fontSize;
        }

        /// <summary>
        /// World Space Canvas 每幀面朝相機，避免飄字在機台斜角上看起來劈岔。
        /// </summary>
        void LateUpdate()
        {
            // World Space Canvas 自動面朝相機，避免機台斜角讓飄字劈岔。
            if (_cam && _rt && _canvas && _canvas.renderMode == RenderMode.WorldSpace)
            {
                // Copying the camera's forward, rather than aiming at the camera position, keeps
                // the label parallel to the view plane.
                _rt.forward = _cam.transform.forward;
            }
        }

        /// <summary>
        /// 物件停用時取消正在進行的飄字序列。
        /// </summary>
        private void OnDisable()
        {
            _seq?.Kill();
            _seq = null;
        }

        /// <summary>
        /// 以指定類型播放飄字：放大 → 上浮 → 淡出 → 回池。
        /// </summary>
        public void Play(Camera cam, Vector3 worldPos, string text, DisplayTypeEum type, float randomXZJitter = 0.10f)
        {
            _cam = cam;
            // Each of x and z is offset by up to ±randomXZJitter (±0.10 by default) while height
            // is left alone, so labels spawned at the same hit point spread apart.
            _worldStart = worldPos + new Vector3(
                UnityEngine.Random.Range(-randomXZJitter, randomXZJitter),
                0f,
                UnityEngine.Random.Range(-randomXZJitter, randomXZJitter)
            );

            tmp.SetText(text);

            switch (type)
            {
                case DisplayTypeEum.Normal:
                    tmp.color = _normalColor;
                    break;
                case DisplayTypeEum.Bonus:
                    tmp.color = _bonusColor;
                    break;
                case DisplayTypeEum.Break:
                    tmp.color = _breakColor;
                    break;
            }

            tmp.fontSize = _baseFontSize;
            // A previous run ends at alpha 0 and scale _scaleOut, so both are reset here before
            // the new sequence animates from known values.
            _canvasGroup.alpha = 0f;
            _rt.localScale = Vector3.one;

            // Must run before anchoredPosition is read as the rise start point below.
            UpdateWorldToCanvasPosition(_worldStart);

            // Killing the old sequence on reuse stops its OnComplete from returning this label to
            // the pool partway through the new animation.
            _seq?.Kill();
            _seq = DOTween.Sequence();

            // 放大 + 上浮
            _seq.Append(_rt.DOScale(_scaleIn, 0.12f).SetEase(Ease.OutBack, 2f));

            // Both end points are projected once here. If the camera moves during the rise, the
            // label keeps sliding between the original canvas positions.
            var worldEnd = _worldStart + Vector3.up * _riseDistance;
            Vector2 startAnchored = _rt.anchoredPosition;
            Vector2 endAnchored = WorldToCanvasAnchored(worldEnd);

            // 淡入
            _seq.Join(_canvasGroup.DOFade(1f, 0.10f));

            // 垂直用曲線做 ease
            _seq.Append(DOVirtual.Float(0f, 1f, _duration, val =>
            {
                var e = _verticalCurve.Evaluate(val);
                _rt.anchoredPosition = Vector2.LerpUnclamped(startAnchored, endAnchored, e);
            }));

            // With defaults the timeline is 0.12 s pop (fade-in runs in parallel), 0.8 s rise,
            // 0.05 s hold and 0.18 s fade-out, about 1.15 s in total.
            _seq.AppendInterval(_holdTime);

            // 淡出 + 回縮
            _seq.Append(_canvasGroup.DOFade(0f, 0.18f));
            _seq.Join(_rt.DOScale(_scaleOut, 0.18f).SetEase(Ease.InCubic));

            _seq.OnComplete(() =>
            {
                // The pool return is the last step, so the label stays active until the fade-out
                // ends.
                GenericObjectPool<DisplayPoint>.Instance.ReturnToPool(this);
            });
        }

        /// <summary>
        /// 將世界座標換算成 Canvas 自家 anchoredPosition（World/相機空間/覆蓋）。
        /// </summary>
        /// <param name="worldPos">世界座標。</param>
        private void UpdateWorldToCanvasPosition(Vector3 worldPos)
        {
            // 世界點若在相機背後（z<=0），取相機前方一點避免轉換失敗
            if (_cam.WorldToViewportPoint(worldPos).z <= 0f)
            {
                // Replaces the point with one 0.5 units in front of the camera, which keeps the
                // projection from mirroring behind the view.
                worldPos = _cam.transform.position + _cam.transform.forward * 0.5f;
            }

            if (_canvas.renderMode == RenderMode.WorldSpace)
            {
                // WorldSpace 的 Canvas 可直接把世界座標轉到它自己的二維座標系
                Vector3 local = _canvas.transform.InverseTransformPoint(worldPos);
                _rt.anchoredPosition = new Vector2(local.x, local.y);
                return;
            }

            // 其他模式：先轉成螢幕點，再用 RectTransformUtility 換到 Canvas 的本地座標
            Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(_cam, worldPos);
            // Overlay canvases need a null camera for the conversion, and ScreenSpaceCamera
            // canvases need their own render camera.
            Camera eventCam = (_canvas.renderMode == RenderMode.ScreenSpaceCamera) ? _canvas.worldCamera : null;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _canvas.transform as RectTransform, screenPos, eventCam, out Vector2 local2D);

            _rt.anchoredPosition = local2D;
        }

        /// <summary>
        /// 將世界座標轉換為對應 Canvas 模式下的 anchoredPosition。
        /// </summary>
        private Vector2 WorldToCanvasAnchored(Vector3 worldPos)
        {
            // Uses the same projection rules as UpdateWorldToCanvasPosition, but returns the
            // result instead of assigning it, so Play can compute the rise end point without
            // moving the label.
            if (_cam.WorldToViewportPoint(worldPos).z <= 0f)
            {
                worldPos = _cam.transform.position + _cam.transform.forward * 0.5f;
            }

            if (_canvas.renderMode == RenderMode.WorldSpace)
            {
                Vector3 local = _canvas.transform.InverseTransformPoint(worldPos);
                return new Vector2(local.x, local.y);
            }

            Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(_cam, worldPos);
            Camera eventCam = (_canvas.renderMode == RenderMode.ScreenSpaceCamera) ? _canvas.worldCamera : null;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _canvas.transform as RectTransform, screenPos, eventCam, out Vector2 local2D);

            return local2D; // 直接吃 anchoredPosition（以Canvas為錨點）
        }
    }
}

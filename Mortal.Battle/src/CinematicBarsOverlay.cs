/*
 * Draws black letterbox bars at the top and bottom of the screen on an overlay canvas it builds
 * itself. Instance creates the GameObject on first access and moves it into the battle scene.
 * CloseIfExists only acts on an instance that already exists and is open. Open and Close are
 * coroutines that tween one progress value toward 1 or 0, and ApplyProgress turns that value into
 * anchors for both bars. Each new move kills the previous tween, so the latest call wins.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    /// <summary>
    /// 電影上下黑幕。
    ///
    /// 開關只動兩條 anchor（0 = 不可見、1 = 完整顯示）。
    /// 背景用 Overlay 模式，sortingOrder 必定蓋過世界與戰鬥 UI。
    /// </summary>
    public class CinematicBarsOverlay : MonoBehaviour
    {
        /// <summary>
        /// Overlay canvases with a higher sortingOrder draw on top, so a large value keeps the bars
        /// above the other overlay UI.
        /// </summary>
        private const int _sortingOrder = 31000;
        private const float _closeDuration = 0.3f;
        private static CinematicBarsOverlay _instance;
        /// <summary>
        /// The fraction of screen height each bar covers when fully open. Open clamps it to 0–0.5,
        /// and at 0.5 the two bars meet in the middle.
        /// </summary>
        private float _height = 0.1f;
        private RectTransform _topBar;
        private RectTransform _bottomBar;
        private Tween _tween;
        /// <summary>0 = 上下條都不可見、1 = 可見</summary>
        private float _progress;

        public static CinematicBarsOverlay Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("CinematicBarsOverlay");
                    UtilsClass.MoveToBattleScene(go);
                    _instance = go.AddComponent<CinematicBarsOverlay>();
                }
                return _instance;
            }
        }

        /// <summary>是否正在顯示（含動畫中途降落）</summary>
        public bool IsOpen => _progress > 0f;

        /// <summary>
        /// 收掉已經存在的 CinematicBars。
        /// 不存在就什麼都不做，不會順手 New 出來。
        /// </summary>
        public static void CloseIfExists()
        {
            if (_instance != null && _instance.IsOpen)
            {
                // The close runs as a coroutine on the instance itself, so the caller need not be
                // a MonoBehaviour and does not wait for it.
                _instance.StartCoroutine(_instance.Close(_closeDuration));
            }
        }

        private void Awake()
        {
            var canvas = gameObject.AddComponent<Canvas>();
            // 直接寫帶 Overlay 的 RenderMode，不開 overrideSorting。
            // 開 overrideSorting 會把 sortingOrder 掛到 root Canvas 上，底下 bar 自己的 0 order 會蓋掉它。
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = _sortingOrder;
            _topBar = CreateBar("TopBar");
            _bottomBar = CreateBar("BottomBar");
            // Starts fully retracted, so both bars sit just off screen until Open runs.
            ApplyProgress(0f);
        }

        private void OnDestroy()
        {
            _tween?.Kill();
            // Clears the static only when it points at this object, so the next Instance access
            // builds a fresh overlay.
            if (_instance == this) _instance = null;
        }

        public IEnumerator Open(float height, float duration, Ease ease)
        {
            _height = Mathf.Clamp(height, 0f, 0.5f);
            yield return MoveTo(1f, duration, ease);
        }

        public IEnumerator Close(float duration, Ease ease = Ease.InQuad)
        {
            yield return MoveTo(0f, duration, ease);
        }

        private IEnumerator MoveTo(float target, float duration, Ease ease)
        {
            _tween?.Kill();
            // A zero or negative duration jumps straight to the target and skips the tween.
            if (duration <= 0f)
            {
                ApplyProgress(target);
                yield break;
            }
            // SetLink ties the tween to this GameObject, so DOTween kills it when the object is
            // destroyed.
            _tween = DOTween.To(() => _progress, ApplyProgress, target, duration)
                .SetEase(ease)
                .SetLink(gameObject);
            yield return _tween.WaitForCompletion();
        }

        private void ApplyProgress(float progress)
        {
            _progress = progress;
            // Example with _height 0.1. At progress 0 the offset is 0.1, so the top bar spans y
            // 1.0–1.1 and the bottom bar spans -0.1–0, both off screen. At progress 1 the offset
            // is 0, so the bars span 0.9–1.0 and 0–0.1.
            float offset = _height * (1f - progress);
            _topBar.anchorMin = new Vector2(0f, 1f - _height + offset);
            _topBar.anchorMax = new Vector2(1f, 1f + offset);
            _bottomBar.anchorMin = new Vector2(0f, -offset);
            _bottomBar.anchorMax = new Vector2(1f, _height - offset);
        }

        private RectTransform CreateBar(string barName)
        {
            var go = new GameObject(barName);
            go.transform.SetParent(transform, false);
            var image = go.AddComponent<Image>();
            image.color = Color.black;
            // Bars ignore raycasts, so UI under them can still be clicked.
            image.raycastTarget = false;
            var rect = image.rectTransform;
            // Zero offsets make the rect match its anchors exactly, so ApplyProgress alone
            // controls each bar's position and size.
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            return rect;
        }
    }
}

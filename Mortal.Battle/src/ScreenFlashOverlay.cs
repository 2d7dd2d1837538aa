/*
 * Lazily creates a full-screen colour overlay that sits on its own top-sorted canvas, and fades it
 * in and out through a CanvasGroup. Instance builds the GameObject the first time it is used.
 * Awake builds the canvas and a stretched child Image. FadeIn and FadeOut each cancel any running
 * fade before starting their own.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    /// <summary>
    /// 全螢幕閃光/變色遮罩（使用 CanvasGroup 交給 DOTween 控制）。
    /// 預設產生於 Battle scene。
    /// </summary>
    public class ScreenFlashOverlay : MonoBehaviour
    {
        /// <summary>
        /// A high sorting order puts this overlay canvas above overlay canvases with a lower order.
        /// </summary>
        private const int _sortingOrder = 32000;
        private static ScreenFlashOverlay _instance;

        private CanvasGroup _canvasGroup;
        private Image _image;

        public static ScreenFlashOverlay Instance
        {
            get
            {
                // A destroyed instance also compares equal to null, so a new overlay is created
                // after the old one is gone.
                if (_instance == null)
                {
                    var go = new GameObject("ScreenFlashOverlay");
                    UtilsClass.MoveToBattleScene(go);
                    // AddComponent runs Awake right away on this active object, so the canvas and
                    // image exist before Instance returns.
                    _instance = go.AddComponent<ScreenFlashOverlay>();
                }
                return _instance;
            }
        }

        private void Awake()
        {
            // 獨立 Canvas，永遠最上層
            var canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = _sortingOrder;

            _canvasGroup = gameObject.AddComponent<CanvasGroup>();
            _canvasGroup.alpha = 0;
            // The overlay neither blocks nor takes input, so clicks still reach the UI underneath.
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;

            var child = new GameObject("Flash");
            child.transform.SetParent(transform, false);
            _image = child.AddComponent<Image>();
            _image.raycastTarget = false;

            var rect = _image.rectTransform;
            // Anchors at 0 and 1 with zero offsets stretch the image over the whole canvas.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }

        private void OnDestroy()
        {
            _canvasGroup.DOKill();
            // Clears the static reference only if it still points to this object, so the next
            // Instance call builds a new overlay.
            if (_instance == this) _instance = null;
        }

        public IEnumerator FadeIn(Color color, float duration)
        {
            _image.color = color;
            // Killing the running tween first lets a new fade replace one that is half done,
            // instead of the two fighting over alpha.
            _canvasGroup.DOKill();
            yield return _canvasGroup.DOFade(1f, duration).WaitForCompletion();
        }

        public IEnumerator FadeOut(float duration)
        {
            _canvasGroup.DOKill();
            yield return _canvasGroup.DOFade(0f, duration).WaitForCompletion();
        }
    }
}

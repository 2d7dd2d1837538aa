/*
 * Shows full-screen sprite overlays on a screen-space canvas that sorts above other UI, loading
 * each sprite from Addressables by address and fading it in and out with DOTween. Show loads the
 * addresses one after another through ShowOne, then hides the batch after a delay, either inline
 * or in a separate coroutine. Hide removes images by address, or every image when given none. All
 * live images sit in one dictionary keyed by address. An image is faded out and its asset handle
 * released only while the dictionary still maps its address to that exact instance.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Mortal.Combat
{
    public class CombatOverlayImageController : MonoBehaviour
    {
        /// <summary>
        /// Canvas sorting order applied in Awake; the default of 5000 draws the overlay above
        /// canvases with lower orders.
        /// </summary>
        [SerializeField]
        [Label("排序")]
        private int _sortingOrder = 5000;

        /// <summary>
        /// When true, Awake adds a GraphicRaycaster and each created image catches raycasts, so
        /// clicks under a visible overlay are swallowed.
        /// </summary>
        [SerializeField]
        [Label("阻擋點擊")]
        private bool _blockRaycasts = true;

        /// <summary>
        /// Set by the most recent Awake and cleared in OnDestroy only if it still points at this
        /// object.
        /// </summary>
        public static CombatOverlayImageController Instance { get; private set; }

        private RectTransform _container;
        /// <summary>
        /// At most one live image per address: showing an address again replaces and releases the
        /// previous image.
        /// </summary>
        private readonly Dictionary<string, OverlayImage> _images = new Dictionary<string, OverlayImage>();

        /// <summary>
        /// Reuses an existing Canvas and CanvasScaler if present, and only adds what is missing. A
        /// scaler that is already attached keeps its own settings.
        /// </summary>
        private void Awake()
        {
            Instance = this;

            Canvas canvas = gameObject.GetComponent<Canvas>();
            if (canvas == null)
            {
                canvas = gameObject.AddComponent<Canvas>();
            }

            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.overrideSorting = true;
            canvas.sortingOrder = _sortingOrder;

            if (gameObject.GetComponent<CanvasScaler>() == null)
            {
                CanvasScaler scaler = gameObject.AddComponent<CanvasScaler>();
                // With match 0.5 at 1920x1080, width and height weigh equally when scaling to
                // other screen sizes.
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1920, 1080);
                scaler.matchWidthOrHeight = 0.5f;
            }

            if (_blockRaycasts && gameObject.GetComponent<GraphicRaycaster>() == null)
            {
                gameObject.AddComponent<GraphicRaycaster>();
            }

            _container = (RectTransform)transform;
        }

        /// <summary>
        /// Releases every remaining image without fading, because tweens and coroutines cannot
        /// finish once the object is gone.
        /// </summary>
        private void OnDestroy()
        {
            foreach (OverlayImage item in _images.Values)
            {
                ReleaseImage(item);
            }

            _images.Clear();
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Shows the addresses in order and waits out each fade-in before the next starts. With
        /// fadeIn 0.5, interval 0.2 and three addresses, the last image is fully shown after about
        /// 1.9 seconds plus load time. A duration of 0 or less leaves the images up until Hide is
        /// called. With waitHide, the caller's coroutine also waits through the duration and the
        /// fade-out.
        /// </summary>
        public IEnumerator Show(
            IList<string> addresses,
            float fadeIn,
            float interval,
            float duration,
            float fadeOut,
            bool preserveAspect,
            bool waitHide,
            SoundData sound = null)
        {
            if (addresses == null || addresses.Count == 0)
            {
                yield break;
            }

            List<OverlayImage> shown = new List<OverlayImage>();
            for (int i = 0; i < addresses.Count; i++)
            {
                string address = addresses[i];
                yield return ShowOne(address, fadeIn, preserveAspect, sound);
                // A failed load or an empty address leaves no entry, so that address is kept out
                // of the batch to hide. If an address repeats in the list, the earlier item is
                // still listed, but HideItems skips it because it was replaced.
                if (!string.IsNullOrEmpty(address) && _images.TryGetValue(address, out OverlayImage shownItem))
                {
                    shown.Add(shownItem);
                }
                if (i < addresses.Count - 1 && interval > 0f)
                {
                    yield return new WaitForSeconds(interval);
                }
            }

            if (duration <= 0f || shown.Count == 0)
            {
                yield break;
            }

            if (waitHide)
            {
                yield return new WaitForSeconds(duration);
                yield return HideItems(shown, fadeOut);
            }
            else
            {
                // Runs on this component, so the caller resumes at once and the timer stops if the
                // object is destroyed.
                StartCoroutine(AutoHide(shown, duration, fadeOut));
            }
        }

        /// <summary>
        /// A null or empty list hides every current image. Unknown addresses are ignored.
        /// </summary>
        public IEnumerator Hide(IList<string> addresses, float fadeOut)
        {
            List<OverlayImage> targets = new List<OverlayImage>();
            if (addresses == null || addresses.Count == 0)
            {
                targets.AddRange(_images.Values);
            }
            else
            {
                foreach (string address in addresses)
                {
                    if (!string.IsNullOrEmpty(address) && _images.TryGetValue(address, out OverlayImage item))
                    {
                        targets.Add(item);
                    }
                }
            }

            yield return HideItems(targets, fadeOut);
        }

        /// <summary>
        /// A previous image under the same address is destroyed at once, with no fade, before the
        /// new sprite loads.
        /// </summary>
        private IEnumerator ShowOne(string address, float fadeIn, bool preserveAspect, SoundData sound)
        {
            if (string.IsNullOrEmpty(address))
            {
                yield break;
            }

            if (_images.TryGetValue(address, out OverlayImage old))
            {
                _images.Remove(address);
                ReleaseImage(old);
            }

            AsyncOperationHandle<Sprite> handle = Addressables.LoadAssetAsync<Sprite>(address);
            // Skips the yield when the handle completed synchronously, so no frame is lost.
            if (!handle.IsDone)
            {
                yield return handle;
            }

            // On failure the handle is released here, because no OverlayImage will own it.
            if (handle.Status != AsyncOperationStatus.Succeeded)
            {
                Debug.LogWarning($"決鬥圖片 {address} 載入失敗");
                Addressables.Release(handle);
                yield break;
            }

            OverlayImage item = CreateImage(address, handle, preserveAspect);
            _images[address] = item;
            // The sound starts when the image object exists, before its fade-in.
            if (sound != null && !string.IsNullOrEmpty(sound.Key))
            {
                SoundManager.Instance.PlaySound(sound.Key);
            }

            if (fadeIn > 0f)
            {
                yield return item.CanvasGroup.DOFade(1f, fadeIn).WaitForCompletion();
            }
            else
            {
                item.CanvasGroup.alpha = 1f;
            }
        }

        private IEnumerator AutoHide(List<OverlayImage> items, float duration, float fadeOut)
        {
            yield return new WaitForSeconds(duration);
            yield return HideItems(items, fadeOut);
        }

        /// <summary>
        /// Entries are removed from the dictionary before fading. A ShowOne for the same address
        /// during the fade then adds a new image that this call will not touch.
        /// </summary>
        private IEnumerator HideItems(List<OverlayImage> items, float fadeOut)
        {
            List<OverlayImage> targets = new List<OverlayImage>();
            foreach (OverlayImage item in items)
            {
                if (_images.TryGetValue(item.Address, out OverlayImage current) && current == item)
                {
                    _images.Remove(item.Address);
                    targets.Add(item);
                }
            }

            if (targets.Count == 0)
            {
                yield break;
            }

            if (fadeOut > 0f)
            {
                Sequence sequence = DOTween.Sequence();
                foreach (OverlayImage item in targets)
                {
                    // Kills any fade-in still running so it cannot fight the fade-out.
                    item.CanvasGroup.DOKill();
                    // Join runs every fade in parallel, so the whole batch takes fadeOut seconds
                    // rather than fadeOut times the count.
                    sequence.Join(item.CanvasGroup.DOFade(0f, fadeOut));
                }

                yield return sequence.WaitForCompletion();
            }

            // With fadeOut 0 or less, images are destroyed immediately, without a fade.
            foreach (OverlayImage item in targets)
            {
                ReleaseImage(item);
            }
        }

        /// <summary>
        /// Stretches the image over the whole container at alpha 0. The returned item takes
        /// ownership of the handle.
        /// </summary>
        private OverlayImage CreateImage(
            string address,
            AsyncOperationHandle<Sprite> handle,
            bool preserveAspect)
        {
            GameObject go = new GameObject(
                address,
                typeof(RectTransform),
                typeof(CanvasGroup),
                typeof(Image));

            RectTransform root = (RectTransform)go.transform;
            root.SetParent(_container, false);
            root.anchorMin = Vector2.zero;
            root.anchorMax = Vector2.one;
            root.offsetMin = Vector2.zero;
            root.offsetMax = Vector2.zero;
            // Last sibling, so the newest overlay draws above older ones.
            root.SetAsLastSibling();

            CanvasGroup canvasGroup = go.GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0f;
            canvasGroup.blocksRaycasts = _blockRaycasts;
            canvasGroup.interactable = false;

            Image image = go.GetComponent<Image>();
            image.sprite = handle.Result;
            image.preserveAspect = preserveAspect;
            image.raycastTarget = _blockRaycasts;

            return new OverlayImage
            {
                Address = address,
                Root = go,
                Image = image,
                CanvasGroup = canvasGroup,
                Handle = handle
            };
        }

        /// <summary>
        /// Each step is guarded so the call also works on objects Unity has already destroyed. The
        /// handle is released only while it is still valid.
        /// </summary>
        private void ReleaseImage(OverlayImage item)
        {
            if (item.CanvasGroup != null)
            {
                item.CanvasGroup.DOKill();
            }

            if (item.Image != null)
            {
                item.Image.sprite = null;
            }

            if (item.Root != null)
            {
                Destroy(item.Root);
            }

            if (item.Handle.IsValid())
            {
                Addressables.Release(item.Handle);
            }
        }

        /// <summary>
        /// Ties one shown address to its scene objects and the handle that keeps its sprite loaded.
        /// </summary>
        private class OverlayImage
        {
            public string Address;
            public GameObject Root;
            public Image Image;
            public CanvasGroup CanvasGroup;
            public AsyncOperationHandle<Sprite> Handle;
        }
    }
}

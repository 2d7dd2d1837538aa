/*
 * Shows and hides a panel by fading its CanvasGroup with DOTween and switching interaction on or
 * off. It can also raise GameEvent assets and UnityEvents on open and close. Start hides the panel
 * without events when _hideWhenStart is set; other scripts call Show to open or close it. The
 * latest fade tween is kept so OnDestroy can kill it.
 */
using UnityEngine;
using NaughtyAttributes;
using OBB.Framework.ScriptableEvent;
using DG.Tweening;
using UnityEngine.Events;

namespace Mortal.Core
{
    [RequireComponent(typeof(CanvasGroup))]
    public class CommonPanel : MonoBehaviour
    {
        [SerializeField]
        [ReorderableList]
        private GameEvent[] _openEvent;

        [SerializeField]
        private UnityEvent _openResponse;

        [SerializeField]
        [ReorderableList]
        private GameEvent[] _closeEvent;

        [SerializeField]
        private UnityEvent _closeResponse;

        [SerializeField]
        private bool _hideWhenStart = true;

        private CanvasGroup _canvasGroup;
        /// <summary>
        /// Cached on first use; RequireComponent keeps the CanvasGroup present.
        /// </summary>
        private CanvasGroup CanvasGroup
        {
            get
            {
                if (_canvasGroup == null)
                {
                    _canvasGroup = GetComponent<CanvasGroup>();
                }

                return _canvasGroup;
            }
        }

        private Tween _canvasGroupFade = null;

        private void Start()
        {
            if (_hideWhenStart)
                Show(false, false);
        }

        private void OnDestroy()
        {
            if (_canvasGroupFade != null)
                _canvasGroupFade.Kill();
        }

        public void Show(bool show)
        {
            Show(show, true);
        }

        /// <summary>
        /// Interaction and raycast blocking switch at once, while alpha fades over 0.75 s. The fade
        /// uses unscaled time, so it runs even when Time.timeScale is 0. The object is activated
        /// before fading in.
        /// </summary>
        public void Show(bool show, bool invokeEvent = true)
        {
            if (CanvasGroup == null)
                return;

            if (show)
            {
                gameObject.SetActive(true);
            }

            float num = (show ? 1 : 0);
            _canvasGroupFade = CanvasGroup.DOFade(num, 0.75f).SetUpdate(true);
            CanvasGroup.interactable = show;
            CanvasGroup.blocksRaycasts = show;

            if (!show)
            {
                gameObject.SetActive(false);
            }

            // Open events are raised before the open UnityEvent, and close events before the close
            // UnityEvent. Passing false for invokeEvent skips both, as Start does.
            if (invokeEvent)
            {
                if (show)
                {
                    RaiseEvent(_openEvent);
                    _openResponse?.Invoke();
                }
                else
                {
                    RaiseEvent(_closeEvent);
                    _closeResponse?.Invoke();
                }
            }
        }

        /// <summary>
        /// Sets the values directly without a tween. A fade still running from Show keeps writing
        /// alpha until it completes.
        /// </summary>
        public void SetCanvasGroup(float alpha, bool interactable, bool blocksRaycasts)
        {
            CanvasGroup.alpha = alpha;
            CanvasGroup.interactable = interactable;
            CanvasGroup.blocksRaycasts = blocksRaycasts;
        }

        private void RaiseEvent(GameEvent[] events)
        {
            // Null entries in the array are skipped.
            foreach (var e in events)
            {
                e?.Raise();
            }
        }
    }
}

/*
 * Shows and hides a panel by fading its CanvasGroup and toggling the GameObject, and raises the
 * configured game events and UnityEvents on each open or close. Start hides it without raising
 * events when _hideWhenStart is set.
 */
using DG.Tweening;
using NaughtyAttributes;
using OBB.Framework.ScriptableEvent;
using UnityEngine;
using UnityEngine.Events;

namespace Mortal.Core
{
	// 面板的顯示隱藏
	[RequireComponent(typeof(CanvasGroup))]
	public class CommonPanel : MonoBehaviour
	{
		[SerializeField, ReorderableList] private GameEvent[] _openEvent;
		[SerializeField] private UnityEvent _openResponse;
		[SerializeField, ReorderableList] private GameEvent[] _closeEvent;
		[SerializeField] private UnityEvent _closeResponse;
		[SerializeField] private bool _hideWhenStart = true;

		private CanvasGroup _canvasGroup;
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
		private Tween _canvasGroupFade;

		private void Start()
		{
			if (_hideWhenStart)
			{
				Show(false, false);
			}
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

		public void Show(bool show, bool invokeEvent = true)
		{
			if (CanvasGroup == null)
				return;

			// 需要先設為 true，否則 DOFade 無法執行
			if (show)
				gameObject.SetActive(true);

			var alpha = show ? 1f : 0;
			// SetUpdate(true) makes the fade ignore Time.timeScale, so it also runs while the game
			// is paused; the tween is kept so OnDestroy can kill it.
			_canvasGroupFade = CanvasGroup.DOFade(alpha, 0.75f).SetUpdate(true);
			CanvasGroup.interactable = show;
			CanvasGroup.blocksRaycasts = show;

			// On hide, the object is deactivated right after the fade starts, and input is already
			// blocked by the two lines above.
			if (!show)
				gameObject.SetActive(false);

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

		public void SetCanvasGroup(float alpha, bool interactable, bool blocksRaycasts)
		{
			CanvasGroup.alpha = alpha;
			CanvasGroup.interactable = interactable;
			CanvasGroup.blocksRaycasts = blocksRaycasts;
		}

		private void RaiseEvent(GameEvent[] events)
		{
			// Null entries in the array are skipped.
			foreach (var evt in events)
			{
				evt?.Raise();
			}
		}
	}
}

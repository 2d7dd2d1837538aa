/*
 * Shows an ending CG picture with its localized description, then waits for a submit or click
 * before hiding. Open is a coroutine: it clears and rebuilds the description texts, fades the
 * canvas in, then fades in the description container that matches the language layout. Only after
 * that does it listen to the two input actions; PerformedAction sets the flag that ends the wait,
 * and the canvas then fades out and stops taking input.
 */
using DG.Tweening;
using OBB.Framework.Extensions;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Mortal.Core
{
	// 描述CG的面板
	public class CgPanel : MonoBehaviour
	{
		private const string _submitActionPath = "UI/Submit";
		private const string _clickActionPath = "UI/Click";

		[SerializeField]
		private float _canvasDuration = 1f;

		[SerializeField]
		private float _waitDuration = 2f;

		[SerializeField]
		private CanvasGroup _descContainer = null;

		[SerializeField]
		private CanvasGroup _horizontalDescContainer = null;

		[SerializeField]
		private GameObject _descTextPrefab = null;

		[SerializeField]
		private Image _picImage = null;
		[SerializeField]
		private Image _picImage_2 = null;

		[SerializeField]
		private CanvasGroup _canvasGroup = null;

		[SerializeField]
		private InputActionAsset _inputActionAsset;

		private InputAction _submitAction;
		private InputAction _clickAction;
		private bool _performedAction;
		private bool _cancelSaveLegend;
		private string _currentEndKey;
		private int _confirmSaveSlot;

		private void Awake()
		{
			_submitAction = _inputActionAsset.FindAction(_submitActionPath);
			_clickAction = _inputActionAsset.FindAction(_clickActionPath);
			// The panel starts out ignoring input; Open turns raycasts and interaction on only
			// while it is showing.
			_canvasGroup.blocksRaycasts = false;
			_canvasGroup.interactable = false;
		}

		public IEnumerator Open(string key)
		{
			_currentEndKey = key;
			// Reset so a press from an earlier opening cannot end this one at once.
			_performedAction = false;
			foreach (Transform descText in _descContainer.transform)
			{
				Destroy(descText.gameObject);
			}
			foreach (Transform descText in _horizontalDescContainer.transform)
			{
				Destroy(descText.gameObject);
			}
			// Zero-duration fades hide both description containers immediately, so the new text
			// cannot show before the fade-in below.
			yield return _descContainer.DOFade(0, 0).WaitForCompletion();
			yield return _horizontalDescContainer.DOFade(0, 0).WaitForCompletion();
			// With no data for the key, the pictures and texts are left as they were, but the
			// panel still fades in and waits for input.
			var data = LibrarySystem.Instance.EndCg.Get(key);
			if (data != null)
			{
				_picImage.sprite = data.Picture;
				_picImage_2.sprite = data.Picture;
				data.Add();
				var desc = LocalizationManager.Instance.LocaleResolver.GetString(data.GetDescKey());
				var descs = desc.Split('\n');
				// The Chinese layout gets one Text per line of the description, so "a\nb" makes
				// two entries; other languages put the whole string in a single Text in the
				// horizontal container and show the second picture.
				if (SystemSettings.IsChineseLanguage)
				{
					_picImage.gameObject.SetActive(true);
					_picImage_2.gameObject.SetActive(false);
					foreach (var d in descs)
					{
						var obj = Instantiate(_descTextPrefab, _descContainer.transform, false);
						var text = obj.GetComponent<Text>();
						text.text = d;
					}
				}
				else
				{
					_picImage.gameObject.SetActive(false);
					_picImage_2.gameObject.SetActive(true);
					var obj = Instantiate(_descTextPrefab, _horizontalDescContainer.transform, false);
					var text = obj.GetComponent<Text>();
					text.text = desc;
				}
			}

			_canvasGroup.blocksRaycasts = true;
			_canvasGroup.interactable = true;
			yield return _canvasGroup.DOFade(1, _canvasDuration).WaitForCompletion();
			yield return new WaitForSeconds(0.5f);
			if (SystemSettings.IsChineseLanguage)
				yield return _descContainer.DOFade(1, 2).WaitForCompletion();
			else
				yield return _horizontalDescContainer.DOFade(1, 2).WaitForCompletion();

			yield return new WaitForSeconds(_waitDuration);
			// Listening starts only after the fade-ins and the wait, so presses during the
			// animation are ignored; both handlers are removed again once either one fires.
			_submitAction.performed += PerformedAction;
			_clickAction.performed += PerformedAction;
			yield return new WaitUntil(() => _performedAction);
			_submitAction.performed -= PerformedAction;
			_clickAction.performed -= PerformedAction;
			yield return _canvasGroup.DOFade(0, _canvasDuration).WaitForCompletion();
			_canvasGroup.blocksRaycasts = false;
			_canvasGroup.interactable = false;
		}

		private void PerformedAction(InputAction.CallbackContext obj)
		{
			_performedAction = true;
		}
	}
}

/*
 * Plays a one-time character introduction. The first time a relationship named by the key is seen,
 * Show marks it active, shows the panel and runs two animations side by side. TransitionIntro
 * fills the frame and brush images, then types out the localized title, name and intro one
 * character per frame. TransitionAvatar flashes a glow colour on the portrait's material and
 * slides two background copies of the portrait left. Show waits until the close button sets
 * _pressClose; that handler also stops every coroutine running on this component, and Show then
 * hides the panel.
 */
using System.Collections;
using DG.Tweening;
using NaughtyAttributes;
using OBB.Framework.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
	public class CharacterIntroPanel : MonoBehaviour
	{
		/// <summary>
		/// Shader property IDs are computed once, so material calls avoid string lookups.
		/// </summary>
		private readonly int _cutoff = Shader.PropertyToID("_Cutoff");

		private readonly int _addColor = Shader.PropertyToID("_AddColor");

		[Header("物件參考")]
		[SerializeField] private CommonPanel _commonPanel;
		[SerializeField][Label("立繪")] private Image _avatarImage;
		[SerializeField][Label("立繪背景1")] private Image _avatarImageBack1;
		[SerializeField][Label("立繪背景2")] private Image _avatarImageBack2;
		[SerializeField][Label("外框")] private Image _frameImage;
		[SerializeField][Label("筆刷")] private Image _brushImage;
		[SerializeField][Label("頭銜")] private Text _titleText;
		[SerializeField][Label("姓名")] private TextMeshProUGUI _nameText;
		[SerializeField][Label("介紹")] private Text _introText;
		[SerializeField][Label("倒數")] private Text _countText;
		[SerializeField][Label("繼續按鈕")] private Button _continueButton;
		[SerializeField][Label("繼續")] private GameObject _continue;
		[SerializeField][Label("關閉")] private Button _closeButton;

		[Header("設定")]
		[SerializeField][Label("倒數秒數")] private int _countDown = 3;
		[SerializeField][Label("轉場速度")] private float _transitionSpeed = 1f;
		[SerializeField][Label("人物發光顏色")][ColorUsage(true, true)] private Color _avatarAddColor = Color.white;
		[SerializeField][Label("人物發光秒數")] private float _avatarAddColorTime1 = 0.5f;
		[SerializeField][Label("人物復原秒數")] private float _avatarAddColorTime2 = 1f;
		[SerializeField][Label("立繪背景移動秒數")] private float _avatarBackMoveTime = 1f;
		[SerializeField][Label("立繪背景移動速度1")] private float _avatarBackMoveSpeed1 = 2f;
		[SerializeField][Label("立繪背景移動速度2")] private float _avatarBackMoveSpeed2 = 2f;

		private Material _avatarMat;
		private Color _originMatAddColor;

		private string _currentKey;
		private bool _pressClose;

		/// <summary>
		/// Editor button that replays the last key; because Show marks the relationship active, a
		/// repeat only yields once and returns.
		/// </summary>
		[Button("測試")]
		private void TestShow()
		{
			StartCoroutine(Show(_currentKey));
		}

		private void Awake()
		{
			// A per-instance copy of the material, so glow changes do not touch the shared
			// material; it is destroyed in OnDestroy.
			_avatarMat = Instantiate(_avatarImage.material);
			_closeButton.onClick.AddListener(CloseButtonClick);
			_originMatAddColor = _avatarMat.GetColor(_addColor);
		}

		private void OnDestroy()
		{
			Destroy(_avatarMat);
		}

		public IEnumerator Show(string key)
		{
			_pressClose = false;
			if (EnumUtils.TryParseByStringValue(key, out RelationshipStatType type))
			{
				var data = PlayerStatManagerData.Instance.Relationships.Get(type);
				// Only a relationship that is not yet active gets the intro; otherwise Show yields
				// a single frame and ends.
				if (!data.Active)
				{
					data.SetActive(true);
					_currentKey = key;
					_commonPanel.Show(true);
					_continue.SetActive(false);
					_countText.gameObject.SetActive(true);
					_continueButton.gameObject.SetActive(false);
					StartCoroutine(TransitionIntro(key));
					StartCoroutine(TransitionAvatar(type));
					// The animation coroutines are not awaited; only the close button ends this
					// wait.
					yield return new WaitUntil(() => _pressClose);
					_commonPanel.Show(false);
				}
				else
				{
					yield return null;
				}
			}
			else
			{
				yield return null;
			}
		}

		private IEnumerator TransitionCutoff(Image image)
		{
			image.fillAmount = 0f;
			yield return image.DOFillAmount(1f, _transitionSpeed).WaitForCompletion();
		}

		private IEnumerator TransitionIntro(string key)
		{
			var locale = LocalizationManager.Instance.LocaleResolver;
			var title = locale.GetString($"CharacterTitle/{key}");
			var name = locale.GetString($"Character/{key}");
			var intro = locale.GetString($"CharacterIntro0/{key}");
			_titleText.text = "";
			_nameText.text = "";
			_introText.text = "";
			var frameTrans = StartCoroutine(TransitionCutoff(_frameImage));
			var brushTrans = StartCoroutine(TransitionCutoff(_brushImage));
			// Both fills run at the same time; waiting on each Coroutine in turn continues once
			// both have finished.
			yield return frameTrans;
			yield return brushTrans;
			var count = _countDown;
			_countText.text = count.ToString();
			// Title and intro are skipped when the lookup returns null or empty; the name is typed
			// without that check.
			if (!string.IsNullOrEmpty(title))
			{
				foreach (var c in title)
				{
					_titleText.text += c.ToString();
					yield return null;
				}
			}

			foreach (var c in name)
			{
				_nameText.text += c.ToString();
				yield return null;
			}

			if (!string.IsNullOrEmpty(intro))
			{
				foreach (var c in intro)
				{
					_introText.text += c.ToString();
					yield return null;
				}
			}
		}

		private IEnumerator TransitionAvatar(RelationshipStatType type)
		{
			var data = PlayerStatManagerData.Instance.Relationships.Get(type);
			_avatarImage.sprite = data.Avatar;
			_avatarImageBack1.sprite = data.Avatar;
			_avatarImageBack2.sprite = data.Avatar;
			var pos = new Vector3(0, 0, 0);
			_avatarImageBack1.transform.localPosition = pos;
			_avatarImageBack2.transform.localPosition = pos;
			var time = 0f;
			// The glow ramps from the material's original add colour to _avatarAddColor; with the
			// default 0.5 s at 60 fps that takes about 30 frames, and Clamp01 keeps the final step
			// at exactly 1.
			while (time < _avatarAddColorTime1)
			{
				time += Time.deltaTime;
				var addColor = Color.Lerp(_originMatAddColor, _avatarAddColor, Mathf.Clamp01(time / _avatarAddColorTime1));
				_avatarMat.SetColor(_addColor, addColor);
				_avatarImage.material = _avatarMat;
				yield return null;
			}
			// This also covers a duration of zero or less, where the loop body never runs.
			_avatarMat.SetColor(_addColor, _avatarAddColor);
			_avatarImage.material = _avatarMat;

			time = 0f;
			while (time < _avatarAddColorTime2)
			{
				time += Time.deltaTime;
				var addColor = Color.Lerp(_avatarAddColor, _originMatAddColor, Mathf.Clamp01(time / _avatarAddColorTime2));
				_avatarMat.SetColor(_addColor, addColor);
				_avatarImage.material = _avatarMat;
				yield return null;
			}
			_avatarMat.SetColor(_addColor, _originMatAddColor);
			_avatarImage.material = _avatarMat;

			var backPosition1 = _avatarImageBack1.transform.localPosition;
			var backPosition2 = _avatarImageBack2.transform.localPosition;
			time = 0f;
			// The backgrounds move left at their own speeds; with speed 2 over 1 second, each x
			// drops by about 2 local units, varying slightly with the last frame's delta.
			while (time < _avatarBackMoveTime)
			{
				var dTime = Time.deltaTime;
				time += dTime;
				backPosition1.x -= dTime * _avatarBackMoveSpeed1;
				_avatarImageBack1.transform.localPosition = backPosition1;
				backPosition2.x -= dTime * _avatarBackMoveSpeed2;
				_avatarImageBack2.transform.localPosition = backPosition2;
				yield return null;
			}
		}

		private void CloseButtonClick()
		{
			// Stops the typing and avatar animations mid-way, leaving texts and positions where
			// they were at that moment.
			StopAllCoroutines();
			_pressClose = true;
		}
	}
}

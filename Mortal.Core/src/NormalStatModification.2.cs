/*
 * Pop-up shown when a stat changes. Setup fills in the localized stat name, a fill bar for the
 * clamped result, a rise or fall label, the new value and a signed icon step. It then starts a
 * coroutine that fades the CanvasGroup in, holds for _displayTime seconds, fades it out and
 * destroys the object. It needs a CanvasGroup on the same object, found in Awake.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
	/// <summary>
	/// 數值變動時生成的介面
	/// </summary>
	public class NormalStatModification : MonoBehaviour, IStatModification
	{
		[SerializeField] private Text _titleText;
		[SerializeField] private Image _barImage;
		[SerializeField] private Text _signText;
		[SerializeField] private Text _valueText;

		[SerializeField] private StatModifyIconController _iconController;

		[SerializeField] private bool _debug;
		private CanvasGroup _canvasGroup;

		/// <summary>
		/// 變動數值
		/// </summary>
		private int _addValue;

		/// <summary>
		/// 當前數值
		/// </summary>
		private int _currentValue;

		/// <summary>
		/// 最大數值
		/// </summary>
		private int _maxValue;

		[SerializeField, Label("顯示時間")]
		private float _displayTime = 5.0f;
		[SerializeField, Label("上升顏色")]
		private Color _plusColor = Color.white;
		[SerializeField, Label("下降顏色")]
		private Color _minusColor = Color.white;

		private void Awake()
		{
			_canvasGroup = GetComponent<CanvasGroup>();
			// Starts invisible, so nothing shows before Setup begins the fade.
			_canvasGroup.alpha = 0;
		}
		private void Update()
		{
		}

		/// <summary>
		/// 設置介面
		/// </summary>
		/// <param name="stat"></param>
		public void Setup(GameStat stat, int addValue)
		{
			var stringKey = stat.GetLocaleKey();
			var title = LocalizationManager.Instance.LocaleResolver.GetString(stringKey);

			_titleText.text = title;

			_maxValue = stat.Max;
			_currentValue = stat.FinalValue;
			_addValue = addValue;

			// The bar shows the value after the change, clamped to 0..max. Example: current 8, add
			// 5, max 10 gives endValue 10 and fill 1.0; current 2, add -5 gives 0 and fill 0.
			var endValue = Mathf.Clamp(_currentValue + addValue, 0, _maxValue);
			var amount = endValue * 1.0f / _maxValue;

			_barImage.fillAmount = amount;

			UpdateSign(addValue);
			UpdateValueText(endValue, addValue);
			UpdateIcon(addValue);

			StartCoroutine(DisplayCoroutine());
		}

		private System.Collections.IEnumerator DisplayCoroutine()
		{
			// Alpha grows by scaled frame time, so the fade-in and fade-out each last about one
			// second. CanvasGroup clamps alpha to 0..1, which is what ends both loops.
			while (_canvasGroup.alpha < 1.0f)
			{
				_canvasGroup.alpha += Time.deltaTime;

				yield return null;
			}
			yield return new WaitForSeconds(_displayTime);

			while (_canvasGroup.alpha > 0)
			{
				_canvasGroup.alpha -= Time.deltaTime;

				yield return null;
			}

			Destroy(gameObject);
		}

		private void UpdateSign(int value)
		{
			// Zero counts as a fall: it takes the falling label here and the minus color in
			// UpdateValueText.
			var text = value > 0 ? "上升" : "下降";
			_signText.text = text;
		}

		private void UpdateIcon(int value)
		{
			// Unity's Mathf.Sign returns 1 for 0, so a zero change maps to step 1. Magnitudes 0-3
			// give 1, 4-6 give 2 and 7 or more give 3, then the sign is applied; for example -5
			// gives -2 and 9 gives 3.
			var sign = Mathf.RoundToInt(Mathf.Sign(value));
			var abs = 0;
			var absValue = Mathf.Abs(value);

			if (absValue <= 3)
			{
				abs = 1;
			}
			else if (absValue <= 6)
			{
				abs = 2;
			}
			else
			{
				abs = 3;
			}

			abs *= sign;

			_iconController.PlayAnimation(abs);
		}

		private void UpdateValueText(int value, int addValue)
		{
			_valueText.text = value.ToString();
			_valueText.color = addValue > 0 ? _plusColor : _minusColor;
		}
	}
}

/*
 * Shows one GameStat's localized name and value. It toggles a tip panel on pointer hover and on UI
 * selection, so both mouse and gamepad reveal the description. Title and tip are localized on each
 * enable. The value text changes only when a caller invokes UpdateStatus, since this class never
 * calls it.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Core
{
	/// <summary>
	/// 一般的數值面板
	/// </summary>
	public class NormalValuePanel : MonoBehaviour
	, IPointerEnterHandler, IPointerExitHandler
	, ISelectHandler, IDeselectHandler
	{
		[SerializeField] private GameStat _statData;
		[SerializeField] private Text _titleText;
		[SerializeField] private Text _valueText;

		/// <summary>
		/// 是否顯示最大值
		/// </summary>
		[SerializeField]
		private bool _showMax = true;

		/// <summary>
		/// The tip panel and the title and tip texts are optional and null-checked; _statData and
		/// _valueText are used without checks.
		/// </summary>
		[SerializeField] private CommonPanel _tipPanel;
		[SerializeField] private Text _tipText;

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (_tipPanel != null)
			{
				_tipPanel.Show(true);
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (_tipPanel != null)
			{
				_tipPanel.Show(false);
			}
		}
		#region ISelectHandler, IDeselectHandler
		public void OnSelect(BaseEventData eventData)
		{
			if (_tipPanel != null)
			{
				_tipPanel.Show(true);
			}
		}

		public void OnDeselect(BaseEventData eventData)
		{
			if (_tipPanel != null)
			{
				_tipPanel.Show(false);
			}
		}
		#endregion

		private void OnEnable()
		{
			var lm = LocalizationManager.Instance;

			if (_titleText != null)
			{
				var stringKey = _statData.GetLocaleKey();
				_titleText.text = lm.LocaleResolver.GetString(stringKey);
			}

			if (_tipText != null)
			{
				var stringKey = _statData.GetDescKey();
				_tipText.text = lm.LocaleResolver.GetString(stringKey);
			}
		}

		public void UpdateStatus()
		{
			var max = _statData.Max;
			var current = _statData.FinalValue;

			if (_showMax)
			{
				// With _showMax the text is current/max, for example 35/100. Otherwise N0 with the
				// invariant culture adds thousands separators and no decimals, so 12345 shows as
				// 12,345.
				_valueText.text = string.Format("{0}/{1}", current, max);
			}
			else
			{
				_valueText.text = current.ToString("N0", CultureInfo.InvariantCulture);
			}
		}
	}
}

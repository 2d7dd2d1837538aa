/*
 * Shows one GameStat as a fill bar and a current or current/max text, with a localized title and a
 * tip panel toggled by hover or UI selection. It subscribes to the stat in Awake and unsubscribes
 * in OnDestroy, so the display refreshes on every value change while the object exists. OnEnable
 * relocalizes the texts and refreshes once more.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Mortal.Core
{
	public class ProgressValuePanel : MonoBehaviour
	, IPointerEnterHandler, IPointerExitHandler
	, ISelectHandler, IDeselectHandler
	{
		[SerializeField] private GameStat _statData;
		[SerializeField] private Image _progressImage;
		[SerializeField] private Text _titleText;
		[SerializeField] private Text _valueText;

		/// <summary>
		/// 是否顯示最大值
		/// </summary>
		[SerializeField]
		private bool _showMax = true;

		[SerializeField] private CommonPanel _tipPanel;
		[SerializeField] private Text _tipText;

		private void Awake()
		{
			// The handler stays attached for the component's whole life, not only while enabled,
			// so the bar stays current even while hidden.
			_statData.OnValueChanged += DataValueChange;
		}
		private void OnDestroy()
		{
			_statData.OnValueChanged -= DataValueChange;
		}

		private void OnEnable()
		{
			if (_titleText != null)
			{
				var stringKey = _statData.GetLocaleKey();
				_titleText.text = LocalizationManager.Instance.LocaleResolver.GetString(stringKey);
			}

			if (_tipText != null)
			{
				var stringKey = _statData.GetDescKey();
				_tipText.text = LocalizationManager.Instance.LocaleResolver.GetString(stringKey);
			}

			UpdateStatus();
		}

		/// <summary>
		/// The event arguments are ignored; UpdateStatus rereads Max and FinalValue from the stat.
		/// </summary>
		private void DataValueChange(int oldValue, int newValue, int min, int max)
		{
			UpdateStatus();
		}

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

		public void UpdateStatus()
		{
			var max = _statData.Max;
			var current = _statData.FinalValue;

			// Fill is the plain ratio, so 30 of 120 gives 0.25. The text then reads 30/120 with
			// _showMax, or just 30 without it.
			var value = current * 1.0f / max;
			_progressImage.fillAmount = value;

			if (_showMax)
			{
				_valueText.text = string.Format("{0}/{1}", current, max);
			}
			else
			{
				_valueText.text = string.Format("{0}", current);
			}
		}
	}
}

/*
 * Shows one stat's localized title and value, and a tooltip panel with the stat's description
 * while it is hovered or selected. The title and tip text are refreshed from localization on every
 * enable, but the value changes only when UpdateStatus is called.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class NormalValuePanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private bool _showMax = true;
        [SerializeField] private GameStat _statData;
        [SerializeField] private Text _titleText;
        [SerializeField] private Text _valueText;
        [SerializeField] private CommonPanel _tipPanel;
        [SerializeField] private Text _tipText;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The tooltip panel is optional; without it, hover and selection do nothing.
            if (_tipPanel)
            {
                _tipPanel.Show(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_tipPanel)
            {
                _tipPanel.Show(false);
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            if (_tipPanel)
            {
                _tipPanel.Show(true);
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            if (_tipPanel)
            {
                _tipPanel.Show(false);
            }
        }

        private void OnEnable()
        {
            var localizationManager = LocalizationManager.Instance;
            if (_titleText != null)
            {
                var key = _statData.GetLocaleKey();
                _titleText.text = localizationManager.LocaleResolver.GetString(key);
            }

            if (_tipText != null)
            {
                string descKey = _statData.GetDescKey();
                _tipText.text = localizationManager.LocaleResolver.GetString(descKey);
            }
        }

        /// <summary>
        /// With _showMax the text is current/max, for example "45/100". Otherwise the current value
        /// alone is shown with group separators, for example 12345 becomes "12,345".
        /// </summary>
        public void UpdateStatus()
        {
            int statMax = _statData.Max;
            int currentStats = _statData.FinalValue;

            if (_showMax)
            {
                _valueText.text = string.Format("{0}/{1}", currentStats, statMax);
            }
            else
            {
                var formattedValue = currentStats.ToString("N0", CultureInfo.InvariantCulture);
                _valueText.text = formattedValue;
            }
        }
    }
}

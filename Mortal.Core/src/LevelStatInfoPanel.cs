/*
 * Displays one game stat as a level rather than a number. The stat's final value, max and level
 * length give a level index. That index picks the localized level text and an icon and colour
 * entry. The panel redraws when the object is enabled and whenever the stat raises its
 * value-changed event. Hovering over the panel shows an optional tip panel, whose text is
 * localized again on each enable.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class LevelStatInfoPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private GameStat _statData = null!;

        [SerializeField]
        private Image _icon = null!;

        [SerializeField]
        private Text _valueText = null!;

        [SerializeField]
        private Text[] _colorText = null!;

        /// <summary>
        /// Indexed directly by the computed level, so it needs an entry for every level the stat
        /// can reach.
        /// </summary>
        [SerializeField]
        private LevelStatItem[] _levelItems = null!;

        [SerializeField]
        private CommonPanel _tipPanel = null!;

        [SerializeField]
        private Text _tipText = null!;

        private void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy rather than on enable and disable.
            // Value changes therefore still redraw the panel while the object is inactive.
            _statData.OnValueChanged += DataValueChange;
        }

        private void OnDestroy()
        {
            _statData.OnValueChanged -= DataValueChange;
        }

        private void OnEnable()
        {
            // The tip text is optional. When it is unassigned, only the level display is
            // refreshed.
            if (_tipText != null)
            {
                string key = _statData.GetDescKey();
                _tipText.text = LocalizationManager.Instance.LocaleResolver.GetString(key);
            }

            UpdateStatus();
        }

        /// <summary>
        /// The event's arguments are ignored. UpdateStatus reads the current values from the stat
        /// itself.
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

        public void UpdateStatus()
        {
            int level = GameStatUtils.GetGameStatLevel(_statData.FinalValue, _statData.Max, _statData.LevelLength);
            string textKey = _statData.GetLevelText(level);
            _valueText.text = LocalizationManager.Instance.LocaleResolver.GetString(textKey);

            // The same level index selects the icon and a colour that is applied to every text in
            // the colour list.
            LevelStatItem item = _levelItems[level];
            _icon.sprite = item.Icon;
            foreach (Text text in _colorText)
            {
                text.color = item.Color;
            }
        }

        [Serializable]
        private class LevelStatItem
        {
            public Sprite Icon = null!;

            public Color Color = Color.white;
        }
    }
}

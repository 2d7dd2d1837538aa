/*
 * Shows a lover stat as localized text and an icon, both chosen by the stat's final value. An
 * optional tooltip panel appears on pointer hover, with text taken from the stat's description
 * key.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class LoverInfoPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private SpriteCollectionData _loverData;
        [SerializeField]
        private GameStat _statData;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Text _text;
        [SerializeField]
        private CommonPanel _tipPanel;
        [SerializeField]
        private Text _tipText;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The tooltip panel and its text are optional; without them, hover and enable do
            // nothing.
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

        private void OnEnable()
        {
            if(_tipText != null)
            {
                // The tooltip text is refreshed each time the panel is enabled.
                string desc = _statData.GetDescKey();
                _tipText.text = LocalizationManager.Instance.LocaleResolver.GetString(desc);
            }
        }

        public void UpdateStatus()
        {
            // The final value selects both entries: 3 gives the text key "PlayerInfo/Lover/3" and
            // the sprite key "3".
            int finalValue = _statData.FinalValue;
            _text.text = LocalizationManager.Instance.LocaleResolver.GetString($"PlayerInfo/Lover/{finalValue}");
            Sprite icon = _loverData.GetByKey(finalValue.ToString());
            _icon.sprite = icon;
        }
    }
}

/*
 * Shows the player's lover stat as localized text and an icon, plus a tip panel on hover.
 * UpdateStatus turns the stat's FinalValue into a text key and a sprite key. OnEnable loads the
 * tip text from the stat's description key, and the hover handlers show or hide the tip panel,
 * which may be absent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class LoverInfoPanel : MonoBehaviour,IPointerEnterHandler, IPointerExitHandler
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
            if (_tipText != null)
            {
                string key = _statData.GetDescKey();
                _tipText.text = LocalizationManager.Instance.LocaleResolver.GetString(key);
            }
        }

        public void UpdateStatus ()
        {
            var value = _statData.FinalValue;
            // A value of 3 looks up the text key "PlayerInfo/Lover/3" and the sprite key "3".
            _text.text = LocalizationManager.Instance.LocaleResolver.GetString
                            (string.Format("PlayerInfo/Lover/{0}", value));
            Sprite sprite = _loverData.GetByKey(value.ToString());
            _icon.sprite = sprite;
        }
    }
}

/*
 * Fills a position option button from a '+'-separated id held in _source: an icon key, a type and
 * a key shared by the title and description. Each part is resolved to a sprite or localized string
 * and written to every matching image or label. A button that is not interactable is hidden
 * instead.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    [RequireComponent(typeof(Button))]
    public class PositionOptionButton : MonoBehaviour, IMenuDialogOption
    {
        [SerializeField] private Text _source;
        [SerializeField] private Text[] _typeText;
        [SerializeField] private Text[] _titleText;
        [SerializeField] private Text[] _descText;
        [SerializeField] private Image[] _iconImage;
        [SerializeField] private SpriteCollectionData _spriteCollectionData;
        [SerializeField] private MenuToggleButton _menuToggleButton;

        private Button _button;
        private LocalizationManager _localizationManager;

        private void Awake()
        {
            _button = GetComponent<Button>();
            _localizationManager = LocalizationManager.Instance;
        }

        public void UpdateContent()
        {
            // Non-interactable options are deactivated and their content is not updated.
            if (!_button.interactable)
            {
                gameObject.SetActive(false);
                return;
            }

            string id = _source.text;

            // For example, "a+b+c" uses icon key "a", type key "Position/type/b", title
            // "Position/title/c" and description "Position/desc/c". An id with fewer than three
            // parts throws IndexOutOfRangeException, and extra parts are ignored.
            string[] values = id.Split('+');
            string iconKey = values[0];
            string type = values[1];
            string titleDescKey = values[2];

            Sprite sprite = _spriteCollectionData.GetByKey(iconKey);
            foreach (Image item in _iconImage)
            {
                item.sprite = sprite;
            }

            string typeValue = _localizationManager.LocaleResolver.GetString($"Position/type/{type}");
            foreach (Text item in _typeText)
            {
                item.text = typeValue;
            }

            string titleValue = _localizationManager.LocaleResolver.GetString($"Position/title/{titleDescKey}");
            foreach (Text item in _titleText)
            {
                item.text = titleValue;
            }

            string descValue = _localizationManager.LocaleResolver.GetString($"Position/desc/{titleDescKey}");
            foreach (Text item in _descText)
            {
                item.text = descValue;
            }
        }
    }
}

/*
 * Fills an option button's labels with localized story text, using the text of _source as the
 * story id. It also makes the linked MenuToggleButton follow the Button's interactable state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    [RequireComponent(typeof(Button))]
    public class NormalOptionButton : MonoBehaviour, IMenuDialogOption
    {
        [SerializeField] private Text _source;
        [SerializeField] private Text[] _text;
        [SerializeField] private MenuToggleButton _menuToggleButton;

        private Button _button;

        private void Awake()
        {
            _button = GetComponent<Button>();
        }

        public void UpdateContent()
        {
            string id = _source.text;

            string text = LocalizationManager.Instance.LocaleResolver.GetStoryText(id);

            foreach (var item in _text)
            {
                item.text = text;
            }

            // Copies interactable into the toggle button's active flag, then calls Init so the
            // normal or disabled look matches it.
            _menuToggleButton.SetActive(_button.interactable);
            _menuToggleButton.Init();
        }
    }
}

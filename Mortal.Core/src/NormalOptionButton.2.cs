/*
 * Looks up localized story text using the source Text's content as the key, copies it into each
 * target Text, then mirrors the button's interactability onto the toggle button.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
namespace Mortal.Core
{
    [RequireComponent(typeof(Button))]
    public class NormalOptionButton : MonoBehaviour, IMenuDialogOption
    {
        [SerializeField]
        private Text _source;
        [SerializeField]
        private Text[] _text;

        [SerializeField] private MenuToggleButton _menuToggleButton;

        private Button _button;
        private void Awake()
        {
            // UpdateContent reads this cached Button, so it must run after Awake.
            _button = GetComponent<Button>();
        }
        public void UpdateContent()
        {
            var key = _source.text;
            var value = LocalizationManager.Instance.LocaleResolver.GetStoryText(key);
            
            foreach (var text in _text)
            {
                text.text = value;
            }
            
            // Active state is set before Init runs.
            _menuToggleButton.SetActive(_button.interactable);
            _menuToggleButton.Init();
        }
    }
}

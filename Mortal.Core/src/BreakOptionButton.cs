/*
 * Fills a menu option from a '+'-separated string read from the _source text, made of a type, a
 * story key, an action cost and a contribution cost. UpdateContent checks both costs against the
 * current final values of the _action and _contribution stats to enable or disable the button and
 * its MenuToggleButton. It then shows a localized, colored type label chosen by GetTypeText and
 * writes the localized title and both costs into every matching text. Awake must have cached the
 * Button before UpdateContent is called.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    [RequireComponent(typeof(Button))]
    public class BreakOptionButton : MonoBehaviour, IMenuDialogOption
    {
        [SerializeField]
        private MenuToggleButton _menuToggleButton;
        
        [SerializeField]
        private Text _source;
        [SerializeField]
        private Text _typeText;
        [SerializeField]
        private Text[] _titleText;
        [SerializeField]
        private Text[] _actionText;
        [SerializeField]
        private Text[] _contributeText;
        
        [SerializeField]
        private BreakOptionItem _combatText;
        [SerializeField]
        private BreakOptionItem _battleText;
        [SerializeField]
        private BreakOptionItem _talkText;
        [SerializeField]
        private BreakOptionItem _shopText;
        [SerializeField]
        private BreakOptionItem _changeText;
        [SerializeField]
        private BreakOptionItem _eventText;
        [SerializeField]
        private BreakOptionItem _exitText;
        [SerializeField]
        private BreakOptionItem _moveText;
        [SerializeField]
        private BreakOptionItem _defaultText;
        
        [SerializeField]
        private GameStat _contribution;
        [SerializeField]
        private GameStat _action;

        private Button _button;
        
        private void Awake() {
            _button = GetComponent<Button>();
        }

        public void UpdateContent() {
            
            // A button that is already non-interactable is hidden and left unfilled, so its source
            // string is never parsed.
            if (!_button.interactable) {
                gameObject.SetActive(false);
                return;
            }

            // The source needs at least four parts. For example, "shop+k1+3+0" gives type shop,
            // key k1, action 3 and contribution 0. Fewer parts throw an index error, and
            // non-numeric costs throw from Convert.ToInt32.
            string[] split = _source.text.Split('+');
            string type = split[0];
            string datakey = split[1];
            int action = Convert.ToInt32(split[2]);
            int contribution = Convert.ToInt32(split[3]);

            int currentContribution = _contribution.FinalValue;
            int currentAction = _action.FinalValue;
            
            // A cost of zero means that stat is not required, and a positive cost must be met by
            // the stat's current value. With action 3 and contribution 0, a current action of 5
            // enables the option, while 2 falls to the else branch. A negative cost always ends up
            // disabled.
            if (contribution == 0 && action == 0) {
                _button.interactable = true;
                _menuToggleButton.SetActive(true);
            } else if (action > 0 && currentAction >= action && contribution == 0) {
                _button.interactable = true;
                _menuToggleButton.SetActive(true);
            } else if (contribution > 0 && currentContribution >= contribution && action == 0) {
                _button.interactable = true;
                _menuToggleButton.SetActive(true);
            } else if (contribution > 0 && currentContribution >= contribution && 
                       action > 0 && currentAction >= action) {
                _button.interactable = true;
                _menuToggleButton.SetActive(true);
            } else {
                _button.interactable = false;
                _menuToggleButton.SetActive(false);
            }
            
            // Init is called on every path, after the enabled state has been chosen.
            _menuToggleButton.Init();
            
            BreakOptionItem typeText = GetTypeText(type);
            
            _typeText.text = LocalizationManager.Instance.LocaleResolver.GetString(typeText.Text);
            _typeText.color = typeText.Color;
            
            string title = LocalizationManager.Instance.LocaleResolver.GetStoryText(datakey);
            
            foreach (Text txt in _titleText) {
                txt.text = title;
            }
            
            foreach (Text txt in _actionText) {
                txt.text = action.ToString();
            }
            
            foreach (Text txt in _contributeText) {
                txt.text = contribution.ToString();
            }
        }

        /// <summary>
        /// Matching is case-sensitive, and any unlisted type falls back to _defaultText.
        /// </summary>
        private BreakOptionItem GetTypeText(string type) {
            switch (type) {
                case "shop": return _shopText;
                case "combat": return _combatText;
                case "battle": return _battleText;
                case "exit": return _exitText;
                case "talk": return _talkText;
                case "change": return _changeText;
                case "event": return _eventText;
                case "move": return _moveText;
            }
            
            return _defaultText;
        }

        [Serializable]
        private class BreakOptionItem {
            /// <summary>
            /// Text is a localization key passed to GetString rather than display text, and Color
            /// is white unless it is set in the inspector.
            /// </summary>
            public string Text;
            public Color Color = Color.white;
        }
    }
}

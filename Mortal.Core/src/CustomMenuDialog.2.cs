/*
 * Extends the Fungus menu dialog. It can drop options that aren't interactable, refreshes the
 * content of each option button once per enable, and keeps keyboard and gamepad navigation working
 * by selecting the first active button when Navigate fires and nothing is selected.
 * _dicUpdateButton, keyed by button name, records which buttons have already been refreshed. It is
 * rebuilt in Awake and again on every enable. OnPanelOpen and OnPanelClose pause and resume the
 * navigate hook while another panel sits on top.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Fungus;



namespace Mortal.Core
{
    public class CustomMenuDialog : MenuDialog
    {
        [SerializeField, Label("保留非啟用的按鈕")] private bool useDisableButton = true;
        [SerializeField] protected InputActionAsset _inputActionAsset;
        protected InputAction _navigateAction;
        /// <summary>
        /// Maps each cached button's GameObject name to whether its option content has been
        /// refreshed. Names must be distinct, because InitDicButton uses Add, which throws on a
        /// duplicate key.
        /// </summary>
        protected Dictionary<string, bool> _dicUpdateButton;

        protected override void Awake() {
            base.Awake();

            InitDicButton();
            
            _navigateAction = _inputActionAsset.FindAction("UI/Navigate");
        }

        protected override void OnEnable() {
            base.OnEnable();

            // Rebuilding resets every flag to false, so each time the menu is re-enabled all of
            // its options get refreshed once more.
            InitDicButton();

            SetDefaultSelectable();

            _navigateAction.performed += NavigateActionChanged;

            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyStoryMenuOpen(this);
        }

        protected virtual void OnDisable() {
            _navigateAction.performed -= NavigateActionChanged;
        }

        private void NavigateActionChanged(InputAction.CallbackContext obj) {
            var eventSystem = EventSystem.current;
            // An existing selection is left alone. The first active button is picked only when
            // navigation would otherwise have nothing to move from.
            if(eventSystem.currentSelectedGameObject != null) { return; }

            var button = GetFirstActiveButton();
            if(button != null) {
                eventSystem.SetSelectedGameObject(button.gameObject);
            }
        }

        public override bool AddOption(string text, bool interactable, LuaEnvironment luaEnv, MoonSharp.Interpreter.Closure callBack) {
            // When disabled buttons aren't kept, a non-interactable option is skipped and still
            // reported as success, so the caller carries on as though it had been added.
            if(useDisableButton == false && interactable == false) {
                return true;
            }

            var result = base.AddOption(text, interactable, luaEnv, callBack);

            UpdateOptions();

            return result; 
        }

        protected virtual void UpdateOptions() {
            foreach(var item in cachedButtons) {
                if(item.isActiveAndEnabled == false) { continue; }

                // The indexer throws if a button's name wasn't present when the dictionary was
                // built. A flag is set only when an IMenuDialogOption component is found, so
                // buttons without one are checked again on every call.
                if(_dicUpdateButton[item.name] == false) {
                    var option = item.gameObject.GetComponent<IMenuDialogOption>();
                if(option != null) {
                    option.UpdateContent();
                    _dicUpdateButton[item.name] = true;
                }
                }
            }
        }

        protected void InitDicButton() {
            _dicUpdateButton = new Dictionary<string, bool>();
            foreach(var item in cachedButtons) {
                _dicUpdateButton.Add(item.name, false);
            }
        }

        public void OnPanelOpen() {
            // The isActiveAndEnabled guard keeps these calls in step with the OnEnable/OnDisable
            // subscription, so no handler is added or removed while the dialog is off.
            if(isActiveAndEnabled == false) { return; }

            _navigateAction.performed -= NavigateActionChanged;
        }

        public void OnPanelClose() {
            if(isActiveAndEnabled == false) { return; }

            _navigateAction.performed += NavigateActionChanged;

            SetDefaultSelectable();
        }

        /// <summary>
        /// This toggles the Button component, not the GameObject. Because GetFirstActiveButton
        /// tests isActiveAndEnabled, disabled buttons are also skipped when a default selection is
        /// chosen.
        /// </summary>
        public void InteractableCacheButton(bool interactable) {
            foreach(var item in cachedButtons) {
                item.enabled = interactable;
            }
        }

        private void SetDefaultSelectable() {
            var button = GetFirstActiveButton();
            if(button != null) {
                button.Select();
            }
        }

        /// <summary>
        /// Returns the first button in cachedButtons order that is active and enabled, or null if
        /// there is none.
        /// </summary>
        private Button GetFirstActiveButton() {
            foreach(var item in cachedButtons) {
                if(item.isActiveAndEnabled) {
                    return item;
                }
            }

            return null;
        }
    }
}

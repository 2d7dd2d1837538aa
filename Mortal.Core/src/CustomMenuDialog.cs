/*
 * Fungus menu dialog that can drop non-interactable options, refreshes each option's content once,
 * and keeps a button selected for keyboard or gamepad navigation. _dicUpdateButton maps cached
 * button names to whether their IMenuDialogOption content has been refreshed. It is rebuilt with
 * every entry false in Awake and OnEnable, and AddOption refreshes newly shown buttons through
 * UpdateOptions. The navigate handler restores selection when nothing is selected, and it is
 * detached between OnPanelOpen and OnPanelClose.
 */
using Fungus;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using MoonSharp.Interpreter;
using System.Collections.Generic;
using LegendOfMortalAccessibilityMod;

namespace Mortal.Core
{
    public class CustomMenuDialog : Fungus.MenuDialog
    {
        [SerializeField]
        [Label("保留非啟用的按鈕")]
        private bool useDisableButton = true;

        [SerializeField]
        protected InputActionAsset _inputActionAsset;

        protected InputAction _navigateAction;
        protected Dictionary<string, bool> _dicUpdateButton;

        protected override void Awake()
        {
            base.Awake();
            InitDicButton();
            _navigateAction = _inputActionAsset.FindAction("UI/Navigate");
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Rebuilt on each enable, so every option's content is refreshed again for the new
            // menu.
            InitDicButton();
            SetDefaultSelectable();
            // Subscribed here and removed in OnDisable, so the handler is live only while the
            // dialog is enabled.
            _navigateAction.performed += NavigateActionChanged;
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyStoryMenuOpen(this);
        }

        protected virtual void OnDisable()
        {
            _navigateAction.performed -= NavigateActionChanged;
        }

        private void NavigateActionChanged(InputAction.CallbackContext obj)
        {
            var eve = EventSystem.current;
            // Acts only when nothing is selected, leaving normal movement between buttons to the
            // EventSystem.
            if (eve.currentSelectedGameObject == null)
            {
                var button = GetFirstActiveButton();
                if (button != null)
                {
                    eve.SetSelectedGameObject(button.gameObject);
                }
            }
        }

        public override bool AddOption(string text, bool interactable, LuaEnvironment luaEnv, Closure callBack)
        {
            if (!useDisableButton && !interactable)
            {
                // Returns true as though the option had been added, so callers see no difference
                // when it is left out.
                return true;
            }

            var b = base.AddOption(text, interactable, luaEnv, callBack);
            UpdateOptions();
            return b;
        }

        /// <summary>
        /// 更新選單內容
        /// </summary>
        protected virtual void UpdateOptions()
        {
            foreach (var button in cachedButtons)
            {
                // A button is refreshed once per enable. Adding three options refreshes button 0
                // on the first call, button 1 on the second and button 2 on the third. Every
                // button name must be a key that InitDicButton added.
                if (button.isActiveAndEnabled && !_dicUpdateButton[button.name])
                {
                    var option = button.gameObject.GetComponent<IMenuDialogOption>();
                    if (option != null)
                    {
                        option.UpdateContent();
                        _dicUpdateButton[button.name] = true;
                    }
                }
            }
        }

        protected void InitDicButton()
        {
            _dicUpdateButton = new Dictionary<string, bool>();
            // Add throws on a duplicate key, so cached buttons need distinct names.
            foreach (var button in cachedButtons)
                _dicUpdateButton.Add(button.name, false);
        }

        public void OnPanelOpen()
        {
            // Each OnPanelOpen should be matched by one OnPanelClose. A close without a matching
            // open adds the handler a second time.
            if (isActiveAndEnabled)
            {
                _navigateAction.performed -= NavigateActionChanged;
            }
        }

        public void OnPanelClose()
        {
            if (isActiveAndEnabled)
            {
                _navigateAction.performed += NavigateActionChanged;
                SetDefaultSelectable();
            }
        }

        public void InteractableCacheButton(bool interactable)
        {
            foreach (var button in cachedButtons)
            {
                // Toggles the Button component, not its GameObject. A disabled Button is no longer
                // isActiveAndEnabled, so the selection helpers and UpdateOptions skip it.
                button.enabled = interactable;
            }
        }

        private void SetDefaultSelectable()
        {
            var button = GetFirstActiveButton();
            if (button != null)
            {
                button.Select();
            }
        }

        private Button GetFirstActiveButton()
        {
            // Returns the first button in cachedButtons order that is active and enabled, or null
            // if there is none.
            foreach (var button in cachedButtons)
            {
                if (button.isActiveAndEnabled)
                {
                    return button;
                }
            }

            return null;
        }
    }
}

/*
 * Lets an input action press a UI button. Awake resolves the action from its path when one is set,
 * and while the component is enabled the action is enabled and subscribed. Its performed event
 * invokes the button's onClick only when the button exists, the component's own active flag is set
 * and the button is interactable. A press sound then plays if a MenuToggleButton is assigned.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using NaughtyAttributes;

namespace Mortal.Core
{
    public class InputButton : MonoBehaviour
    {
        [SerializeField]
        private Button _button;
        [SerializeField]
        private MenuToggleButton _menuToggleButton;
        [SerializeField]
        private InputActionAsset _inputActionAsset;
        private InputAction _inputAction;
        [SerializeField]
        private bool _active = true;

        [SerializeField]
        private string _actionPath = "";

        private void Awake()
        {
            // With an empty path no action is resolved, and the enable and disable handlers do
            // nothing.
            if(!string.IsNullOrEmpty(_actionPath))
            {
                _inputAction = _inputActionAsset.FindAction(_actionPath);
            }
        }

        private void OnEnable()
        {
            if (_inputAction != null)
            {
                _inputAction.performed += InputActionChanged;
                _inputAction.Enable();
            }
        }

        private void OnDisable()
        {
            if (_inputAction != null)
            {
                // Only the handler is removed; the action itself is left enabled.
                _inputAction.performed -= InputActionChanged;
            }
        }

        public void SetActive(bool active)
        {
            _active = active;
        }

        private void InputActionChanged(InputAction.CallbackContext obj)
        {
            if(_button != null && _active && _button.interactable)
            {
                _button.onClick.Invoke();
                if (_menuToggleButton != null)
                {
                    _menuToggleButton.PlayPressSound();
                }
            }
        }
    }
}

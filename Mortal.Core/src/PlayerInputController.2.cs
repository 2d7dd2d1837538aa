/*
 * Bridges Unity's PlayerInput to scriptable game events. When the active control scheme changes,
 * it sets cursor lock and visibility and raises the scheme as an integer: 1 for gamepad, 0 for
 * keyboard and mouse. When a device is lost, it raises a disconnect event. Handlers are attached
 * in OnEnable and removed in OnDisable so they never outlive the component's active time.
 */
using OBB.Framework.ScriptableEvent;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Mortal.Core
{
    public class PlayerInputController : MonoBehaviour
    {
        [SerializeField]
        private PlayerInput _playerInput;
        [SerializeField]
        private IntegerGameEvent _controlSchemeChange;
        [SerializeField]
        private GameEvent _controllerDisconnect;

        /// <summary>
        /// These strings must equal the control scheme names in the input actions asset, or neither
        /// scheme branch below matches.
        /// </summary>
        private const string _gamePadScheme = "Gamepad";
        private const string _keyboradMouseScheme = "Keyboard&Mouse";

        public int ControlSchemeType
        {
            get
            {
                var currentScheme = _playerInput.currentControlScheme;

                // Any scheme other than the gamepad, including an unknown or null name, reads as
                // 0.
                if (currentScheme == _gamePadScheme) { return 1; }

                if (currentScheme == _keyboradMouseScheme) { return 0; }

                return 0;
            }
        }

        private void OnEnable()
        {
            _playerInput.onControlsChanged += OnControlsChanged;
            _playerInput.onDeviceLost += OnDeviceLost;
        }

        private void OnDisable()
        {
            _playerInput.onControlsChanged -= OnControlsChanged;
            _playerInput.onDeviceLost -= OnDeviceLost;
        }

        private void OnControlsChanged(PlayerInput input)
        {
            // An unrecognised scheme neither changes the cursor nor raises an event, unlike
            // ControlSchemeType, which reports 0 for it.
            var currentScheme = input.currentControlScheme;
            if (currentScheme == _gamePadScheme)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
                _controlSchemeChange.Raise(1);
            }

            if (currentScheme == _keyboradMouseScheme)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                _controlSchemeChange.Raise(0);
            }
        }

        private void OnDeviceLost(PlayerInput input)
        {
            _controllerDisconnect.Raise();
        }
    }
}

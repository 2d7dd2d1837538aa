/*
 * Tracks which control scheme PlayerInput is using and announces changes. Gamepad is reported as 1
 * and Keyboard&Mouse as 0 through a scriptable integer event, and losing a device raises a
 * separate event. The handlers are added on enable and removed on disable.
 */
using OBB.Framework.ScriptableEvent;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Mortal.Core
{
    public class PlayerInputController : MonoBehaviour
    {
        [SerializeField] private PlayerInput _playerInput;
        [SerializeField] private IntegerGameEvent _controlSchemeChange;
        [SerializeField] private GameEvent _controllerDisconnect;

        private const string _gamePadScheme = "Gamepad";
        private const string _keyboradMouseScheme = "Keyboard&Mouse";
        /// <summary>
        /// Any scheme other than Gamepad, including none, reads as 0.
        /// </summary>
        public int ControlSchemeType
        {
            get
            {
                var currentScheme = _playerInput.currentControlScheme;

                if (currentScheme == _gamePadScheme)
                {
                    return 1;
                }
                else if (currentScheme == _keyboradMouseScheme)
                {
                    return 0;
                }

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
            var currentScheme = input.currentControlScheme;

            if (currentScheme == _gamePadScheme)
            {
                // With a gamepad, the mouse cursor is locked and hidden. It is unlocked and shown
                // again when Keyboard&Mouse becomes current.
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
                _controlSchemeChange.Raise(1);
            }
            else if (currentScheme == _keyboradMouseScheme)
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

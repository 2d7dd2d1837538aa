/*
 * Shows a gamepad button icon for one input action, but only while the gamepad control scheme is
 * active. The scheme type is read from the scene's PlayerInputController on Start and on each
 * enable, and can also be pushed in through OnControlSchemeChangeHandler. Type 1 refreshes the
 * sprite and shows the display object; any other value hides it. The sprite comes from the icon
 * config, chosen by the action's Gamepad binding path and the kind of the current gamepad.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XInput;
using UnityEngine.InputSystem.DualShock;

namespace Mortal.Core
{
    public class GamepadIconController : MonoBehaviour
    {
        [SerializeField]
        private InputActionReference _assetReference;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private GameObject _displayObject;
        [SerializeField]
        private GamepadIconConfig _iconConfig;
        private PlayerInputController _playerInputController;

        private void Awake()
        {
            // Resolved in Awake so it is ready for OnEnable, which runs before Start on the first
            // activation.
            _playerInputController = FindObjectOfType<PlayerInputController>();
        }

        private void Start()
        {
            OnControlSchemeChangeHandler(_playerInputController.ControlSchemeType);
        }

        private void OnEnable()
        {
            OnControlSchemeChangeHandler(_playerInputController.ControlSchemeType);
        }

        public void OnControlSchemeChangeHandler(int type)
        {
            if(type == 1)
            {
                UpdateIcon();
                _displayObject.SetActive(true);
            }
            else
            {
                _displayObject.SetActive(false);
            }
        }

        void UpdateIcon()
        {
            // The binding is picked by its Gamepad group, and its path is the key handed to the
            // icon config.
            int index = _assetReference.action.GetBindingIndex("Gamepad");
            var bindingPath = _assetReference.action.bindings[index].path;
            Gamepad gamepad = Gamepad.current;
            _icon.sprite = GetIcon(bindingPath);
        }

        private Sprite GetIcon(string path)
        {
            Gamepad gamepad = Gamepad.current;
            Sprite s = null;
            // XInput pads use style 0 and DualShock pads style 1. The fallback also applies when
            // no gamepad is connected, because a null current gamepad matches neither type.
            if (gamepad is XInputController)
            {
                s = _iconConfig.GetIcon(path, 0);
            }
            else if (gamepad is DualShockGamepad)
            {
                s = _iconConfig.GetIcon(path, 1);
            }
            else
            {
                s = _iconConfig.GetIcon(path, 0); // 預設使用 xbox 的樣式
            }

            return s;
        }
    }
}

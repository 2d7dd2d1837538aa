/*
 * Implements a hold-to-trigger button. Pressing with the pointer or starting the bound input
 * action sets a pressed flag, and Update adds up held time while the button is active. Once that
 * time passes the threshold, the UnityEvent fires and progress resets. The fill image shows
 * progress as a fraction of the hold time. Releasing, leaving with the pointer, a performed Press
 * interaction, or disabling the component clears progress. Hover objects follow pointer hover and
 * the active control scheme: shown for gamepad, hidden for keyboard and mouse.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Interactions;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class LongClickButton : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Compared against PlayerInput.currentControlScheme; other scheme names leave the hover
        /// objects unchanged.
        /// </summary>
        private const string _gamePadScheme = "Gamepad";
        private const string _keyboradMouseScheme = "Keyboard&Mouse";

        [SerializeField]
        private PlayerInput _playerInput;
        [SerializeField]
        private float _holdTime = 2;
        /// <summary>
        /// When false, holding makes no progress and hover changes are ignored, but progress
        /// already counted is not cleared.
        /// </summary>
        [SerializeField]
        private bool _active = true;
        [SerializeField]
        private InputActionReference _actionReference;
        [SerializeField]
        private Image _fillImage;
        [SerializeField]
        private UnityEvent _onLongClick;
        [SerializeField]
        private GameObject[] _hoverObjects;

        private bool _pointerDown;
        private float _pointerDownTimer;

        private void Awake()
        {
            ResetButton();
            ShowHoverObject(false);
        }

        private void OnEnable()
        {
            _actionReference.action.started += ActionStarted;
            _actionReference.action.performed += ActionPerformed;
            _playerInput.onControlsChanged += OnControlsChanged;
        }

        private void OnDisable()
        {
            // Resetting here means a re-enabled button starts from zero, and the hover objects are
            // hidden whatever _active is.
            ResetButton();
            ShowHoverObject(false);
            _actionReference.action.started -= ActionStarted;
            _actionReference.action.performed -= ActionPerformed;
            _playerInput.onControlsChanged -= OnControlsChanged;
        }

        private void Update()
        {
            if (_pointerDown && _active)
            {
                _pointerDownTimer += Time.deltaTime;
                // Strictly greater: with _holdTime 2, a hold that reaches exactly 2.0 fires on a
                // later frame.
                if (_pointerDownTimer > _holdTime)
                {
                    _onLongClick?.Invoke();
                    ResetButton();
                }
                // Also runs after a reset, which then writes 0; otherwise, with _holdTime 2 and
                // 1.5 seconds held, the fill is 0.75.
                _fillImage.fillAmount = _pointerDownTimer / _holdTime;
            }
        }

        private void ActionStarted(InputAction.CallbackContext context)
        {
            _pointerDown = true;
        }

        private void ActionPerformed(InputAction.CallbackContext obj)
        {
            // Only a performed event from a Press interaction ends the hold; performed events from
            // other interactions leave it running.
            if (obj.interaction is PressInteraction)
            {
                ResetButton();
            }
        }

        private void OnControlsChanged(PlayerInput input)
        {
            if (input.currentControlScheme == _gamePadScheme)
            {
                if (_active)
                {
                    ShowHoverObject(true);
                }
            }
            else if (input.currentControlScheme == _keyboradMouseScheme)
            {
                if (_active)
                {
                    ShowHoverObject(false);
                }
            }
        }

        public void SetActive(bool active)
        {
            _active = active;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _pointerDown = true;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_active)
            {
                ShowHoverObject(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_active)
            {
                ResetButton();
                ShowHoverObject(false);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // The pressed flag clears even when inactive, but the timer and fill reset only when
            // active.
            _pointerDown = false;
            if (_active)
            {
                ResetButton();
            }
        }

        public void ActiveHoverObject()
        {
            if (_active)
            {
                ShowHoverObject(true);
            }
        }

        private void ResetButton()
        {
            _pointerDown = false;
            _fillImage.fillAmount = 0;
            _pointerDownTimer = 0;
        }

        private void ShowHoverObject(bool show)
        {
            foreach (var item in _hoverObjects)
            {
                item.SetActive(show);
            }
        }
    }
}

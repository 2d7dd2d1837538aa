/*
 * Turns a held pointer press or a held input action into a long-click event. A pointer down or the
 * action's started callback sets _pointerDown. While that flag is set and the button is active,
 * Update adds frame time, fills _fillImage to match, and invokes _onLongClick once the hold passes
 * _holdTime, then resets. Releasing, leaving, disabling, or a performed PressInteraction cancels
 * the hold. The hover objects follow pointer hover and the gamepad or keyboard-and-mouse control
 * scheme.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Mortal.Core
{
    public class LongClickButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private PlayerInput _playerInput;

        [SerializeField]
        private InputActionReference _actionReference;

        [SerializeField]
        private Image _fillImage;

        [SerializeField]
        private float _holdTime = 2;

        /// <summary>
        /// When false, the timer stops advancing and the hover objects ignore hover, scheme changes
        /// and ActiveHoverObject, but pointer and action callbacks still set _pointerDown.
        /// </summary>
        [SerializeField]
        private bool _active = true;

        [SerializeField]
        private UnityEvent _onLongClick;

        [SerializeField]
        private GameObject[] _hoverObjects;

        /// <summary>
        /// These must match the control scheme names in the PlayerInput's actions; any other scheme
        /// leaves the hover objects as they are.
        /// </summary>
        private const string _gamePadScheme = "Gamepad";
        private const string _keyboradMouseScheme = "Keyboard&Mouse";

        private bool _pointerDown;
        private float _pointerDownTimer;

        private void Awake()
        {
            ResetButton();
            ShowHoverObject(false);
        }

        /// <summary>
        /// OnDisable removes each of these subscriptions, so handlers do not stack up across enable
        /// cycles.
        /// </summary>
        private void OnEnable()
        {
            _actionReference.action.started += ActionStarted;
            _actionReference.action.performed += ActionPerformed;

            _playerInput.onControlsChanged += OnControlsChanged;
        }

        private void OnDisable()
        {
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
                // With _holdTime 2 the event fires on the first frame the timer exceeds 2 seconds,
                // about frame 121 at 60 fps. ResetButton then zeroes the timer, so the next line
                // writes a fill of 0.
                if (_pointerDownTimer > _holdTime)
                {
                    if (_onLongClick != null)
                    {
                        _onLongClick.Invoke();
                    }
                    ResetButton();
                }

                // Holding for 1 second of a 2-second hold gives a fill of 0.5.
                _fillImage.fillAmount = _pointerDownTimer / _holdTime;
            }
        }

        private void ActionStarted(InputAction.CallbackContext context)
        {
            _pointerDown = true;
        }

        private void ActionPerformed(InputAction.CallbackContext obj)
        {
            // Only performed callbacks from a PressInteraction cancel the hold; other interactions
            // leave the timer running.
            if (obj.interaction is UnityEngine.InputSystem.Interactions.PressInteraction)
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
            else if(input.currentControlScheme == _keyboradMouseScheme)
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
            // Cleared even while inactive, so a press released while inactive cannot resume
            // counting after SetActive(true).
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
            foreach(GameObject game in _hoverObjects)
            {
                game.SetActive(show);
            }
        }
    }
}

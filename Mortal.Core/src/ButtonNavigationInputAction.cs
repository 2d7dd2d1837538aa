/*
 * Steps through a fixed row of buttons with two input actions and clicks the button it lands on.
 * The handlers are attached only while the component is enabled, and the index starts at 0 and is
 * clamped to the ends of the array. AccessibilityRuntime is notified after each step and also when
 * a step is refused at either end.
 */
using UnityEngine;
using UnityEngine.UI;
using LegendOfMortalAccessibilityMod;

namespace Mortal.Core
{
    public class ButtonNavigationInputAction : MonoBehaviour
    {
        [SerializeField]
        private UnityEngine.InputSystem.InputActionAsset _inputActionAsset;

        [SerializeField]
        private UnityEngine.InputSystem.InputActionReference _previousAction;

        [SerializeField]
        private UnityEngine.InputSystem.InputActionReference _nextAction;

        [SerializeField]
        private Button[] _buttons;

        private int _currentIndex;

        private void Awake()
        {
            _currentIndex = 0;
        }

        /// <summary>
        /// Subscribing in OnEnable and unsubscribing in OnDisable keeps exactly one handler per
        /// action while active, so re-enabling does not double the clicks.
        /// </summary>
        private void OnEnable()
        {
            _previousAction.action.performed += PreviousActionPerfomed;
            _nextAction.action.performed += NextActionPerformed;
        }

        private void OnDisable()
        {
            _previousAction.action.performed -= PreviousActionPerfomed;
            _nextAction.action.performed -= NextActionPerformed;
        }

        private void NextActionPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            // Example: with 3 buttons and the index at 2, Next only notifies, and the index stays
            // at 2.
            if (_currentIndex == _buttons.Length - 1)
            {
                AccessibilityRuntime.NotifyButtonNavigation(this);
                return;
            }

            _currentIndex += 1;
            Button button = _buttons[_currentIndex];
            // If the new button is not interactable, the index still moves, but nothing is clicked
            // or notified.
            if (button.interactable)
            {
                button.onClick.Invoke();
                AccessibilityRuntime.NotifyButtonNavigation(this);
            }
        }

        private void PreviousActionPerfomed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            if (_currentIndex == 0)
            {
                AccessibilityRuntime.NotifyButtonNavigation(this);
                return;
            }

            _currentIndex -= 1;
            Button button = _buttons[_currentIndex];
            if (button.interactable)
            {
                button.onClick.Invoke();
                AccessibilityRuntime.NotifyButtonNavigation(this);
            }
        }

        public void ClickFirstButton()
        {
            if (_buttons != null && _buttons.Length > 0)
            {
                if (_buttons[0].interactable)
                {
                    _buttons[0].onClick.Invoke();
                }
            }
            // The index resets even when the array is empty or the first button is not
            // interactable, so Next then moves to button 1.
            _currentIndex = 0;
        }
    }
}

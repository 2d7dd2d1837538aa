/*
 * Steps through a row of toggles with the previous and next input actions, tracking its position
 * in _currentToggleIndex. Each step switches the neighbouring toggle on. If that toggle is not
 * interactable, the index is put back, so movement stops there rather than skipping over it. Every
 * outcome notifies the accessibility runtime.
 */
using UnityEngine;
using UI = UnityEngine.UI;
using UnityEngine.InputSystem; 
using UnityEngine.EventSystems;

namespace Mortal.Core
{
    public class ToggleNavigationInputAction : MonoBehaviour
    {
        [SerializeField] private InputActionAsset _inputActionAsset;
        [SerializeField] private InputActionReference _previousAction;
        [SerializeField] private InputActionReference _nextAction;

        [SerializeField] private UI.Toggle[] _toggleButtons;

        /// <summary>
        /// Tracked separately from the toggles' own state. Anything that switches a toggle by other
        /// means should call SetCurrentIndex to keep it in step.
        /// </summary>
        private int _currentToggleIndex;

        private void Awake()
        {
            _currentToggleIndex = 0;
        }
        private void OnEnable()
        {
            // Subscribing in OnEnable and removing in OnDisable pairs the handlers. A disabled
            // panel ignores the actions, and re-enabling adds no duplicates.
            _previousAction.action.performed += PreviousActionPerfomed;
            _nextAction.action.performed += NextActionPerformed;
        }
        private void OnDisable()
        {
            _previousAction.action.performed -= PreviousActionPerfomed;
            _nextAction.action.performed -= NextActionPerformed;
        }
        private void NextActionPerformed(InputAction.CallbackContext context)
        {
            // At the last toggle the index stays put, but the notification still fires.
            if (_currentToggleIndex == _toggleButtons.Length-1)
            {
                LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyToggleNavigation(this);
                return;
            }
            _currentToggleIndex++;
            var nextToggle = _toggleButtons[_currentToggleIndex]; 
            if (nextToggle.interactable)
            {
                // Setting isOn to the value it already has raises no onValueChanged. An already-on
                // toggle therefore gets the event invoked by hand so its listeners run again.
                if (nextToggle.isOn)
                {
                    // for trigger fungus
                    nextToggle.onValueChanged.Invoke(true);
                    LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyToggleNavigation(this);
                }
                else
                {
                    nextToggle.isOn = true;
                    LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyToggleNavigation(this);
                }
                
            }
            else
            {
                // Undoes the step. For example, from index 1, if toggle 2 is not interactable the
                // index returns to 1 and no toggle changes state.
                _currentToggleIndex--;
                LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyToggleNavigation(this);
            }
        }

        private void PreviousActionPerfomed(InputAction.CallbackContext context)
        {
            if (_currentToggleIndex == 0)
            {
                LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyToggleNavigation(this);
                return;
            }
            _currentToggleIndex--;
            var previousToggle = _toggleButtons[_currentToggleIndex];
            if (previousToggle.interactable)
            {
                if (previousToggle.isOn)
                {
                    // for trigger fungus 
                    previousToggle.onValueChanged.Invoke(true);
                    LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyToggleNavigation(this);
                }
                else
                {
                    previousToggle.isOn = true;
                    LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyToggleNavigation(this);
                }
            }
            else
            {
                _currentToggleIndex++;
                LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyToggleNavigation(this);
            }
        }

        /// <summary>
        /// Selects the first toggle if it is interactable, invoking onValueChanged explicitly so
        /// its listeners run even if it was already on. The index returns to 0 in every case,
        /// including an empty or null array.
        /// </summary>
        public void SetFirstToggleOn()
        {
            if (_toggleButtons != null && _toggleButtons.Length > 0)
            {
                var firstToggle = _toggleButtons[0]; 

                if (firstToggle.interactable)
                {
                    firstToggle.isOn = true; 
                    firstToggle.onValueChanged.Invoke(true); 
                }
            }

            _currentToggleIndex = 0; 
        }

        public void SetCurrentIndex(int index)
        {
            _currentToggleIndex = index; 
        }
    }
}

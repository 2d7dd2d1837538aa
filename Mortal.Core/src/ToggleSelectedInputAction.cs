/*
 * Flips a selection mode each time the Player/ToggleSelected action is performed. It clears the
 * current UI selection, selects _defaultSelectedTip when the mode turns on, and reports the new
 * state through OnToggle.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System; 
using UnityEngine.EventSystems;

namespace Mortal.Core
{
    public class ToggleSelectedInputAction : MonoBehaviour
    {
        [SerializeField] private InputActionAsset _inputActionAsset;
        [SerializeField] private Selectable _defaultSelectedTip;

        private InputAction _action;
        private bool _toggleSelected; 

        /// <summary>
        /// Starts with an empty delegate so raising it needs no null check.
        /// </summary>
        public event Action<bool> OnToggle = delegate { };

        private void Awake()
        {
            _action = _inputActionAsset.FindAction("Player/ToggleSelected");
        }
        private void OnEnable()
        {
            EnableAction();
        }
        private void OnDisable()
        {
            DisableAction();
        }
        private void SelectedAction(InputAction.CallbackContext context)
        {
            _toggleSelected = !_toggleSelected;
            EventSystem.current.SetSelectedGameObject(null);

            if (_toggleSelected)
                _defaultSelectedTip.Select();

            OnToggle(_toggleSelected);
        }


        /// <summary>
        /// Each call adds one more subscription, so calls must be balanced with DisableAction.
        /// OnEnable and OnDisable already pair them for the component's enabled lifetime.
        /// </summary>
        public void EnableAction()
        {
            _action.performed += SelectedAction;
        }
        public void DisableAction()
        {
            _action.performed -= SelectedAction;
        }
    }
}

/*
 * Controls the player status window: a row of tab toggles, each with a CommonPanel page, stepped
 * through by the Nav_Right_1 and Nav_Left_1 input actions. _currentToggleIndex follows whichever
 * toggle turns on, whether by click or by navigation. OnPanelOpen resets to the first tab, opens
 * the scroll window and sets the social button from relationship data. OnInnerPanelOpen and
 * OnInnerPanelClose lock and unlock the tabs and close button while a nested panel is showing.
 */
using Fungus;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using LegendOfMortalAccessibilityMod;
using LegendOfMortalAccessibilityMod.Localization;

namespace Mortal.Core
{
    [RequireComponent(typeof(CommonPanel))]
    public class PlayerStatusPanel : MonoBehaviour
    {
        [SerializeField]
        private InputActionAsset _inputActionAsset;
        [SerializeField]
        private ToggleSelectedInputAction _homeToggleSelectedInputAction;
        [SerializeField]
        private Button _closeButton;

        [SerializeField]
        private Toggle _defaultStatusButton;

        [SerializeField]
        private Toggle[] _toggleButtons;

        [SerializeField, ReorderableList]
        private CommonPanel[] _panels;

        [SerializeField]
        private GameObject _testPanel;

        [SerializeField]
        private CommonPanel _commonPanel;

        [SerializeField]
        private ScrollWindowBackground _scrollWindow;

        [SerializeField]
        private RelationshipData _relationshipData;
        [SerializeField]
        private MenuToggleButton _socialButton;

        private int _currentToggleIndex = 0;

        private InputAction _navRight_1;
        private InputAction _navLeft_1;

        private void Awake()
        {
            _closeButton.onClick.AddListener(CloseButtonClick);

            // FindAction returns null for a missing name, and subscribing in OnEnable would then
            // fail. Awake runs before OnEnable, so these are set in time.
            _navRight_1 = _inputActionAsset.FindAction("Nav_Right_1");
            _navLeft_1 = _inputActionAsset.FindAction("Nav_Left_1");

            for (var i = 0; i < _toggleButtons.Length; i++)
            {
                // Copying i gives each lambda its own index; capturing i directly would make every
                // toggle report the final loop value.
                var index = i;
                _toggleButtons[index].onValueChanged.AddListener((value) =>
                {
                    // Only turning on updates the index; the toggle turning off during the same
                    // switch is ignored.
                    if (value)
                    {
                        _currentToggleIndex = index;
                    }
                });
            }
        }

        private void OnEnable()
        {
            _navRight_1.performed += NavRight_1_Started;
            _navLeft_1.performed += NavLeft_1_Started;
        }

        private void OnDisable()
        {
            _navRight_1.performed -= NavRight_1_Started;
            _navLeft_1.performed -= NavLeft_1_Started;
        }

        private void Update()
        {
        }

        /// <summary>
        /// Moves at most one step. If the neighbour is not interactable, the index is restored and
        /// nothing changes, so a disabled tab is not skipped over. Example: on tab 2 with tab 1
        /// disabled, pressing left stays on tab 2. Setting isOn also fires the Awake listener,
        /// which sets the same index.
        /// </summary>
        private void NavLeft_1_Started(InputAction.CallbackContext obj)
        {
            if (_currentToggleIndex == 0)
                return;

            _currentToggleIndex--;
            var button = _toggleButtons[_currentToggleIndex];
            if (button.interactable)
            {
                button.isOn = true;
                return;
            }

            _currentToggleIndex++;
        }

        private void NavRight_1_Started(InputAction.CallbackContext obj)
        {
            // Stops at the last toggle; otherwise this mirrors the left-step logic.
            if (_currentToggleIndex == (_toggleButtons.Length - 1))
                return;

            _currentToggleIndex++;
            var button = _toggleButtons[_currentToggleIndex];
            if (button.interactable)
            {
                button.isOn = true;
                return;
            }

            // 切換失敗，返回上一步
            _currentToggleIndex--;
        }

        public void OnPanelOpen()
        {
            // The default toggle is taken to be index 0, with panel 0 as its page, so these three
            // resets agree.
            _defaultStatusButton.isOn = true;
            _currentToggleIndex = 0;
            SetDefaultPanel(0);

            StartCoroutine(_scrollWindow.Open());
            SetSocialButtonActive();

            // Selection is cleared and AccessibilityRuntime notified only when something was
            // selected.
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                EventSystem.current.SetSelectedGameObject(null);
                AccessibilityRuntime.NotifyPanelOpen(this);
            }
        }

        public void OnInnerPanelOpen()
        {
            // While a nested panel is open, the close button's input and all tabs are disabled.
            // The navigation handlers then find the neighbouring tab non-interactable and do not
            // switch.
            _closeButton.GetComponent<InputButton>().SetActive(false);
            InteractableToggleButtons(false);
        }

        public void OnInnerPanelClose()
        {
            _closeButton.GetComponent<InputButton>().SetActive(true);
            // Closing re-enables the home toggle action as well as the close button and tabs.
            _homeToggleSelectedInputAction.EnableAction();
            InteractableToggleButtons(true);
        }

        private void CloseButtonClick()
        {
            _commonPanel.Show(false);
        }

        private void SetDefaultPanel(int index)
        {
            // Hides every page before showing the requested one, so exactly one page ends up
            // shown; index must be within _panels.
            foreach (var item in _panels)
            {
                item.Show(false);
            }

            _panels[index].Show(true);
        }

        private void SetSocialButtonActive()
        {
            // The social tab is shown and clickable only when some relationship is active. Init is
            // called after its active state is set.
            var active = _relationshipData.HasAnyActive();
            _socialButton.SetActive(active);
            _socialButton.Init();
            _socialButton.GetComponent<Toggle>().interactable = active;
        }

        private void InteractableToggleButtons(bool value)
        {
            foreach (var item in _toggleButtons)
            {
                item.interactable = value;
            }
        }
    }
}

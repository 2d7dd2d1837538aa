/*
 * Runs the player status screen, where a row of toggles picks one tab. Awake records which toggle
 * is on and finds the left and right navigation actions. The actions are bound in OnEnable, which
 * runs after Awake. OnPanelOpen resets the screen to the first tab, opens the scroll background
 * and enables or disables the social button. The inner-panel methods lock and unlock the close
 * button and the tab toggles.
 */
using LegendOfMortalAccessibilityMod;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Mortal.Core
{
    [RequireComponent(typeof(CommonPanel))]
    public class PlayerStatusPanel : MonoBehaviour
    {
        [SerializeField] private InputActionAsset _inputActionAsset;
        [SerializeField] private ToggleSelectedInputAction _homeToggleSelectedInputAction;
        [SerializeField] private Button _closeButton;
        [SerializeField] private Toggle _defaultStatusButton;
        [SerializeField] private Toggle[] _toggleButtons;
        [SerializeField, NaughtyAttributes.ReorderableList] private CommonPanel[] _panels;
        [SerializeField] private GameObject _testPanel;
        [SerializeField] private CommonPanel _commonPanel;
        [SerializeField] private ScrollWindowBackground _scrollWindow;
        [SerializeField] private RelationshipData _relationshipData;
        [SerializeField] private MenuToggleButton _socialButton;

        private int _currentToggleIndex;

        private void Awake()
        {
            _closeButton.onClick.AddListener(CloseButtonClick);

            _navRight_1 = _inputActionAsset.FindAction("Nav_Right_1");
            _navLeft_1 = _inputActionAsset.FindAction("Nav_Left_1");

            for (int i = 0; i < _toggleButtons.Length; i++)
            {
                // The index is copied so each listener keeps its own value and does not share the
                // loop variable.
                int index = i;
                _toggleButtons[index].onValueChanged.AddListener(value =>
                {
                    if (value)
                    {
                        _currentToggleIndex = index;
                    }
                });
            }
        }

        InputAction _navRight_1;
        InputAction _navLeft_1;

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

        private void OnDestroy()
        {
            _relationshipData.ReleaseAll();
        }

        private void Update()
        {
        }

        /// <summary>
        /// Moves one tab to the left. If that toggle is not interactable, the index is restored and
        /// nothing changes. For example, from index 2 with toggle 1 disabled, the selection stays
        /// on 2.
        /// </summary>
        private void NavLeft_1_Started(InputAction.CallbackContext obj)
        {
            if (_currentToggleIndex == 0)
                return;

            _currentToggleIndex--;
            Toggle toggle = _toggleButtons[_currentToggleIndex];

            if (toggle.interactable)
            {
                toggle.isOn = true;
            }
            else
            {
                _currentToggleIndex++;
            }
        }

        /// <summary>
        /// Moves one tab to the right with the same rule, and stops at the last toggle.
        /// </summary>
        private void NavRight_1_Started(InputAction.CallbackContext obj)
        {
            if (_currentToggleIndex == _toggleButtons.Length - 1)
                return;

            _currentToggleIndex++;
            Toggle toggle = _toggleButtons[_currentToggleIndex];

            if (toggle.interactable)
            {
                toggle.isOn = true;
            }
            else
            {
                _currentToggleIndex--;
            }
        }

        public void OnPanelOpen()
        {
            // Turning on the default toggle also runs its listener. The index is then set to 0 and
            // only the first panel is shown.
            _defaultStatusButton.isOn = true;
            _currentToggleIndex = 0;
            SetDefaultPanel(0);

            StartCoroutine(_scrollWindow.Open());
            SetSocialButtonActive();

            #region 鍵鼠、手把操作開關

            // Focus is cleared, and AccessibilityRuntime is notified, only when something was
            // already selected.
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                EventSystem.current.SetSelectedGameObject(null);
                AccessibilityRuntime.NotifyPanelOpen(this);
            }

            #endregion
        }

        /// <summary>
        /// While an inner panel is open, the close button's input and all tab toggles are disabled.
        /// OnInnerPanelClose restores them and re-enables the home toggle action.
        /// </summary>
        public void OnInnerPanelOpen()
        {
            _closeButton.GetComponent<InputButton>().SetActive(false);
            InteractableToggleButtons(false);
        }

        public void OnInnerPanelClose()
        {
            _closeButton.GetComponent<InputButton>().SetActive(true);
            _homeToggleSelectedInputAction.EnableAction();

            InteractableToggleButtons(true);
        }

        private void CloseButtonClick()
        {
            _commonPanel.Show(false);
        }

        private void SetDefaultPanel(int index)
        {
            // Hides every panel and then shows the one at index.
            foreach (var item in _panels)
            {
                item.Show(false);
            }

            _panels[index].Show(true);
        }

        private void SetSocialButtonActive()
        {
            // The social button's active flag and its Toggle's interactable both follow whether
            // any relationship is active. Init then refreshes the button's look.
            bool hasAnyActive = _relationshipData.HasAnyActive();
            _socialButton.SetActive(hasAnyActive);
            _socialButton.Init();
            _socialButton.GetComponent<Toggle>().interactable = hasAnyActive;
        }

        private void InteractableToggleButtons(bool value)
        {
            foreach (Toggle toggle in _toggleButtons)
            {
                toggle.interactable = value;
            }
        }
    }
}

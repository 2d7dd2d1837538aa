/*
 * Runs the in-game system menu. Continue closes it, and title closes it before loading the title
 * scene. Save, load and system settings each open a sub-panel and remember which button opened it.
 * When an inner panel closes, continue is re-enabled and focus returns to that remembered button,
 * or to the default selectable if there is none. The save sub-panel closes itself after either
 * confirming through SaveSystem or cancelling.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace Mortal.Core
{
    /// <summary>
    /// 系統選單面板
    /// </summary>
    [RequireComponent(typeof(CommonPanel))]
    public class MenuPanel : MonoBehaviour
    {
        [SerializeField]
        private Selectable _defaultSelected;
        [SerializeField]
        private Button _continueButton;
        [SerializeField]
        private Button _titleButton;
        [SerializeField]
        private Button _giveupButton;
        [SerializeField]
        private Button _saveButton;
        [SerializeField]
        private Button _loadButton;
        [SerializeField]
        private Button _confirmSaveButton;
        [SerializeField]
        private Button _cancelSaveButton;
        [SerializeField]
        private Button _systemSettingButton;
        [SerializeField]
        private CommonPanel _systemSettingsPanel;
        [SerializeField]
        private CommonPanel _savePanel;
        [SerializeField]
        private CommonPanel _loadPanel;
        [SerializeField]
        private MenuToggleButton _saveMenuToggleButton;
        /// <summary>
        /// Taken from the same GameObject, which RequireComponent guarantees.
        /// </summary>
        private CommonPanel _commonPanel;
        /// <summary>
        /// The button that last opened a sub-panel. It stays null until one is opened, and until
        /// then focus returns to _defaultSelected.
        /// </summary>
        private Button _currentButton;
        /// <summary>
        /// AddButtonClickListener skips null buttons, so any of these may be left unassigned.
        /// </summary>
        private void Awake()
        {
            _commonPanel = GetComponent<CommonPanel>();
            AddButtonClickListener(_continueButton, ContinueButtonClick);
            AddButtonClickListener(_titleButton, TitleButtonClick);
            AddButtonClickListener(_saveButton, SaveButtonClick);
            AddButtonClickListener(_loadButton, LoadButtonClick);
            AddButtonClickListener(_systemSettingButton, SystemSettingButtonClick);
            AddButtonClickListener(_confirmSaveButton, ConfirmSaveButtonClick);
            AddButtonClickListener(_cancelSaveButton, CancelSaveButtonClick);
        }

        /// <summary>
        /// Keeps the save button's interactable state and its toggle button in step, then re-runs
        /// Init on the toggle.
        /// </summary>
        public void ToggleSaveButton(bool active)
        {
            _saveButton.interactable = active;
            _saveMenuToggleButton.SetActive(active);
            _saveMenuToggleButton.Init();
        }

        public void ShowSystemSettings(bool show)
        {
            _systemSettingsPanel.Show(show);
        }

        /// <summary>
        /// Re-inits the toggle state of the five main buttons, then gives focus to the default
        /// selectable.
        /// </summary>
        public void OnPanelOpen()
        {
            InitButton(_continueButton);
            InitButton(_titleButton);
            InitButton(_saveButton);
            InitButton(_loadButton);
            InitButton(_systemSettingButton);
            _defaultSelected.Select();
        }

        public void OnSavePanelOpen()
        {
            InitButton(_confirmSaveButton);
            InitButton(_cancelSaveButton);
        }



        /// <summary>
        /// 設定介面關閉
        /// </summary>
        public void OnSystemPanelClose()
        {

        }


        /// <summary>
        /// Continue stays disabled while a save, load or settings panel is open over the menu.
        /// </summary>
        public void OnInnerPanelOpen()
        {
            _continueButton.interactable = false;
        }

        public void OnInnerPanelClose()
        {
            _continueButton.interactable = true;
            if (_currentButton != null)
            {
                _currentButton.Select();
            }
            else
            {
                _defaultSelected.Select();
            }
        }

        private void ContinueButtonClick()
        {
            _commonPanel.Show(false);
        }

        private void SaveButtonClick()
        {
            _currentButton = _saveButton;
            _savePanel.Show(true);
        }

        private void ConfirmSaveButtonClick()
        {
            // Saves first, then closes the confirm panel.
            SaveSystem.Instance.SaveGameData();
            _savePanel.Show(false);
        }

        private void CancelSaveButtonClick()
        {
            _savePanel.Show(false);
        }

        private void LoadButtonClick()
        {
            _currentButton = _loadButton;
            _loadPanel.Show(true);
        }

        private void TitleButtonClick()
        {
            // The menu is hidden before the title scene is requested.
            _commonPanel.Show(false);
            SceneController.Instance.LoadTitle();
        }

        private void SystemSettingButtonClick()
        {
            _currentButton = _systemSettingButton;
            _systemSettingsPanel.Show(true);
        }

        private void AddButtonClickListener(Button button, UnityAction action)
        {
            if (button == null)
                return;
            button.onClick.AddListener(action);
        }

        //特殊目的用
        private void InitButton(Button button)
        {
            if (button == null)
            {
                return;
            }
            button.GetComponent<MenuToggleButton>().Init();
        }
    }
}

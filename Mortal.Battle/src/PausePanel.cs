/*
 * Runs the pause menu. It wires its buttons to GameLevelManager actions and to three inner panels:
 * load, key bindings and system settings. Opening an inner panel records the button that opened
 * it. The OnInner animation-event handlers turn the listed menu buttons off while an inner panel
 * is open. On close they turn them back on and restore focus to the recorded button. The give-up
 * and test buttons hide the menu and reset the time scale before the game-over sequence is
 * requested.
 */
using UnityEngine;
using UnityEngine.UI;
using Mortal.Core;

namespace Mortal.Battle
{
    public class PausePanel : MonoBehaviour
    {
        [SerializeField] Selectable _defaultSelectable;
        [SerializeField] CommonPanel _commonPanel;
        [SerializeField] Button _continueButton;
        [SerializeField] Button _loadButton;
        [SerializeField] Button _keyboradButton;
        [SerializeField] Button _systemSettingButton;
        [SerializeField] Button _titleButton;
        [SerializeField] Button _giveupButton;
        [SerializeField] CommonPanel _systemSettingsPanel;
        [SerializeField] CommonPanel _keyboradSettingPanel;
        [SerializeField] CommonPanel _loadPanel;
        [SerializeField] GameObject _victoryTimeout;
        [SerializeField] GameObject _victoryDefeat;

        [SerializeField] Button _testWinButton;
        [SerializeField] Button _testLoseButton;

        /// <summary>
        /// The buttons that InteractableButtons switches on and off as a group while an inner panel
        /// is open.
        /// </summary>
        [SerializeField] Button[] _interactableButtons;

        /// <summary>
        /// Remembers which button opened the current inner panel so that focus can go back to it
        /// when the panel closes.
        /// </summary>
        private Button _currentButton;

        private void Awake()
        {
            _continueButton.onClick.AddListener(ContinueButtonClick);
            _titleButton.onClick.AddListener(TitleButtonClick);
            _loadButton.onClick.AddListener(LoadButtonClick);
            _keyboradButton.onClick.AddListener(KeyboardButtonClick);
            _systemSettingButton.onClick.AddListener(SystemButtonClick);
            _giveupButton.onClick.AddListener(GiveupButtonClick);

            _testWinButton.onClick.AddListener(WinButtonClick);
            // The test lose button reuses the give-up path, so it also calls GiveUpExecute.
            _testLoseButton.onClick.AddListener(GiveupButtonClick);
        }

        public void Setup(bool timeout, bool defeat)
        {
            _victoryTimeout.SetActive(false);
            _victoryDefeat.SetActive(false);
        }

        private void KeyboardButtonClick()
        {
            _currentButton = _keyboradButton;
            _keyboradSettingPanel.Show(true);
        }

        private void LoadButtonClick()
        {
            _currentButton = _loadButton;
            _loadPanel.Show(true);
        }

        private void SystemButtonClick()
        {
            _currentButton = _systemSettingButton;
            _systemSettingsPanel.Show(true);

            // The system panel turns the menu buttons off right away here, without waiting only on
            // OnInnerPanelOpen.
            InteractableButtons(false);
        }

        private void ContinueButtonClick()
        {
            GameLevelManager.Instance.ContinueGame();
        }

        private void TitleButtonClick()
        {
            GameLevelManager.Instance.GoTitle();
        }

        private void GiveupButtonClick()
        {
            _commonPanel.Show(false);

            // Time.timeScale goes back to 1 before the game over is requested, since scaled-time
            // waits such as WaitForSeconds would never finish at a scale of 0.
            Time.timeScale = 1;
            GameLevelManager.Instance.GiveUpExecute();
            GameLevelManager.Instance.ShowGameOver(GameOverType.EnemyWin, true);
        }

        private void WinButtonClick()
        {
            _commonPanel.Show(false);
            
            Time.timeScale = 1;

            // Unlike give-up, the test win skips GiveUpExecute and goes straight to the game over.
            GameLevelManager.Instance.ShowGameOver(GameOverType.FriendWin, true);
        }

        public void Show(bool isPause)
        {
            _commonPanel.Show(isPause);
        }

#region Animation Event
        public void OnPanelOpen()
        {
            _defaultSelectable.Select();
        }

        public void OnKeyboradPanelOpen()
        {
            // Clears the selection, so no menu button keeps focus while the key-binding panel is
            // open.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }

        public void OnInnerPanelOpen()
        {
            InteractableButtons(false);
        }

        public void OnInnerPanelClose()
        {
            InteractableButtons(true);

            // Falls back to the default selectable when no inner panel has been opened yet.
            if(_currentButton != null)
            {
                _currentButton.Select();
            }
            else
            {
                _defaultSelectable.Select();
            }
        }
#endregion

        private void InteractableButtons(bool interactable)
        {
            foreach (var btn in _interactableButtons)
            {
                btn.interactable = interactable;
            }
        }


        
    }
}

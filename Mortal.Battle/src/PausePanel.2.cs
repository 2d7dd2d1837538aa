/*
 * Pause menu for the battle. Awake wires each button: continue and title go through the level
 * manager, and load, keyboard and system settings open inner panels and remember which button
 * opened them. Give up and the test lose and win buttons close the menu, restore normal time and
 * end the battle. While an inner panel is open the shared button list is disabled; on close the
 * list is re-enabled and focus returns to the remembered button, or to the default selectable if
 * none was clicked.
 */
using Mortal.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Battle
{
    public class PausePanel : MonoBehaviour
    {
        [SerializeField] private Selectable _defaultSelectable;
        [SerializeField] private CommonPanel _commonPanel;
        [SerializeField] private Button     _continueButton;
        [SerializeField] private Button     _loadButton;
        [SerializeField] private Button     _keyboradButton;
        [SerializeField] private Button     _systemSettingButton;
        [SerializeField] private Button     _titleButton;
        [SerializeField] private Button     _giveupButton;
        [SerializeField] private CommonPanel _systemSettingsPanel;
        [SerializeField] private CommonPanel _keyboradSettingPanel;
        [SerializeField] private CommonPanel _loadPanel;
        [SerializeField] private GameObject  _victoryTimeout;
        [SerializeField] private GameObject  _victoryDefeat;
        [SerializeField] private Button      _testWinButton;
        [SerializeField] private Button      _testLoseButton;
        [SerializeField] private Button[]    _interactableButtons;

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
            // The test lose button reuses the give-up handler, so it ends the battle as an
            // EnemyWin.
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
            // Unlike the load and keyboard handlers, this one also disables the button list
            // directly.
            _systemSettingsPanel.Show(true);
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
            // Time scale is set back to 1 so the game-over sequence, which waits on scaled time,
            // does not stay frozen if the pause had stopped time.
            Time.timeScale = 1f;
            GameLevelManager.Instance.ShowGameOver(GameOverType.EnemyWin,true);
        }
        
        private void WinButtonClick()
        {
            _commonPanel.Show(false);
            Time.timeScale = 1f;
            GameLevelManager.Instance.ShowGameOver(GameOverType.FriendWin, true);
        }
        
        public void Show(bool isPause)
        {
            _commonPanel.Show(isPause);
        }

        public void OnPanelOpen()
        {
            _defaultSelectable.Select();
        }

        public void OnKeyboradPanelOpen()
        {
            // Clears the UI selection so no menu button keeps focus while the keyboard panel is
            // open.
            EventSystem.current.SetSelectedGameObject(null);
        }

        public void OnInnerPanelOpen()
        {
            InteractableButtons(false);
        }

        public void OnInnerPanelClose()
        {
            InteractableButtons(true);
            // _currentButton is null until one of the load, keyboard or system buttons has been
            // clicked.
            if(_currentButton != null)
            {
                _currentButton.Select();
            }
            else
            {
                _defaultSelectable.Select();    
            }
        }

        private void InteractableButtons(bool interactable)
        {
            foreach (var item in _interactableButtons)
            {
                item.interactable = interactable;      
            }
        }
    }
}

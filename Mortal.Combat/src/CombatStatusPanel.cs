/*
 * Character status panel that switches between player and enemy sub-panels with one button and
 * closes with another. OnPanelOpen resets the view to the player side, and exactly one sub-panel
 * is shown after each switch.
 */
using Mortal.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Combat
{
    public class CombatStatusPanel : MonoBehaviour
    {
        #region Variables
        [SerializeField]
        private Button _closeButton;
        [SerializeField]
        private Button _changeButton;
        [SerializeField]
        private CommonPanel _playerPanel;
        [SerializeField]
        private CommonPanel _enemyPanel;
        [SerializeField]
        private CommonPanel _commonPanel;
        [SerializeField]
        private ScrollWindowBackground _scrollWindow;
        [SerializeField]
        private CanvasGroup _containerCanvasGroup;
        private bool _isPlayerShow;

        #endregion

        #region Lifecycle
        private void Awake()
        {
            _closeButton.onClick.AddListener(CloseButtonClick);
            _changeButton.onClick.AddListener(ChangeButtonClick);
        }
        #endregion

        #region Method
        private void ChangeButtonClick()
        {
            // Before OnPanelOpen has run the flag starts false, so the first switch shows the
            // player panel.
            _isPlayerShow = !_isPlayerShow;
            _playerPanel.Show(_isPlayerShow);
            _enemyPanel.Show(!_isPlayerShow);
        }

        private void CloseButtonClick()
        {
            // Hides _commonPanel only; the switch flag stays as it is until the next OnPanelOpen
            // resets it.
            _commonPanel.Show(false);
        }

        public void OnPanelOpen()
        {
            SetDefault();
        }

        private void SetDefault()
        {
            _isPlayerShow = true;
            _playerPanel.Show(true);
            _enemyPanel.Show(false);
        } 
        #endregion
    }
}

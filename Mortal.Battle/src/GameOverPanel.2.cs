/*
 * Runs the end-of-battle screen. ShowGameOver is a coroutine: on a win it fills in the header and
 * money text, slides both masks in, plays victory music and enables continue. On a loss it shows
 * the dead panel and, a second later, the defeat music and its container. Submit or click input
 * loads the next scene once continue is enabled and the hotkey flag is set, and a flag stops a
 * second press from loading again. Restart reloads the active scene and title returns to the title
 * scene.
 */
using System;
using System.Collections;
using Mortal.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Mortal.Battle
{
    public class GameOverPanel : MonoBehaviour
    {
        [SerializeField] private Text _headerText;
        [SerializeField] private Text _descText;
        [SerializeField] private GameObject _vitoryText;
        [SerializeField] private GameObject _defeatText;
        [SerializeField] private Text _resultText;
        [SerializeField] private Button _continueButton;
        [SerializeField] private Button _restartButton;
        [SerializeField] private Button _titleButton;
        [SerializeField] private BattleMoneyPicked _moneyPicked;
        [SerializeField] private CommonPanel _commonPanel;
        [SerializeField] private CommonPanel _winPanel;
        [SerializeField] private MovePanel  _topMask;
        [SerializeField] private MovePanel  _bottomMask;
        [SerializeField] private CommonPanel _deadPanel;
        [SerializeField] private CommonPanel _deadContainer;
        [SerializeField] private InputActionAsset _inputActionAsset;
        [SerializeField] private MusicData        _victoryMusicData_1;
        [SerializeField] private MusicData        _victoryMusicData_2;
        [SerializeField] private MusicData        _deadMusicData;

        private       bool   _hotKey;
        private       bool   _pressContinue;
        
        private const string _submitActionPath = "UI/Submit";
        private const string _clickActionPath = "UI/Click";
        private InputAction  _submitAction;
        private InputAction  _clickAction;

        private void Awake()
        {
            _pressContinue = false;
            // Continue starts disabled so input cannot leave the battle before ShowGameOver
            // enables it.
            _continueButton.enabled = false;   
            _restartButton.onClick.AddListener(RestartButtonClick);
            _titleButton.onClick.AddListener(TitleButtonClick);
            _winPanel.Show(false);
            _deadPanel.Show(false);
            _deadContainer.Show(false);
            
            // Actions are looked up by path once, in Awake. OnEnable and OnDisable add and remove
            // ContinueAction, so input only reaches the panel while it is active.
            _submitAction = _inputActionAsset.FindAction(_submitActionPath);
            _clickAction  = _inputActionAsset.FindAction(_clickActionPath);
        }

        private void OnEnable()
        {
            _submitAction.performed += ContinueAction;
            _clickAction.performed  += ContinueAction;
        }
        
        private void OnDisable()
        {
            _submitAction.performed -= ContinueAction;
            _clickAction.performed  -= ContinueAction;
        }
        
        private void ContinueAction(InputAction.CallbackContext obj)
        {
            // All three checks are needed: _hotKey is set at the end of ShowGameOver, continue is
            // only enabled on a win, and _pressContinue makes repeated submits or clicks load the
            // next scene just once.
            if (_hotKey && _continueButton.enabled && !_pressContinue)
            {
                _pressContinue = true;
                SceneController.Instance.LoadNextScene();
            }
        }
        
        private void TitleButtonClick()
        {
            SceneController.Instance.LoadTitle();
        }
        
        private void RestartButtonClick()
        {
            SoundManager.Instance.StopMusic();
            var scene = SceneManager.GetActiveScene().name;
            SceneController.Instance.LoadScene(scene);
        }

        public IEnumerator ShowGameOver(GameOverType type, bool win)
        {
            _commonPanel.Show(true);
            if (win)
            {
                // On this path finish is true, so SetGameOverText shows only the continue button.
                SetGameOverText(type, win);
                SetResult();
                _winPanel.Show(true);
                // Both masks start moving at once; yielding on each in turn waits until the slower
                // one has finished.
                var topCoroutine = StartCoroutine(_topMask.MoveToOrigin());
                var bottom = StartCoroutine(_bottomMask.MoveToOrigin());
                yield return topCoroutine;
                yield return bottom;
                // FriendWin plays the second victory track; any other type reaching this branch,
                // such as Timeout, plays the first.
                if (type == GameOverType.FriendWin)
                {
                    SoundManager.Instance.PlayMusic(_victoryMusicData_2.Key);    
                }
                else
                {
                    SoundManager.Instance.PlayMusic(_victoryMusicData_1.Key);
                }
                _continueButton.enabled = true;
            }
            else
            {
                _continueButton.enabled = false;
                _deadPanel.Show(true);
                yield return new WaitForSeconds(1);
                SoundManager.Instance.PlayMusic(_deadMusicData.Key);
                _deadContainer.Show(true);
            }
            // _hotKey is set on both paths, but on a loss continue stays disabled, so
            // ContinueAction does nothing there.
            _hotKey = true;
            yield return null;
        }

        /// <summary>
        /// Gives the continue button keyboard or gamepad focus when the win panel opens.
        /// </summary>
        public void OnWinPanelOpen()
        {
            _continueButton.Select();
        }
        
        public void OnDeadPanelOpen()
        {
            _restartButton.Select();
        }

        private void SetResult()
        {
            var text = LocalizationManager.Instance.LocaleResolver.GetString("System/BattleGetMoney");
            // The localized text is used as a format pattern, with the picked-up money count as
            // its only argument.
            _resultText.text = string.Format(text,_moneyPicked.Count);   
        }
        
        private void SetGameOverText(GameOverType type, bool finish)
        {
            if (finish)
            {
                _continueButton.gameObject.SetActive(true);
                _restartButton.gameObject.SetActive(false);
                _titleButton.gameObject.SetActive(false);
            }
            else
            {
                _continueButton.gameObject.SetActive(false);
                _restartButton.gameObject.SetActive(true);
                _titleButton.gameObject.SetActive(true);
            }
            
            var localizationManager = LocalizationManager.Instance;
            // Timeout shows the victory text with its own header, and each case clears the
            // description. A type outside these three leaves the texts unchanged.
            switch (type)
            {
                case GameOverType.FriendWin:
                    _vitoryText.SetActive(true);
                    _defeatText.SetActive(false);
                    _headerText.text = localizationManager.LocaleResolver.GetString("System/BattleVictoryText_01");
                    _descText.text   = "";
                    break;
                case GameOverType.EnemyWin:
                    _vitoryText.SetActive(false);
                    _defeatText.SetActive(true);
                    _headerText.text = localizationManager.LocaleResolver.GetString("System/BattleLoseText_01");
                    _descText.text   = "";
                    break;
                case GameOverType.Timeout:
                    _vitoryText.SetActive(true);
                    _defeatText.SetActive(false);
                    _headerText.text = localizationManager.LocaleResolver.GetString("System/BattleTimeoutText_01");
                    _descText.text   = "";
                    break;
            }
        }
    }
}

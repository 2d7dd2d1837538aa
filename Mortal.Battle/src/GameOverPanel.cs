/*
 * Runs the end-of-battle screen. ShowGameOver is a coroutine that opens the panel, and its path
 * depends on the result. On a win it fills the header and reward texts, slides the two masks in,
 * plays one of two victory tracks and then enables the continue button. On a loss it shows the
 * dead panel, waits one second and plays the defeat music. Continuing is driven by the Submit and
 * Click input actions, not by a click listener, and ContinueAction loads the next scene at most
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mortal.Core;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using DG.Tweening;
using TMPro;

namespace Mortal.Battle
{
    /// <summary>
    /// 遊戲結束總結面版
    /// </summary>
    public class GameOverPanel : MonoBehaviour
    {
        /// <summary>
        /// 輸入名稱
        /// </summary>
        private const string _submitActionPath = "UI/Submit";
        /// <summary>
        /// Both paths are resolved in Awake to actions that OnEnable subscribes to ContinueAction,
        /// so a submit and a click advance the same way.
        /// </summary>
        private const string _clickActionPath = "UI/Click";

        #region Serialize Fields
        [SerializeField] Text _headerText;
        [SerializeField] Text _descText;
        [SerializeField] GameObject _vitoryText;
        [SerializeField] GameObject _defeatText;

        [SerializeField] Text _resultText;

        [SerializeField] Button _continueButton;
        [SerializeField] Button _restartButton;
        [SerializeField] Button _titleButton;

        [SerializeField] CommonPanel _commonPanel;

        /// <summary>
        /// Its Count is the money figure written into the result text.
        /// </summary>
        [SerializeField] BattleMoneyPicked _moneyPicked;

        [SerializeField] CommonPanel _winPanel;
        [SerializeField] MovePanel _topMask;
        [SerializeField] MovePanel _bottomMask;

        [SerializeField] CommonPanel _deadPanel;
        [SerializeField] CommonPanel _deadContainer;

        [SerializeField] InputActionAsset _inputActionAsset;

        [SerializeField] MusicData _victoryMusicData_1;
        [SerializeField] MusicData _victoryMusicData_2;
        [SerializeField] MusicData _deadMusicData;


        /// <summary>
        /// Each of the three data assets is paired in SetResult with the result Text that has the
        /// same suffix.
        /// </summary>
        [SerializeField] ProgressLevelData _progressLevelData_01;
        [SerializeField] ProgressLevelData _progressLevelData_02;
        [SerializeField] ProgressLevelData _progressLevelData_03;

        [SerializeField] Text _progressLevelResult_01;
        [SerializeField] Text _progressLevelResult_02;
        [SerializeField] Text _progressLevelResult_03;
        #endregion

        #region Private Fields
        /// <summary>
        /// Becomes true only at the end of ShowGameOver, so input is ignored while the intro is
        /// still playing.
        /// </summary>
        private bool _hotKey;
        /// <summary>
        /// Latch that stops a repeated submit or click from requesting the next scene a second
        /// time; only Awake resets it.
        /// </summary>
        private bool _pressContinue;
        private InputAction _submitAction;
        private InputAction _clickAction;
        #endregion

        #region Unity Function
        private void Awake()
        {
            _pressContinue = false;
            
            // The Button component's enabled flag serves as the win gate checked by
            // ContinueAction. This class adds no click listener for it.
            _continueButton.enabled = false;
            _restartButton.onClick.AddListener(RestartButtonClick);
            _titleButton.onClick.AddListener(TitleButtonClick);

            // All result panels start hidden, and ShowGameOver opens only the ones that match the
            // outcome.
            _winPanel.Show(false);
            _deadPanel.Show(false);
            _deadContainer.Show(false);

            // Looked up here because OnEnable, which runs after Awake, subscribes to these actions
            // and needs them resolved.
            _submitAction = _inputActionAsset.FindAction(_submitActionPath);
            _clickAction = _inputActionAsset.FindAction(_clickActionPath);
        }

        private void OnEnable() 
        {
            _submitAction.performed += ContinueAction;
            _clickAction.performed += ContinueAction;
        }

        private void OnDisable()
        {
            _submitAction.performed -= ContinueAction;
            _clickAction.performed -= ContinueAction;
        }

        private void ContinueAction(InputAction.CallbackContext obj)
        {
            // Needs all three: ShowGameOver has finished, the result was a win, and no continue
            // has been requested yet.
            if(_hotKey && _continueButton.enabled && !_pressContinue)
            {
                _pressContinue = true;

                SceneController.Instance.LoadNextScene();
            }
        }

        #endregion

        private void TitleButtonClick()
        {
            SceneController.Instance.LoadTitle();
        } 

        private void RestartButtonClick() 
        {
            SoundManager.Instance.StopMusic();

            // Restart reloads the active scene by its name, after the music has been stopped.
            var currentSceneName = SceneManager.GetActiveScene().name;
            SceneController.Instance.LoadScene(currentSceneName);
        }
        
        /// <summary>
        /// 顯示遊戲結束/總結頁面
        /// </summary>
        /// <param name="type">        類型</param>
        /// <param name="win">        是否赢</param>
        public IEnumerator ShowGameOver(GameOverType type, bool win)
        {
            _commonPanel.Show(true);

            if(win)
            {
                // Here win is always true, so SetGameOverText shows the continue button and hides
                // restart and title.
                SetGameOverText(type, win);
                SetResult();

                _winPanel.Show(true);

                // Both masks move at the same time. Yielding on each Coroutine waits until both
                // are done, so the wait lasts as long as the slower one.
                var topMove = StartCoroutine(_topMask.MoveToOrigin(false));
                var bottom = StartCoroutine(_bottomMask.MoveToOrigin(false));

                yield return topMove;
                yield return bottom;

                // FriendWin gets the second victory track; any other winning type, such as
                // Timeout, gets the first.
                if(type == GameOverType.FriendWin) 
                    SoundManager.Instance.PlayMusic(_victoryMusicData_2.Key);
                else
                    SoundManager.Instance.PlayMusic(_victoryMusicData_1.Key);

                // Enabled only after the masks have arrived and the music has started, so
                // continuing cannot cut the intro short.
                _continueButton.enabled = true;
            }
            else
            {
                // The loss branch never calls SetGameOverText, so the header texts and button
                // visibility stay as they were.
                _continueButton.enabled = false;

                _deadPanel.Show(true);

                // This is a scaled-time wait, so it depends on Time.timeScale not being zero.
                yield return new WaitForSeconds(1f);

                SoundManager.Instance.PlayMusic(_deadMusicData.Key);

                _deadContainer.Show(true);
            }

            // Set in both branches. After a loss the continue button stays disabled, so
            // ContinueAction still does nothing.
            _hotKey = true;

            yield return null;        
        }

        public void OnWinPanelOpen()
        {
            // Puts keyboard and gamepad focus on continue once the win panel opens.
            _continueButton.Select();
        }

        public void OnDeadPanelOpen()
        {
            _restartButton.Select();
        }

/// <summary>
/// 計算以及顯示場景結算的資訊
/// </summary>
        private void SetResult()
        {
            var resolver = LocalizationManager.Instance.LocaleResolver;
            var getMoneyText = resolver.GetString("System/BattleGetMoney");
            // The count of picked-up money fills the placeholder in the localized template.
            _resultText.text = string.Format(getMoneyText, _moneyPicked.Count); 

            SetProgressLevelResult(_progressLevelData_01, _progressLevelResult_01);
            SetProgressLevelResult(_progressLevelData_02, _progressLevelResult_02);
            SetProgressLevelResult(_progressLevelData_03, _progressLevelResult_03);
        }

        private void SetProgressLevelResult(ProgressLevelData data, Text text)
        {
            var added = data.GetCurrentModifyStat();
            // A null list clears the line, so a track with no change shows nothing.
            if(added == null)
            { 
                text.text = string.Empty;
                return;
            }

            var strBuilder = new StringBuilder();

            // Writes one line per stat: its localized name, a sign and the absolute value. For
            // example, 5 gives "name+5" and -3 gives "name-3".
            foreach (var item in added)
            {
                var name = LocalizationManager.Instance.LocaleResolver.GetString(item.GetNameKey());
                var symbol = item.Value > 0 ? "+" : "-";

                var content = string.Format("{0}{1}{2}", name, symbol, Mathf.Abs(item.Value));

                strBuilder.AppendLine(content);
            }

            text.text = strBuilder.ToString();
        }

        private void SetGameOverText(GameOverType type, bool finish)
        {
            if(finish)
            {
                // The finish flag picks the button set: continue alone, or restart with title.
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

            var local = LocalizationManager.Instance;	

            // Timeout shares the victory marker with FriendWin and differs only in its header key.
            // A type that matches no case leaves the header and markers unchanged, but the buttons
            // above are still set.
            switch(type)
            {
                case GameOverType.FriendWin:
                    _vitoryText.SetActive(true);
                    _defeatText.SetActive(false);

                    _headerText.text = local.LocaleResolver.GetString("System/BattleVictoryText_01");
                    _descText.text = "";
                    break;

                case GameOverType.EnemyWin:
                    _vitoryText.SetActive(false);
                    _defeatText.SetActive(true);

                    _headerText.text = local.LocaleResolver.GetString("System/BattleLoseText_01");
                    _descText.text = "";
                    break;

                case GameOverType.Timeout:
                    _vitoryText.SetActive(true);
                    _defeatText.SetActive(false);

                    _headerText.text = local.LocaleResolver.GetString("System/BattleTimeoutText_01");
                    _descText.text = "";
                    break;
            }
        }
    }
}

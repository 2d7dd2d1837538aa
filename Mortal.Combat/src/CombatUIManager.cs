/*
 * Drives the combat screen's UI: sliding panels, the opening ready animation, the action menu, the
 * battle log, and three toggles for menu, status and speed-up. It registers itself as the static
 * Instance in Awake and clears it in OnDisable. Input actions from the Player map are looked up in
 * Awake, subscribed in OnEnable and unsubscribed in OnDisable. They flip the same toggles as the
 * on-screen buttons, so both paths end in the toggle listeners. Most show/hide methods are
 * coroutines that start several panel animations at once and then yield on them, so they run in
 * parallel.
 */
using DG.Tweening;
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Mortal.Combat
{
    public class CombatUIManager : MonoBehaviour
    {
        [SerializeField][Label("文字震動")] private int _readyShakeVibrato = 10;
        [SerializeField][Label("文字強度")][MinValue(0)] private float _readyShakeStrength = 100;
        [Header("選單")]
        [SerializeField][Label("選單按鈕面板")] private MovePanel _menuButton;
        [SerializeField][Label("選單按鈕")] private Toggle _menuButtonToggle;
        [SerializeField][Label("選單面板")] private CommonPanel _menuPanel;
        [SerializeField][Label("狀態按鈕面板")] private MovePanel _statusButton;
        [SerializeField][Label("狀態按鈕")] private Toggle _statusButtonToggle;
        [SerializeField][Label("狀態面板")] private CommonPanel _statusPanel;
        [SerializeField][Label("加速面板")] private MovePanel _speedButton;
        [SerializeField][Label("加速按鈕")] private Toggle _speedButtonToggle;
        [Header("玩家")]
        [SerializeField][Label("主角狀態")] private MovePanel _playerStatusPanel;
        [SerializeField][Label("主角 Buff 容器")] private MovePanel _playerBuffContainer;
        [SerializeField][Label("玩家動作面板")] private CombatActionInfoPanel _playerActionInfoPanel;
        [SerializeField][Label("玩家骰子面板")] private MovePanel _playerDiceInfoPanel;
        [Header("敵人")]
        [SerializeField][Label("敵人狀態")] private MovePanel _enemyStatusPanel;
        [SerializeField][Label("敵人 Buff 容器")] private MovePanel _enemyBuffContainer;
        [SerializeField][Label("敵人動作面板")] private CombatActionInfoPanel _enemyActionInfoPanel;
        [SerializeField][Label("敵人骰子面板")] private MovePanel _enemyDiceInfoPanel;
        [Header("準備")]
        [SerializeField][Label("準備開打")] private GameObject _readyText;
        [SerializeField][Label("準備開打左")] private MovePanel _readyTextLeft;
        [SerializeField][Label("準備開打右")] private MovePanel _readyTextRight;
        [SerializeField][Label("特效")] private ParticleSystem _readyVFX;
        [Header("指令")]
        [SerializeField][Label("回合數")] private MovePanel _roundPanel;
        [SerializeField][Label("劍特效")] private GameObject _sword;
        [SerializeField][Label("指令面板")] private CombatActionButtonPanel _actionPanel;
        [Header("歷程")]
        [SerializeField][Label("歷程文字")] private Text _logText;
        [SerializeField][Label("歷程捲軸")] private ScrollRect _logScroll;
        [SerializeField][Label("歷程面板")] private CanvasGroup _logScrollCanvasGroup;
        [SerializeField][Label("轉場")] private CutoffPanel _transitionPanel;
        [SerializeField] private UnityEngine.InputSystem.InputActionAsset _inputActionAsset;
        private InputAction _menuAction;
        private InputAction _statusAction;
        private InputAction _speedAction;
        [SerializeField] private GameObject _testAnimationPanel;
        private bool _currentScrollShow;
        /// <summary>
        /// Only Awake assigns this, and OnDisable sets it to null, so disabling and re-enabling the
        /// component leaves it null.
        /// </summary>
        public static CombatUIManager Instance { get; private set; } = null;

        /// <summary>
        /// Inspector button that plays the opening ready text for previewing.
        /// </summary>
        [Button("測試開場準備文字",EButtonEnableMode.Always)]
        private void TestReadyText()
        {
            StartCoroutine(InitReadyText());
        }
        /// <summary>
        /// Hides the ready text pieces, the sword and the log before the first frame. It also
        /// resolves the three input actions by their Player map paths, which OnEnable needs because
        /// Unity runs Awake before OnEnable.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            _menuButtonToggle.onValueChanged.AddListener(MenuButtonChange);
            _statusButtonToggle.onValueChanged.AddListener(StatusButtonChange);
            _speedButtonToggle.onValueChanged.AddListener(SpeedButtonChange);
            _readyText.SetActive(false);
            _readyTextLeft.gameObject.SetActive(false);
            _readyTextRight.gameObject.SetActive(false);
            ShowGameLog(false);
            _currentScrollShow = false;
            _sword.SetActive(false);
            _menuAction = _inputActionAsset.FindAction("Player/Menu");
            _statusAction = _inputActionAsset.FindAction("Player/Status");
            _speedAction = _inputActionAsset.FindAction("Player/Auto");
        }
        private void OnEnable()
        {
            // Each subscription here has a matching removal in OnDisable, so a disabled component
            // stops receiving input callbacks.
            _menuAction.performed += MenuActionChanged;
            _statusAction.performed += StatusActionChanged;
            _speedAction.performed += SpeedActionPerformed;
        }
        private void OnDisable()
        {
            _menuAction.performed -= MenuActionChanged;
            _statusAction.performed -= StatusActionChanged;
            _speedAction.performed -= SpeedActionPerformed;
            Instance = null;
        }
        /// <summary>
        /// Restores the saved speed-up choice. Switching the toggle on fires SpeedButtonChange if
        /// the toggle was off, which saves the setting again and tells CombatManager to speed up.
        /// </summary>
        private void Start()
        {
            _transitionPanel.SetFillAmount(0);
            SystemSettings.LoadCombatSpeedup();
            if (SystemSettings.CombatSpeedup)
            {
                _speedButtonToggle.isOn = true;
            }
        }
        private void Update()
        {
            // In non-debug builds the test animation panel reference is dropped every frame.
            if (!Debug.isDebugBuild)
            {
                _testAnimationPanel = null;
            }
        }
        /// <summary>
        /// Ignored while CombatManager has hotkeys off or the menu is open. Otherwise it flips the
        /// speed toggle, and the toggle's listener does the work.
        /// </summary>
        private void SpeedActionPerformed(InputAction.CallbackContext context)
        {
            if (!CombatManager.Instance.EnableHotKey)
            {
                return;
            }
            if (_menuButtonToggle.isOn)
            {
                return;
            }
            _speedButtonToggle.isOn = !_speedButtonToggle.isOn;
        }
        /// <summary>
        /// The status hotkey is blocked while the menu is open, and the menu hotkey below is
        /// blocked while status is open, so hotkeys never open both panels together.
        /// </summary>
        private void StatusActionChanged(InputAction.CallbackContext obj)
        {
            if (!CombatManager.Instance.EnableHotKey)
            {
                return;
            }
            if (_menuButtonToggle.isOn)
            {
                return;
            }
            _statusButtonToggle.isOn = !_statusButtonToggle.isOn;
        }
        private void MenuActionChanged(InputAction.CallbackContext obj)
        {
            if (!CombatManager.Instance.EnableHotKey)
            {
                return;
            }
            if (_statusButtonToggle.isOn)
            {
                return;
            }
            _menuButtonToggle.isOn = !_menuButtonToggle.isOn;
        }

        /// <summary>
        /// Both halves of the text slide in together and are waited on, then swapped for the full
        /// text. The full text shakes for 2 seconds while the particle effect plays, then both are
        /// hidden. A caller yielding on this waits for the whole sequence.
        /// </summary>
        public IEnumerator InitReadyText()
        {
            _readyTextLeft.gameObject.SetActive(true);
            _readyTextRight.gameObject.SetActive(true);
            Coroutine leftEnd = StartCoroutine(_readyTextLeft.MoveToOrigin(false));
            Coroutine rightEnd = StartCoroutine(_readyTextRight.MoveToOrigin(false));
            yield return leftEnd;
            yield return rightEnd;
            _readyTextLeft.gameObject.SetActive(false);
            _readyTextRight.gameObject.SetActive(false);
            _readyText.SetActive(true);
            _readyVFX.Play();
            // DOTween arguments: duration 2, strength and vibrato from the inspector, randomness
            // 90, no snapping and no fade. WaitForCompletion lets the coroutine wait for the tween
            // to end.
            yield return _readyText.GetComponent<RectTransform>().DOShakeAnchorPos(2, _readyShakeStrength, _readyShakeVibrato, 90, false, false).WaitForCompletion();
            _readyText.SetActive(false);
            _readyVFX.Stop();
        }
        /// <summary>
        /// Starts all four slide-ins before yielding on any of them, so they move in parallel. The
        /// coroutine ends once the last of them has finished.
        /// </summary>
        public IEnumerator InitUIReady()
        {
            Coroutine playerStatus = StartCoroutine(_playerStatusPanel.MoveToOrigin(false));
            Coroutine enemyStatus = StartCoroutine(_enemyStatusPanel.MoveToOrigin(false));
            Coroutine playerBuff = StartCoroutine(_playerBuffContainer.MoveToOrigin(false));
            Coroutine enemyBuff = StartCoroutine(_enemyBuffContainer.MoveToOrigin(false));

            yield return playerStatus;
            yield return enemyStatus;
            yield return playerBuff;
            yield return enemyBuff;
        }
        /// <summary>
        /// Appends one line and then scrolls. ScrollToBottom waits for the end of the frame so the
        /// scroll view has taken in the new text before jumping.
        /// </summary>
        public void AddLog(string log)
        {
            _logText.text += log + "\n";
            StartCoroutine(ScrollToBottom());
        }
        /// <summary>
        /// The round panel and the menu buttons move in together, and the action panel shows only
        /// after both have finished.
        /// </summary>
        public IEnumerator ShowAction()
        {
            Coroutine round = StartCoroutine(_roundPanel.MoveToOrigin(false));
            Coroutine menu = StartCoroutine(ShowMenuPanel(true));
            yield return round;
            yield return menu;
            yield return _actionPanel.Show();
        }
        /// <summary>
        /// Not a coroutine: the round panel slides out in the background while the action panel
        /// hides at once, so callers cannot wait on it.
        /// </summary>
        public void HideAction()
        {
            StartCoroutine(_roundPanel.MoveToStandby(false));
            _actionPanel.Hide();
        }
        public void ClearLog()
        {
            _logText.text = string.Empty;
        }
        /// <summary>
        /// Uses the same parallel pattern in both directions: the dice panels slide, the action
        /// panels fade, and the coroutine ends once all four have finished.
        /// </summary>
        public IEnumerator ShowActionInfoPanel(bool show)
        {
            if (show)
            {
                Coroutine playerDice = StartCoroutine(_playerDiceInfoPanel.MoveToOrigin(false));
                Coroutine enemyDice  = StartCoroutine(_enemyDiceInfoPanel.MoveToOrigin(false));
                Coroutine playAction = StartCoroutine(_playerActionInfoPanel.FadeIn());
                Coroutine enemyAction= StartCoroutine(_enemyActionInfoPanel.FadeIn());

                yield return playerDice;
                yield return enemyDice;
                yield return playAction;
                yield return enemyAction;
            }
            else
            {
                Coroutine playerDice = StartCoroutine(_playerDiceInfoPanel.MoveToStandby(false));
                Coroutine enemyDice  = StartCoroutine(_enemyDiceInfoPanel.MoveToStandby(false));
                Coroutine playAction = StartCoroutine(_playerActionInfoPanel.FadeOut());
                Coroutine enemyAction= StartCoroutine(_enemyActionInfoPanel.FadeOut());

                yield return playerDice;
                yield return enemyDice;
                yield return playAction;
                yield return enemyAction;
            }
        }
        /// <summary>
        /// The speed button's animation starts with the others but is never waited on, so the
        /// coroutine can end while that button is still moving.
        /// </summary>
        public IEnumerator ShowMenuPanel(bool show)
        {
            if (show)
            {
                Coroutine menu   = StartCoroutine(_menuButton.MoveToOrigin(false));
                Coroutine status = StartCoroutine(_statusButton.MoveToOrigin(false));
                Coroutine speed  = StartCoroutine(_speedButton.MoveToOrigin(false));

                yield return menu;
                yield return status;
            }
            else
            {
                Coroutine menu   = StartCoroutine(_menuButton.MoveToStandby(false));
                Coroutine status = StartCoroutine(_statusButton.MoveToStandby(false));
                Coroutine speed  = StartCoroutine(_speedButton.MoveToStandby(false));

                yield return menu;
                yield return status;
            }
        }
        /// <summary>
        /// Shows or hides the menu panel directly, without touching _menuButtonToggle.
        /// </summary>
        public void ToggleMenuPanel(bool show)
        {
            _menuPanel.Show(show);
        }

        public IEnumerator Transition()
        {
            yield return _transitionPanel.StartTransition(false);
        }
        
        private IEnumerator ScrollToBottom()
        {
            yield return new WaitForEndOfFrame();
            // A vertical normalized position of 0 is the bottom of a ScrollRect.
            _logScroll.verticalNormalizedPosition = 0;
        }
        /// <summary>
        /// Hides the log by alpha and also turns off interaction and raycasts, so the invisible log
        /// catches no clicks. The object itself stays active.
        /// </summary>
        private void ShowGameLog(bool show)
        {
            _logScrollCanvasGroup.alpha = show ? 1f : 0;
            _logScrollCanvasGroup.interactable = show;
            _logScrollCanvasGroup.blocksRaycasts = show;
        }
        /// <summary>
        /// Listener wired in Awake. It runs for both button clicks and hotkey flips of the status
        /// toggle.
        /// </summary>
        private void StatusButtonChange(bool value)
        {
            _statusPanel.Show(value);
        }
        private void MenuButtonChange(bool value)
        {
            _menuPanel.Show(value);
        }
        /// <summary>
        /// Stores and saves the setting before applying it to CombatManager, so the choice is
        /// restored in a later Start.
        /// </summary>
        private void SpeedButtonChange(bool value)
        {
            SystemSettings.SetCombatSpeedup(value);
            SystemSettings.SaveCombatSpeedup();
            CombatManager.Instance.EnableSpeedTime(value);
        }
        /// <summary>
        /// Turning both toggles off closes both panels through their listeners. A toggle that is
        /// already off fires nothing.
        /// </summary>
        public void OnPanelClose()
        {
            _menuButtonToggle.isOn = false;
            _statusButtonToggle.isOn = false;
        }
        /// <summary>
        /// Disables the menu hotkey while an inner panel is open; OnInnerPanelClose enables it
        /// again.
        /// </summary>
        public void OnInnerPanelOpen()
        {
            _menuAction.Disable();
        }
        public void OnInnerPanelClose()
        {
            _menuAction.Enable();
        }

        /// <summary>
        /// These three forward to the action button panel for the given action type.
        /// </summary>
        public void SetActionButtonName(CombatActionType actionType, string name)
        {
            _actionPanel.SetActionButtonName(actionType, name);
        }
        public void ResetActionButtonName(CombatActionType actionType)
        {
            _actionPanel.ResetActionButtonName(actionType);
        }
        public string GetActionButtonName(CombatActionType actionType)
        {
            return _actionPanel.GetActionName(actionType);
        }
        /// <summary>
        /// Hotkeys are switched off first, so none can reopen a panel while GameOver(false) runs.
        /// The menu panel is closed directly, leaving its toggle as it was.
        /// </summary>
        public void Giveup()
        {
            CombatManager.Instance.EnableHotKey = false;
            _menuPanel.Show(false);
            StartCoroutine(CombatManager.Instance.GameOver(false));
        }
    }
}

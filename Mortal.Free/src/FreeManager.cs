/*
 * Runs the free-roam home scene, where the player moves between map positions between story
 * segments. Awake sets the singleton, refreshes game time and mission dialogs, picks the music,
 * wires the buttons and looks up the input actions. The Start coroutine then reveals the scene and
 * plays the queued mission dialogs. The menu, status and save panels act as mutually exclusive
 * toggles. They ignore input while IsProcessing is true, and IsProcessing stays true from Awake
 * until a dialog coroutine finishes waiting for click or submit presses. The small serializable
 * classes hold position dialog and flag data, and the two panel classes each hold a coroutine
 * until the player presses a button.
 */
using DG.Tweening;
using Fungus;
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Mortal.Free
{
    /// <summary>
    /// Coordinator for the scene that other components reach through Instance; it owns the panel
    /// open flags, the random generator and the dialog input handshake.
    /// </summary>
    public class FreeManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake with no duplicate check, so the last FreeManager to wake becomes the
        /// instance.
        /// </summary>
        public static FreeManager Instance { get; private set; }
        /// <summary>
        /// Set false during the opening transition and while a panel is open, and set true again
        /// when the panel closes; other code reads it through the getter or changes it through
        /// SetHotKey.
        /// </summary>
        public bool EnableHotKey { get; private set; }
        /// <summary>
        /// Starts true in Awake and turns false only when StartMissionDialogs or
        /// StartSubMissionDialogs completes; SetProcessing can set it true again.
        /// </summary>
        public bool IsProcessing { get; private set; }

        [SerializeField, Label("音樂")]
        private MusicData _musicData;
        /// <summary>
        /// State 0 selects _musicData and any other state selects _musicData_2.
        /// </summary>
        [SerializeField]
        private FlagData _flagMusic_2;
        [SerializeField, Label("音樂2")]
        private MusicData _musicData_2;

        [Header("參考")]
        [SerializeField, Label("角色對話")]
        private PlayerSayFlowchartController _playerSayFlowchart;
        [SerializeField, Label("對話框輸入")]
        private DialogInput _dialogInput;
        [SerializeField, Label("主攝影機")]
        private Camera _mainCamera;
        [SerializeField, Label("浮動提示文字")]
        private GameObject _floatMessagePrefab;
        [SerializeField, Label("唐門地圖")]
        private SpriteRenderer _mapSpriteRender;
        [SerializeField, Label("白天唐門")]
        private Sprite _mapDaySprite;
        [SerializeField, Label("夜晚唐門")]
        private Sprite _mapNightSprite;
        [SerializeField]
        private InputActionAsset _inputActionAsset;
        /// <summary>
        /// Polled every frame in Update so that starting to navigate puts the selection back on a
        /// map position.
        /// </summary>
        [SerializeField]
        private InputActionReference _navigateInputAction;
        /// <summary>
        /// Position that gets focus when navigation begins with nothing, or with a non-position
        /// object, selected.
        /// </summary>
        [SerializeField]
        private PositionController _defaultSelectPosition;

        [Header("介面")]
        [SerializeField, Label("門派名聲")]
        private ProgressValuePanel _factionFame;
        [SerializeField, Label("門派人數")]
        private ProgressValuePanel _factionPeople;
        [SerializeField, Label("向心力")]
        private ProgressValuePanel _factionTeam;
        [SerializeField, Label("頭銜")]
        private Text _titleText;
        [SerializeField, Label("狀態按鈕")]
        private MenuToggleButton _statusButton;
        [SerializeField, Label("選單按鈕")]
        private MenuToggleButton _menuButton;
        [SerializeField, Label("儲存按鈕")]
        private MenuToggleButton _saveButton;
        [SerializeField, Label("儲存確認按鈕")]
        private MenuToggleButton _saveConfirmButton;
        [SerializeField, Label("儲存取消按鈕")]
        private MenuToggleButton _saveCancelButton;

        [SerializeField, Label("選單面板")]
        private CommonPanel _menuPanel;
        [SerializeField, Label("狀態面板")]
        private CommonPanel _statPanel;
        [SerializeField, Label("儲存面板")]
        private CommonPanel _savePanel;
        [SerializeField, Label("儲存確認")]
        private CommonPanel _saveConfirmPanel;
        [SerializeField, Label("時間")]
        private GameDateTimeText _timeText;
        [SerializeField, Label("主線倒數")]
        private MissionCountdownText _missionCountdown;
        [SerializeField, Label("工作流程")]
        private WorkingProgressPanel _workingProgress;
        [SerializeField, Label("回合")]
        private TimeProgressPanel _timeProgress;
        [SerializeField, Label("行動")]
        private PlayerActionInfoPanel _actionInfo;
        [SerializeField, Label("轉場")]
        private CutoffPanel _transitionPanel;
        [SerializeField, Label("開場遮罩")]
        private CanvasGroup _startTransitionPanel;

        [Header("環境")]
        [SerializeField, Label("白天")]
        private GameObject _dayEnv;
        [SerializeField, Label("晚上")]
        private GameObject _nightEnv;
        [SerializeField, Label("下雨特效")]
        private ParticleSystem _rainVFX;
        [SerializeField, Label("下雨旗標")]
        private FlagData _rainFlag;

        /// <summary>
        /// Each hotkey toggle refuses to act while either of the other two flags is set, so at most
        /// one of these three panels is opened through hotkeys at a time.
        /// </summary>
        private bool _menuOpen = false;
        private bool _statOpen = false;
        private bool _saveOpen = false;

        /// <summary>
        /// Rebuilt by UpdateMissionStatus; both lists stay empty unless the main mission has
        /// started.
        /// </summary>
        private List<MissionDialogItem> _currentStartDialogs;
        private List<MissionDialogItem> _currentAlertDialogs;

        private PlayerStatManagerData _statManager;

        /// <summary>
        /// Seeded from saved state when available, so GetRandomValue can repeat a sequence across a
        /// save and reload.
        /// </summary>
        private System.Random _rand;

        private InputAction _menuAction;
        private InputAction _statusAction;
        private InputAction _clickAction;
        private InputAction _submitAction;
        private InputAction _saveAction;
        private InputAction _toggleSelectedAction;

        /// <summary>
        /// Raised by the click and submit actions and consumed by GetNextInput to advance dialog
        /// lines.
        /// </summary>
        private bool _triggerNextInput = false;

        private void Awake()
        {
            // Set first so that other components can reach the manager in their own Start.
            Instance = this;
            _statManager = PlayerStatManagerData.Instance;
            // Game time is refreshed before UpdateMissionStatus, which redraws the time text and
            // reads the mission dialog lists.
            _statManager.UpdateGameTime();
            UpdateMissionStatus();

            if (_flagMusic_2.State == 0)
            {
                SoundManager.Instance.PlayMusic(_musicData.Key);
            }
            else
            {
                SoundManager.Instance.PlayMusic(_musicData_2.Key);
            }

            _statusButton.PointerClickEvent += StatusButtonClick;
            _menuButton.PointerClickEvent += MenuButtonClick;
            _saveButton.PointerClickEvent += SaveButtonClick;

            _saveConfirmButton.GetComponent<Button>().onClick.AddListener(SaveConfirmButtonClick);
            _saveCancelButton.GetComponent<Button>().onClick.AddListener(SaveCancelButtonClick);

            // Blocks hotkeys and menu buttons through the opening transition until
            // TriggerMissionDialogs' coroutine completes.
            IsProcessing = true;

            // Actions are looked up here by "map/action" path because OnEnable, which runs after
            // Awake, subscribes to them.
            _menuAction = _inputActionAsset.FindAction("Player/Menu");
            _statusAction = _inputActionAsset.FindAction("Player/Status");
            _clickAction = _inputActionAsset.FindAction("UI/Click");
            _submitAction = _inputActionAsset.FindAction("UI/Submit");
            _saveAction = _inputActionAsset.FindAction("Player/Save");
            _toggleSelectedAction = _inputActionAsset.FindAction("Player/ToggleSelected");

            CreateRandomGenerator();
        }

        private void OnEnable()
        {
            // Each subscription here is matched by a removal in OnDisable, so a disabled manager
            // receives no input callbacks.
            _menuAction.performed += MenuActionChanged;
            _statusAction.performed += StatusActionChanged;
            // Both click and submit advance dialog lines.
            _clickAction.performed += NextInputAction;
            _submitAction.performed += NextInputAction;
            _saveAction.performed += SaveActionPerformed;
            _toggleSelectedAction.performed += ToggleSelectedPerformed;
        }

        private void OnDisable()
        {
            _menuAction.performed -= MenuActionChanged;
            _statusAction.performed -= StatusActionChanged;
            _clickAction.performed -= NextInputAction;
            _submitAction.performed -= NextInputAction;
            _saveAction.performed -= SaveActionPerformed;
            _toggleSelectedAction.performed -= ToggleSelectedPerformed;
        }

        private IEnumerator Start()
        {
            SteamCheckManager.Instance.Check();

            EnableHotKey = false;
            // Clears the cutoff transition before the scene is revealed.
            _transitionPanel.SetFillAmount(0f);

            // Waits for the loading scene to unload, then covers the view with the start mask
            // until the fade below.
            yield return SceneController.Instance.UnloadLoading();
            _startTransitionPanel.alpha = 1f;

            var stats = PlayerStatManagerData.Instance;
            int current = stats.CurrentActionCount;
            int max = stats.MaxActionCount;
            // Autosave happens only when the action count is full, for example 3 of 3, and the
            // home autosave setting is on; the start script is set to the current story script
            // before saving.
            if (current == max)
            {
                if (SystemSettings.AutoSaveHome)
                {
                    stats.SetStartScript(stats.CurrentStoryScript);
                    SaveSystem.Instance.AutoSaveFreeData();
                }
            }

            // Rain plays only when the flag state is exactly 1.
            if (_rainFlag.State == 1)
            {
                _rainVFX.Play();
            }

            EnableHotKey = true;

            _factionFame.UpdateStatus();
            _factionPeople.UpdateStatus();
            _factionTeam.UpdateStatus();

            var locale = LocalizationManager.Instance.LocaleResolver;
            // The title id is the final value of the title stat; an id of 2 resolves the key
            // "PlayerInfo/Title/2".
            int nowTitleId = _statManager.Stats.Get(GameStatType.稱號).FinalValue;
            _titleText.text = locale.GetString($"PlayerInfo/Title/{nowTitleId}");

            ChangeDayEnvironment();
            // UpdateGameTimeStatus only yields one frame before the 1.5 second fade from the start
            // mask.
            yield return UpdateGameTimeStatus();
            yield return _startTransitionPanel.DOFade(0f, 1.5f).WaitForCompletion();

            // Mission dialogs start only after the mask has fully faded.
            TriggerMissionDialogs();
        }

        private void Update()
        {
            // While navigation is in progress, the selection is forced back to the default
            // position if nothing is selected or the selected object has no PositionController.
            // SelectDefaultPosition itself does nothing while processing or while a panel is open.
            if (_navigateInputAction.action.inProgress)
            {
                GameObject selected = EventSystem.current.currentSelectedGameObject;
                if (selected != null)
                {
                    if (!selected.TryGetComponent(out PositionController _))
                    {
                        SelectDefaultPosition();
                    }
                }
                else
                {
                    SelectDefaultPosition();
                }
            }
        }

        /// <summary>
        /// Toggles the save panel; ignored while processing or while the menu or status panel is
        /// open, so pressing it twice opens and then closes the panel.
        /// </summary>
        private void SaveActionPerformed(InputAction.CallbackContext context)
        {
            if (IsProcessing)
            {
                return;
            }

            if (_menuOpen || _statOpen)
            {
                return;
            }

            _saveOpen = !_saveOpen;
            SaveOpen(_saveOpen);
        }

        /// <summary>
        /// Same toggle rule as the save hotkey, with the status and save panels blocking the menu.
        /// </summary>
        private void MenuActionChanged(InputAction.CallbackContext obj)
        {
            if (IsProcessing)
            {
                return;
            }

            if (_statOpen || _saveOpen)
            {
                return;
            }

            _menuOpen = !_menuOpen;
            Menu(_menuOpen);
        }

        /// <summary>
        /// Same toggle rule, with the menu and save panels blocking the status panel.
        /// </summary>
        private void StatusActionChanged(InputAction.CallbackContext obj)
        {
            if (IsProcessing)
            {
                return;
            }

            if (_menuOpen || _saveOpen)
            {
                return;
            }

            _statOpen = !_statOpen;
            PlayerStatus(_statOpen);
        }

        /// <summary>
        /// Only raises the flag; GetNextInput decides whether the press counts.
        /// </summary>
        private void NextInputAction(InputAction.CallbackContext obj)
        {
            _triggerNextInput = true;
        }

        private void ToggleSelectedPerformed(InputAction.CallbackContext context)
        {
            SelectDefaultPosition();
        }

        private void SelectDefaultPosition()
        {
            if (IsProcessing)
            {
                return;
            }

            if (_statOpen || _saveOpen || _menuOpen)
            {
                return;
            }

            _defaultSelectPosition.SelectPosition();
        }

        /// <summary>
        /// A nonzero saved s0 seeds the generator and then ResetFreeRandomState is called on the
        /// stats data; an s0 of 0 falls back to an unseeded System.Random.
        /// </summary>
        private void CreateRandomGenerator()
        {
            int seed = 0;
            var random = PlayerStatManagerData.Instance.FreeRandomState;
            if (random.s0 != 0)
            {
                seed = random.s0;
                _rand = new System.Random(seed);
                PlayerStatManagerData.Instance.ResetFreeRandomState();
            }
            else
            {
                _rand = new System.Random();
            }
        }

        /// <summary>
        /// Draws times + 1 values and returns the last one, so every skipped value still advances
        /// the sequence. With times 0 one value is drawn, with times 2 three are drawn and the
        /// third is returned, and a negative times returns 0 without drawing.
        /// </summary>
        public float GetRandomValue(int times = 0)
        {
            float value = 0f;
            for (int i = 0; i <= times; i++)
            {
                value = (float)_rand.NextDouble();
            }

            return value;
        }

        /// <summary>
        /// Only ever sets the flag true; it is cleared again only at the end of the dialog
        /// coroutines.
        /// </summary>
        public void SetProcessing()
        {
            IsProcessing = true;
        }

        /// <summary>
        /// The hotkey passes the toggled value, while the menu button always passes true.
        /// </summary>
        public void Menu(bool enabled)
        {
            _menuOpen = enabled;
            _menuPanel.Show(_menuOpen);
        }

        public void SaveOpen(bool enabled)
        {
            _saveOpen = enabled;
            _savePanel.Show(_saveOpen);
        }

        /// <summary>
        /// Shares _saveOpen with SaveOpen, so ConfirmSave(false) also clears the save flag while
        /// the save panel's own visibility is left unchanged.
        /// </summary>
        public void ConfirmSave(bool enabled)
        {
            _saveOpen = enabled;
            _saveConfirmPanel.Show(enabled);
        }

        public void PlayerStatus(bool enabled)
        {
            _statOpen = enabled;
            _statPanel.Show(_statOpen);
        }

        /// <summary>
        /// Picks with UnityEngine.Random rather than the seeded _rand; Range with an int max is
        /// exclusive, so with 3 alerts the index is 0, 1 or 2. Returns null when the list is empty.
        /// </summary>
        public MissionDialogItem GetAlertDialog()
        {
            if (_currentAlertDialogs.Count == 0)
            {
                return null;
            }

            var index = Random.Range(0, _currentAlertDialogs.Count);
            return _currentAlertDialogs[index];
        }

        public IEnumerator SayDialog(PortraitType portrait, string key)
        {
            // Looks up the text under "Position/Dialog/" plus the key; a null or empty result
            // shows the raw key instead.
            string line = LocalizationManager.Instance.LocaleResolver.GetString("Position/Dialog/" + key);
            if (string.IsNullOrEmpty(line))
            {
                line = key;
            }

            _playerSayFlowchart.ShowDialog(portrait, line);

            // Waits half a second after showing the line and does not wait for input; callers pair
            // it with GetNextInput.
            yield return new WaitForSeconds(0.5f);
        }

        public IEnumerator ShowWorkingProgress(string result)
        {
            yield return _workingProgress.ShowResult(result);
        }

        /// <summary>
        /// Clears the flag before waiting so a press made during the previous line or the 0.5
        /// second delay does not skip this one, and clears it after so the same press is not
        /// reused.
        /// </summary>
        private IEnumerator GetNextInput()
        {
            _triggerNextInput = false;
            yield return new WaitUntil(() => _triggerNextInput);
            _triggerNextInput = false;
        }

        /// <summary>
        /// Yields one frame only.
        /// </summary>
        public IEnumerator UpdateGameTimeStatus()
        {
            yield return null;
        }

        public IEnumerator TransitionScreen()
        {
            yield return _transitionPanel.StartTransition(false);
        }

        /// <summary>
        /// Both lists are replaced on every call, so dialogs from an earlier mission state are
        /// discarded; the main mission's start and alert dialogs are copied only when the main
        /// mission has started.
        /// </summary>
        public void UpdateMissionStatus()
        {
            _timeText.UpdateText();

            _currentStartDialogs = new List<MissionDialogItem>();
            _currentAlertDialogs = new List<MissionDialogItem>();

            var manager = MissionManagerData.Instance;

            if (manager.MainMissionStart)
            {
                var checkData = manager.MainCheckData;
                _currentStartDialogs = checkData.StartDialogs.ToList();
                _currentAlertDialogs = checkData.AlertDialogs.ToList();
            }
        }

        /// <summary>
        /// Only day and night are handled; any other environment value leaves the map and
        /// environment objects as they are.
        /// </summary>
        private void ChangeDayEnvironment()
        {
            var stats = PlayerStatManagerData.Instance;
            var env = stats.GameTime.DayEnvironment;
            switch (env)
            {
                case DayEnvironmentType.白天: ChangeDayEnv(); break;
                case DayEnvironmentType.晚上: ChangeNightEnv(); break;
            }
        }

        public void ChangeDayEnv()
        {
            _mapSpriteRender.sprite = _mapDaySprite;
            _nightEnv.SetActive(false);
            _dayEnv.SetActive(true);
        }

        public void ChangeNightEnv()
        {
            _mapSpriteRender.sprite = _mapNightSprite;
            _dayEnv.SetActive(false);
            _nightEnv.SetActive(true);
        }

        public void SetDialogNextLineFlag()
        {
            _dialogInput.SetNextLineFlag();
        }

        /// <summary>
        /// Adds value to the action count stat, then yields one frame.
        /// </summary>
        public IEnumerator UpdateActionValue(int value)
        {
            var stats = PlayerStatManagerData.Instance;
            stats.Stats.Add(GameStatType.行動次數, value);
            yield return null;
        }

        public void CreateFloatMessage(string text, Vector3 position)
        {
            // The prefab must carry a FloatingText component, since GetComponent is used without a
            // null check before Setup.
            GameObject obj = Instantiate(_floatMessagePrefab, position, Quaternion.identity);
            var messgae = obj.GetComponent<FloatingText>();
            messgae.Setup(text);
            return;
        }

        /// <summary>
        /// Time scale 0 freezes scaled-time waits such as WaitForSeconds and scaled tweens while a
        /// panel is open.
        /// </summary>
        public void OnPanelOpen()
        {
            EnableHotKey = false;
            Time.timeScale = 0f;
        }

        /// <summary>
        /// Clears all three open flags so that any hotkey can open its panel again.
        /// </summary>
        public void OnPanelClose()
        {
            EnableHotKey = true;
            Time.timeScale = 1f;
            _menuOpen = false;
            _statOpen = false;
            _saveOpen = false;
        }

        /// <summary>
        /// Only the menu action is disabled while an inner panel is open; the status and save
        /// actions stay active.
        /// </summary>
        public void OnInnerPanelOpen()
        {
            _menuAction.Disable();
        }

        /// <summary>
        /// Clears the save flag and re-enables the menu action disabled by OnInnerPanelOpen.
        /// </summary>
        public void OnInnerPanelClose()
        {
            _saveOpen = false;
            _menuAction.Enable();
        }

        /// <summary>
        /// Main mission start dialogs take priority; otherwise sub-mission start dialogs run.
        /// Either coroutine clears IsProcessing when it finishes, which is what unlocks hotkeys
        /// after scene start.
        /// </summary>
        private void TriggerMissionDialogs()
        {
            if (_currentStartDialogs.Count > 0)
            {
                StartCoroutine(StartMissionDialogs(_currentStartDialogs));
            }
            else
            {
                StartCoroutine(StartSubMissionDialogs());
            }
        }

        /// <summary>
        /// Walks every active sub-mission and plays its start dialogs in order, waiting for a click
        /// or submit after each line; a null collection skips straight to clearing IsProcessing.
        /// </summary>
        private IEnumerator StartSubMissionDialogs()
        {
            IsProcessing = true;

            var missions = MissionManagerData.Instance.ActiveSubMissions;
            if (missions != null)
            {
                foreach (var keyValue in missions)
                {
                    _ = keyValue.Key;
                    var checkData = keyValue.Value;
                    foreach (var item in checkData.StartDialogs)
                    {
                        yield return SayDialog(item.Portrait, item.Dialog);
                        yield return GetNextInput();
                    }
                }
            }

            IsProcessing = false;
        }

        /// <summary>
        /// Plays each dialog line and waits for input before the next, keeping IsProcessing true
        /// throughout.
        /// </summary>
        private IEnumerator StartMissionDialogs(List<MissionDialogItem> dialogs)
        {
            IsProcessing = true;

            foreach (var item in dialogs)
            {
                yield return SayDialog(item.Portrait, item.Dialog);
                yield return GetNextInput();
            }

            IsProcessing = false;
        }

        // Button
        private void StatusButtonClick(PointerEventData obj)
        {
            // Clicks are ignored while processing; only the left button opens the status panel,
            // and a click always opens it rather than toggling it.
            if (IsProcessing)
            {
                return;
            }

            if (obj.button == PointerEventData.InputButton.Left)
            {
                PlayerStatus(true);
            }
        }

        private void MenuButtonClick(PointerEventData obj)
        {
            // Same rule as the status button: left click opens the menu, other buttons are
            // ignored.
            if (IsProcessing)
            {
                return;
            }

            if (obj.button == PointerEventData.InputButton.Left)
            {
                Menu(true);
            }
        }

        private void SaveButtonClick(PointerEventData obj)
        {
            // Same rule: left click opens the save panel.
            if (IsProcessing)
            {
                return;
            }

            if (obj.button == PointerEventData.InputButton.Left)
            {
                SaveOpen(true);
            }
        }

        private void SaveCancelButtonClick()
        {
            ConfirmSave(false);
        }

        private void SaveConfirmButtonClick()
        {
            // Saves first, then hides the confirm panel and clears the save flag through
            // ConfirmSave.
            SaveSystem.Instance.SaveGameData();
            ConfirmSave(false);
        }

        /// <summary>
        /// Removes the menu and status click handlers; the save button keeps its handler.
        /// </summary>
        public void DisableButton()
        {
            _menuButton.PointerClickEvent -= MenuButtonClick;
            _statusButton.PointerClickEvent -= StatusButtonClick;
        }

        public void SetHotKey(bool active)
        {
            EnableHotKey = active;
        }
    }

    /// <summary>
    /// Pairs a condition with the dialog line it selects.
    /// </summary>
    [System.Serializable]
    public class ConditionPositionDialogItem
    {
        public ConditionResultData Condition => _condition;
        [SerializeField]
        private ConditionResultData _condition;

        public PositionDialogItem DialogItem => _dialogItem;
        [SerializeField]
        private PositionDialogItem _dialogItem;
    }

    /// <summary>
    /// Applies a single condition result to a set of flags.
    /// </summary>
    [System.Serializable]
    public class PositionConditionFlagItem
    {
        [SerializeField, Label("條件")]
        private ConditionResultItem _condition;
        [SerializeField]
        private PositionFlagItem[] _flagItem;

        public void Execute()
        {
            // The condition is checked once, and every flag item receives that same result.
            bool value = _condition.Check();
            foreach (var item in _flagItem)
            {
                item.Setup(value);
            }
        }
    }

    [System.Serializable]
    public class PositionDialogItem
    {
        public PortraitType Portrait => _portrait;
        [SerializeField, Label("表情"), AllowNesting]
        private PortraitType _portrait;

        public string Dialog => _dialog;
        [SerializeField, Label("內容"), TextArea(3, 5), AllowNesting]
        private string _dialog = "";
    }

    [System.Serializable]
    public class PositionFlagItem
    {
        [SerializeField, Label("旗標"), AllowNesting]
        private FlagData _flagData;
        [SerializeField, Label("True"), AllowNesting]
        private int _trueState;
        [SerializeField, Label("False"), AllowNesting]
        private int _falseState;

        /// <summary>
        /// Writes _trueState when value is true and _falseState otherwise; with a true state of 1
        /// and a false state of 0, a passing condition sets the flag to 1.
        /// </summary>
        public void Setup(bool value)
        {
            if (value)
            {
                _flagData.State = _trueState;
            }
            else
            {
                _flagData.State = _falseState;
            }
        }
    }

    /// <summary>
    /// Shows a day count as plain digits.
    /// </summary>
    public class MissionCountdownText : MonoBehaviour
    {
        [SerializeField]
        private Text _text;

        public void UpdateDays(int days)
        {
            _text.text = days.ToString();
        }
    }

    /// <summary>
    /// Shows the current month and stage with a result message, and holds the caller's coroutine
    /// until the start button is pressed.
    /// </summary>
    public class TimeProgressPanel : MonoBehaviour
    {
        [SerializeField]
        private Text _titleText;
        [SerializeField]
        private Text _resultText;
        [SerializeField]
        private Button _startButton;

        private CanvasGroup _canvasGroup;

        private bool _buttonPressed;

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            _startButton.onClick.AddListener(StartButtonClick);

            // Hidden on Awake so the panel neither shows nor blocks raycasts until ShowResult.
            Show(_canvasGroup, false);
        }

        public IEnumerator ShowResult(string result)
        {
            var localizeMgr = LocalizationManager.Instance;

            _buttonPressed = false;

            var gameTime = PlayerStatManagerData.Instance.GameTime;
            string monthKey = localizeMgr.LocaleResolver.GetString(gameTime.MonthText);
            string stageKey = localizeMgr.LocaleResolver.GetString(gameTime.StageText);

            // The month and stage keys are resolved first and then joined with the month character
            // between them.
            _titleText.text = monthKey + "月" + stageKey;
            // A null or empty result shows a fixed "no new news" message.
            _resultText.text = string.IsNullOrEmpty(result) ? "沒有新的小道消息。" : result;

            Show(_canvasGroup, true);
            yield return new WaitUntil(() => _buttonPressed);
            Show(_canvasGroup, false);
        }

        private void StartButtonClick()
        {
            // The flag is reset at the start of each ShowResult, so one press releases exactly one
            // wait.
            if (!_buttonPressed)
            {
                _buttonPressed = true;
            }
        }

        private void Show(CanvasGroup canvasGroup, bool show)
        {
            canvasGroup.alpha = (show) ? 1f : 0f;
            canvasGroup.interactable = show;
            canvasGroup.blocksRaycasts = show;
        }
    }

    /// <summary>
    /// Shows a working indicator for a fixed delay, then the result text, and holds the caller
    /// until the close button is pressed.
    /// </summary>
    public class WorkingProgressPanel : MonoBehaviour
    {
        [SerializeField]
        private Text _resultText;
        [SerializeField]
        private Button _closeButton;
        [SerializeField]
        private CanvasGroup _resultPanel;
        [SerializeField]
        private CanvasGroup _workingPanel;

        private CanvasGroup _canvasGroup;

        private bool _closePressed;

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            _closeButton.onClick.AddListener(CloseButtonClick);

            // All three groups start hidden and unclickable.
            Show(_canvasGroup, false);
            Show(_resultPanel, false);
            Show(_workingPanel, false);
        }

        private void CloseButtonClick()
        {
            if (!_closePressed)
            {
                _closePressed = true;
            }
        }

        public IEnumerator ShowResult(string result)
        {
            // Resets the close flag so a press from an earlier result cannot end this one at once.
            _closePressed = false;
            Show(_resultPanel, false);

            _resultText.text = result;

            Show(_canvasGroup, true);
            Show( _workingPanel, true);
            // WaitForSeconds uses scaled time, so with the time scale at 0 this delay does not
            // advance.
            yield return new WaitForSeconds(2f);
            Show(_workingPanel, false);
            Show(_resultPanel, true);
            yield return new WaitUntil(() => _closePressed);
            Show(_canvasGroup, false);
        }

        private void Show(CanvasGroup canvasGroup, bool show)
        {
            canvasGroup.alpha = (show) ? 1f : 0f;
            canvasGroup.interactable = show;
            canvasGroup.blocksRaycasts = show;
        }
    }
}

/*
 * Runs one battle scene from load to result. Setup loads the level data picked by the current
 * scene key and spawns the friendly, enemy and neutral NPCs, weapon spawners and scene props. It
 * then waits for the character intro and the ready panel, fades the HUD in, and starts the timer,
 * passive-progress and kill-streak coroutines. NPC count events, the player's removal and the
 * session timer all lead to ShowGameOver, which stops those coroutines, sets the result flags,
 * pays out picked-up money and turns the three progress levels into stat changes. Pausing,
 * cut-ins, event locks and panel hooks share IsPause, EnableHotKey and Time.timeScale, so menu
 * input only counts once the battle is ready and not over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cinemachine;
using DG.Tweening;
using LegendOfMortalAccessibilityMod;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Mortal.Battle {
    
    public class GameLevelManager : MonoBehaviour {
        
        /// <summary>
        /// Map and action path looked up in the input asset; the action found there toggles the
        /// pause menu.
        /// </summary>
        private const string _menuActionPath = "Player/Menu";
        
#region 介面

        [SerializeField] private BattleLevelConfig _levelConfig;
        [Header("介面")]
        [SerializeField, Label("暫停")] private PausePanel _pausePanel;
        [SerializeField, Label("準備")] private ReadyPanel _readyPanel;
        [SerializeField, Label("遊戲結束")] private GameOverPanel _gameOver;

        [SerializeField, Label("遊戲時間")] private TopTime _topTime;
        [SerializeField, Label("我方人數")] private TopHealth _topFriend;
        [SerializeField, Label("敵方人數")] private TopHealth _topEnemy;


        [SerializeField, Label("上方狀態")] private MovePanel _topStatusPanel;
        [SerializeField, Label("下方技能列")] private MovePanel _bottomSkillPanel;
        [SerializeField, Label("下方進度列")] private MovePanel _bottomProgressPanel;
        [SerializeField, Label("連續擊殺")] private MovePanel _multiKillsPanel;
        [SerializeField, Label("時間")] private MovePanel _timePanel;
        [SerializeField, Label("技能施放")] private SkillCutPanel _skillCut;
        [SerializeField, Label("敵方名稱")] private Text _enemyNameText;
        [SerializeField, Label("擊殺文字")] private PunchNumberText _multiKillsText;
        [SerializeField, Label("連續擊殺進度條")] private Image _multiKillsBar;

#endregion 介面

        [Header("設定")]
        [SerializeField] private bool _isReady;

        /// <summary>
        /// Shown read-only in the inspector; SetSessionTime overwrites it with the level's time
        /// limit, or with 9999 when the level has no time limit.
        /// </summary>
        [ReadOnly, SerializeField, Label("遊戲時間")] private int _maxSessionTime = 99;
        
        [SerializeField, Label("人物進場時間")] private float _characterReadyTime = 5;
        [SerializeField, Label("玩家進場鏡頭拉近時間")] private float _playerCameraTime = 1.5f;
        /// <summary>
        /// Added to the negative progress level once per unpaused second by
        /// StartHandleProgressLevel02, so 6 per second gives 60 after ten seconds.
        /// </summary>
        [SerializeField, Label("每秒提升反向積極度")] private int _progressLevel_02_per_second = 6;
        [SerializeField, Label("近戰擊中提升正向積極度")] private int _hitProgressValue = 2;
        [SerializeField, Label("遠功擊中提升正向積極度")] private int _projectileHitProgressValue = 2;
        [SerializeField, Label("擊殺提升正向積極度")] private int _killProgressValue = 5;
        /// <summary>
        /// Once the kill streak reaches this count, every further kill adds
        /// _multiKillsProgressValue on top of the normal kill value.
        /// </summary>
        [SerializeField, Label("連續擊殺門檻")] private int _multiKillsThresold = 10;
        [SerializeField, Label("連續擊殺正向積極度")] private int _multiKillsProgressValue = 20;
        /// <summary>
        /// Seconds a streak survives without a new kill; it also scales the streak bar, whose fill
        /// is the time left divided by this value.
        /// </summary>
        [SerializeField, Label("連續擊殺閒置時間")] private float _multiKillsDuration = 5f;

#region 物件參考

        [Header("物件參考")]
        [SerializeField] private InputActionAsset _inputActionAsset;
        [SerializeField, Label("背景")] private SpriteRenderer _background;
        [SerializeField, Label("場景物件")] private Transform _sceneTransform;
        [SerializeField, Label("玩家人物")] private Character _player;

        [SerializeField] private PlayerController _playerController;
        [SerializeField, Label("主攝影機")] private CinemachineVirtualCamera _camera;
        [SerializeField, Label("玩家攝影機")] private CinemachineVirtualCamera _playerCamera;
        [SerializeField, Label("開頭影片")] private VideoPanel _videoPlayer;

        [SerializeField, Label("我方 NPC 產生位置")] private Transform _friendSpawnerPosition;
        [SerializeField, Label("敵方 NPC 產生位置")] private Transform _enemySpawnerPosition;
        [SerializeField, Label("中立 NPC 產生位置")] private Transform _neutralSpawnerPosition;
        [SerializeField, Label("拋射物產生器父物件")] private Transform _weaponSpawnerParent;
        
#endregion 物件參考

#region 資料

        [Header("資料")]
        [SerializeField, Label("關卡設定")] private BattleLevel _levelData;
        [SerializeField, Label("獲得銀兩")] private BattleMoneyPicked _moneyPicked;
        [SerializeField, Label("銀兩數量")] private Text _pickMoneyText;

        [SerializeField, Label("正向積極度")] private FlagData _progressLevel_01;
        [SerializeField, Label("正向積極度結果")] private ProgressLevelData _progressLevelData_01;
        [SerializeField, Label("反向積極度")] private FlagData _progressLevel_02;
        [SerializeField, Label("反向積極度結果")] private ProgressLevelData _progressLevelData_02;
        [SerializeField, Label("綜合積極度")] private FlagData _progressLevel_03;
        [SerializeField, Label("綜合積極度結果")] private ProgressLevelData _progressLevelData_03;
        
        
        [SerializeField, Label("血量")] private StatConvertCollectionData[] _playerTotalHealth;
        [SerializeField, Label("主角血量")] private HealthData _playerHP;
        [SerializeField, Label("唐門異常狀態")] private WeaponEffectCollectionData _friendEffectCollectionData;

        /// <summary>
        /// Set to 1 only for a friendly win and reset to 0 in Setup; _resultFlag2 records that
        /// GiveUpExecute was called.
        /// </summary>
        [SerializeField, Label("戰役結果旗標1")] private FlagData _resultFlag;
        [SerializeField, Label("戰役結果旗標2")] private FlagData _resultFlag2;
#endregion 資料

        [SerializeField] private bool _debug;
        
        private NpcSpawner _friendSpawner;
        private NpcSpawner _enemySpawner;
        private NpcSpawner _neutralSpawner;
        private List<WeaponSpawner> _weaponSpawners;
        /// <summary>
        /// Latest living counts reported by the spawners; the timeout result compares them, and
        /// ties go to the friendly side.
        /// </summary>
        private int _currentFriendNpcs;
        private int _currentEnemyNpcs;
        private int _currentSessionTime;
        
        /// <summary>
        /// Kill streak length and the seconds left before it expires; AddKillProgressLevel01 raises
        /// them and StartHandleMultiKillDuration drains them.
        /// </summary>
        private int _currentMultiKills;
        private float _currentMultiKillsDuration;
        

        private Coroutine _timeoutCoroutine;
        private Coroutine _sessionTimeCoroutine;
        private Coroutine _progressLevel02Coroutine;
        private Coroutine _multiKillsDurationCoroutine;

        private InputAction _menuAction;

        public static GameLevelManager Instance { get; private set; }
        public bool IsPause { get; private set; }
        public bool IsGameOver { get; private set; }
        public bool DisplayUI { get; private set; }
        public bool IsReady { get => _isReady; set => _isReady = value; }
        public bool IsCloseReady { get; set; }
        /// <summary>
        /// Event locks nest: each BeginEventLock must be matched by an EndEventLock, and the player
        /// stays event-invincible while any lock is held.
        /// </summary>
        public bool IsEventPlaying => _eventLockCount > 0;
        public bool EnableHotKey { get; private set; }

        private int _eventLockCount;
        /// <summary>
        /// Set while an event has slid the HUD away, so the end of a cut-in does not bring it back
        /// early.
        /// </summary>
        private bool _hudHiddenByEvent;

        private void Awake() {
            // The static instance is replaced on every Awake and cleared in OnDisable, so other
            // scripts reach only the latest enabled manager.
            Instance = this;
            HideMouseCursor();
            DisplayUI = true;
            
            // Because throwIfNotFound is false, a missing action returns null instead of throwing.
            _menuAction = _inputActionAsset.FindAction(_menuActionPath, false);
        }

        private void OnEnable() {
            _menuAction.performed += MenuActionChange;
            _menuAction.Enable();
            
            // Saved key rebinds are applied after the menu action is enabled and override the
            // asset's default paths.
            LoadInputActionJson();
        }

        private void OnDisable() {
            _menuAction.performed -= MenuActionChange;
            _levelConfig = null;
            _levelData = null;
            Instance = null;
        }

        /// <summary>
        /// Matches each binding's id string against the saved keys and overrides that binding's
        /// path by its index within its map. Bindings with no saved entry keep their defaults, and
        /// nothing changes when no JSON was saved.
        /// </summary>
        private void LoadInputActionJson() {
            SystemSettings.LoadInputActionJson();
            string json = SystemSettings.InputActionJson;
            if(string.IsNullOrEmpty(json)) {
                return;
            }

            KeyRebindModel model = JsonUtility.FromJson<KeyRebindModel>(json);
            foreach(InputActionMap map in _inputActionAsset.actionMaps) {
                for(int i = 0; i < map.bindings.Count; i++) {
                    InputBinding binding = map.bindings[i];
                    string actionKey = binding.id.ToString();
                    // FirstOrDefault means that when a key is saved twice, only its first entry is
                    // used.
                    KeyRebindItem item = model.List.FirstOrDefault(x => x.Key == actionKey);
                    if(item != null) {
                        Debug.Log($"override binding: {item.Key}, {item.Path}");
                        map.ApplyBindingOverride(i, new InputBinding {
                            overridePath = item.Path,
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Unity runs an IEnumerator Start as a coroutine, so the whole battle setup spans many
        /// frames.
        /// </summary>
        private IEnumerator Start() {
            yield return Setup();
        }

        private void Update() {
            // Panel navigation ticks every frame, even while paused or after game over, because it
            // runs before the hotkey guard.
            AccessibilityRuntime.TickPanelNavigation();

            // F11 toggles every battle canvas, but only during active play with hotkeys enabled.
            if (IsGameOver || !_isReady || !EnableHotKey) return;
            if (Keyboard.current.f11Key.wasPressedThisFrame) {
                DisplayUI = !DisplayUI;
                var canvass = FindObjectsOfType<BattleDisplayCanvas>(); 
                foreach (var canvas in canvass) {
                    canvas.Show(DisplayUI);
                }
            }
        }

        private void MenuActionChange(InputAction.CallbackContext obj) {
            // Ignored before the battle is ready, after it ends, while hotkeys are off, or when
            // the level forbids pausing.
            if (!CanControl()) return;
            if (_levelData.DisablePause) return;

            var isPause = !IsPause;
            PauseGame(isPause);
        }
        
        private void PlayerInputActionTriggered(InputAction.CallbackContext obj) {
            if (!CanControl()) return;
            if (_levelData.DisablePause) return;
            
            if (obj.action.name == "Menu" && obj.started) {
                var isPause = !IsPause;
                PauseGame(isPause);
            }
        }

        private bool CanControl() => !IsGameOver && IsReady && EnableHotKey;

        /// <summary>
        /// A timeScale of 0 also freezes WaitForSeconds and Time.deltaTime, so the timer, passive
        /// progress and streak countdown all stop until the game is unpaused.
        /// </summary>
        public void PauseGame(bool isPause) {
            IsPause = isPause;
            _pausePanel.Show(isPause);
            
            if (isPause) {
                ShowMouseCursor();
            }
            else {
                HideMouseCursor();
            }

            Time.timeScale = IsPause ? 0 : 1;
        }

        public void ContinueGame() {
            PauseGame(isPause: false);
        }

        /// <summary>
        /// Marking the game over first ends the F11 hotkey and the progress loops before the title
        /// scene loads.
        /// </summary>
        public void GoTitle() {
            _isReady = false;
            IsGameOver = true;
            SceneController.Instance.LoadTitle();
        }
        
        /// <summary>
        /// Only the running total changes here; it is added to the player's silver at game over,
        /// and only when finish is true.
        /// </summary>
        public void AddPickMoney(int money) {
            _moneyPicked.Count += money;
            UpdatePickMoneyText();
        }

        /// <summary>
        /// Freezes time like a pause but without the pause panel or cursor. Hotkeys are turned off
        /// so the menu cannot open during the cut-in; EndCutIn undoes all of this.
        /// </summary>
        public void StartCutIn() {
            IsPause = true;
            Time.timeScale = 0;
            EnableHotKey = false;

            StartCoroutine(FadeOutUI());
        }

        public void EndCutIn() {
            // If an event hid the HUD, it stays hidden until ShowHUD is called.
            if (!_hudHiddenByEvent) {
                StartCoroutine(FadeInUI());
            }
            IsPause = false;
            Time.timeScale = 1;
            EnableHotKey = true;
        }

        /// <summary>
        /// Does nothing when an event has already hidden the HUD or the game is over, because game
        /// over slides the HUD away through DisplayGameOverPanel.
        /// </summary>
        public IEnumerator HideHUD() {
            if (_hudHiddenByEvent || IsGameOver) {
                yield break;
            }

            _hudHiddenByEvent = true;
            yield return FadeOutUI();
        }

        public IEnumerator ShowHUD() {
            if (!_hudHiddenByEvent) {
                yield break;
            }

            _hudHiddenByEvent = false;
            // The flag is cleared even after game over, but the HUD is not slid back over the
            // result panel.
            if (IsGameOver) {
                yield break;
            }

            yield return FadeInUI();
        }

        public void BeginEventLock() {
            _eventLockCount++;
            _player.EventInvincible = true;
            // Clearing stored movement keeps the player from sliding on with old input while
            // locked.
            _playerController.ResetMoveData();
        }

        public void EndEventLock() {
            // Clamped at zero so an extra EndEventLock cannot push the count negative, which would
            // make the next BeginEventLock leave IsEventPlaying false.
            _eventLockCount = Mathf.Max(0, _eventLockCount - 1);
            if (_eventLockCount == 0) {
                _player.EventInvincible = false;
            }
        }
        
        private void ActiveObject(GameObject obj, bool active) {
            if (obj == null) return;
            obj.SetActive(active);
        }

        private void UpdatePickMoneyText() {
            _pickMoneyText.text = _moneyPicked.Count.ToString();
        }

        /// <summary>
        /// Order matters here. Level data must be loaded before the spawners, session time and
        /// stats use it. NPCs are created only after timeScale is restored, and play starts only
        /// after the intro wait, the ready panel and the HUD fade-in.
        /// </summary>
        private IEnumerator Setup() {
            var playerData = PlayerStatManagerData.Instance;
            var currentScriptName = playerData.CurrentStoryScript;
            // Records the current story script as the start point and auto-saves before anything
            // in the battle changes.
            playerData.SetStartScript(currentScriptName);
            SaveSystem.Instance.AutoSaveBattleData();
            
            IsPause = false;
            IsGameOver = false;
            _isReady = false;
            _moneyPicked.Count = 0;
            UpdatePickMoneyText();
            
            _playerCamera.enabled = false;
            _resultFlag.State = 0;
            _resultFlag2.State = 0;

            // The player's removal ends the battle as a player death.
            _player.OnRemove += PlayerOnRemove;

            // 載入戰役資料
            var currentLevelName = PlayerStatManagerData.Instance.CurrentSceneKey;
            // Level assets are keyed by a BL_ prefix on the scene key, so a key of Forest looks up
            // BL_Forest; a missing entry stops setup with an exception.
            var battleLevelName = $"BL_{currentLevelName}";
            var realLevelData = _levelConfig.Get(battleLevelName);
            if (realLevelData == null) {
                throw new NullReferenceException($"找不到資源 {battleLevelName}");
            }
            _levelData = realLevelData;
            
            _levelData.ResetEvents();
            
            SoundManager.Instance.PlayMusic(_levelData.MusicData.Key);

            // The loading screen is unloaded before the optional intro video plays.
            yield return SceneController.Instance.UnloadLoading();
            
            if (_videoPlayer != null) {
                yield return _videoPlayer.StartPlay();
            }

            _friendEffectCollectionData.Setup();
            
            // Must run before StartSessionTime, which counts _currentSessionTime up to the limit
            // set here.
            SetSessionTime();
            var npcCount = _levelData.GetFriendPeople();
            _currentFriendNpcs = npcCount;
            // The friendly and enemy spawners report their counts through OnCountChanged; the
            // neutral spawner is not watched, so neutral NPCs never decide the result.
            _friendSpawner = CreateNpcSpawner(npcCount, _levelData.FriendSpawnerPrefab, _levelData.FriendSpawnPointsPrefab, _friendSpawnerPosition);
            _friendSpawner.OnCountChanged += OnFriendNpcCountChanged;
            
            var npcCount_02 = _levelData.GetEnemyPeople();
            _currentEnemyNpcs = npcCount_02;
            _enemySpawner = CreateNpcSpawner(npcCount_02, _levelData.EnemySpawnerPrefab, 
                _levelData.EnemySpawnPointsPrefab, _enemySpawnerPosition);
            _enemySpawner.OnCountChanged += OnEnemyNpcCountChanged;

            var npcCount_03 = _levelData.NeutralPeople;
            _neutralSpawner = CreateNpcSpawner(npcCount_03, _levelData.NeutralSpawnerPrefab,
                _levelData.NeutralSpawnPointsPrefab, _neutralSpawnerPosition);
            
            _topFriend.Setup(_friendSpawner);
            _topEnemy.Setup(_enemySpawner);
            NpcManager.Instance.Setup(_friendSpawner, _enemySpawner, _neutralSpawner);

            CreateWeaponSpawner(_levelData.WeaponSpawnerPrefab);
            
            CreateSceneObject(_levelData.ScenePrfab);
            
            
            SetTopTime(_levelData.VictoryTimeout, _levelData.Time);

            SetupCharacterStat(_levelData);
            
            // The waits that follow use scaled time, so they only advance with timeScale at 1.
            Time.timeScale = 1;
            
            NpcManager.Instance.CreateNpc();
            yield return WaitingCharacterReady();
            yield return StartReadyPanel(_levelData);
            SkillManager.Instance.Setup();

            HideMouseCursor();
            yield return FadeInUI();
            // Only from this point do CanControl and the progress loops treat the battle as
            // running.
            _isReady = true;
            EnableHotKey = true;
            
            _sessionTimeCoroutine = StartCoroutine(StartSessionTime()); // 計時開始
            _progressLevel02Coroutine = StartCoroutine(StartHandleProgressLevel02()); // 開始處理反向積極度
            _multiKillsDurationCoroutine = StartCoroutine(StartHandleMultiKillDuration()); // 開始計算連殺時間
            
            StartCoroutine(SpawnWeapons());
            StartCoroutine(ChangeMusic());
        }

        /// <summary>
        /// Adds the per-second value for every unpaused, ready second, and polls each frame while
        /// paused or not ready so it resumes at once. It ends when the game is over or the player
        /// is dead, and ShowGameOver also stops it.
        /// </summary>
        private IEnumerator StartHandleProgressLevel02() {
            var waitForSeconds = new WaitForSeconds(1);
            while (!IsGameOver && !_player.IsDead) {
                if (!IsPause && IsReady) {
                    _progressLevel_02.State += _progressLevel_02_per_second;
                    yield return waitForSeconds;
                }
                else {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Each frame drains the streak time and redraws the bar. Once the time runs out with a
        /// streak of two or more, it resets the streak and waits for the kill text to reset. A
        /// single kill is never cleared here, so the next kill, however late, starts a streak of
        /// two.
        /// </summary>
        private IEnumerator StartHandleMultiKillDuration() {
            while (!IsGameOver && !_player.IsDead) {
                if (_currentMultiKillsDuration > 0) {
                    _currentMultiKillsDuration -= Time.deltaTime;
                }

                
                // For example, 2.5 seconds left out of 5 gives a half-full bar.
                _multiKillsBar.fillAmount = _currentMultiKillsDuration / _multiKillsDuration;

                if (!IsPause && IsReady && (_currentMultiKillsDuration <= 0 && _currentMultiKills > 1)) {
                    _currentMultiKills = 0;
                    _multiKillsBar.fillAmount = 0;
                    
                    yield return _multiKillsText.Setup(0);
                }
                yield return null;
            }
        }

        private void SetSessionTime() {
            // Without a time limit, 9999 seconds serves as a practically endless session.
            if (_levelData.VictoryTimeout) {
                _maxSessionTime = _levelData.Time;
            }
            else {
                _maxSessionTime = 9999;
            }
            _currentSessionTime = 0;
        }

        private void CreateSceneObject(GameObject scenePrfab) {
            if (scenePrfab != null) {
                // Existing children are destroyed only when a replacement prefab exists; Destroy
                // takes effect at the end of the frame, so the old and new objects exist together
                // briefly.
                foreach (Transform a in _sceneTransform.transform) 
                    Destroy(a.gameObject); 
                Instantiate(scenePrfab, _sceneTransform, false);
            }
        }

        /// <summary>
        /// Shows the cursor for the ready panel and waits until IsCloseReady is set true from
        /// outside this class; HideMouseCursor in Setup locks the cursor again afterwards.
        /// </summary>
        private IEnumerator StartReadyPanel(BattleLevel data) {
            IsCloseReady = false;
            ShowMouseCursor();
            _pausePanel.Setup(data.VictoryTimeout, data.VitoryDefeat);
            _readyPanel.Setup(data);
            yield return new WaitUntil(() => IsCloseReady);
        }

        /// <summary>
        /// Gives the characters _characterReadyTime seconds to enter, then switches to the player
        /// camera and waits _playerCameraTime for it to take over.
        /// </summary>
        private IEnumerator WaitingCharacterReady() {
            yield return new WaitForSeconds(_characterReadyTime);
            _playerCamera.enabled = true;
            yield return new WaitForSeconds(_playerCameraTime);
        }

        /// <summary>
        /// All five panels slide together; yielding each coroutine in turn means this finishes only
        /// when the slowest panel is done.
        /// </summary>
        private IEnumerator FadeInUI() {
            var time = 1f;
            var coroutine = StartCoroutine(_topStatusPanel.MoveToOrigin(time, ease: Ease.InExpo));
            var skill = StartCoroutine(_bottomSkillPanel.MoveToOrigin(time, ease: Ease.InExpo));
            var time2 = StartCoroutine(_timePanel.MoveToOrigin(time, ease: Ease.InExpo));
            var progress = StartCoroutine(_bottomProgressPanel.MoveToOrigin(time, ease: Ease.InExpo));
            var multiKills = StartCoroutine(_multiKillsPanel.MoveToOrigin(time, ease: Ease.InExpo));

            yield return coroutine;
            yield return skill;
            yield return time2;
            yield return progress;
            yield return multiKills;
        }

        private IEnumerator FadeOutUI() {
            var coroutine = StartCoroutine(_topStatusPanel.MoveToStandby());
            var skill = StartCoroutine(_bottomSkillPanel.MoveToStandby());
            var time = StartCoroutine(_timePanel.MoveToStandby());
            var progress = StartCoroutine(_bottomProgressPanel.MoveToStandby());
            var multiKills = StartCoroutine(_multiKillsPanel.MoveToStandby());
            
            yield return coroutine;
            yield return skill;
            yield return time;
            yield return progress;
            yield return multiKills;
        }

        /// <summary>
        /// Does nothing unless the level changes music; otherwise it fades out the opening track,
        /// waits the level's delay in scaled seconds, then starts the second track.
        /// </summary>
        private IEnumerator ChangeMusic() {
            if (_levelData.ChangeMusic) {
                SoundManager.Instance.FadeOutMusic(0, 2000);
                yield return new WaitForSeconds(_levelData.DelayPlayMusic);
                SoundManager.Instance.PlayMusic(_levelData.MusicData2.Key);
            }
        }

        /// <summary>
        /// Weapon spawners start only if any were created, and only after the level's delay.
        /// </summary>
        private IEnumerator SpawnWeapons() {
            if (_weaponSpawners.Count > 0) {
                yield return new WaitForSeconds(_levelData.DelaySpawnWeapon);
                foreach (var spawner in _weaponSpawners) {
                    spawner.Initialize();
                }
            }
        }

        private void StopSpawnWeapons() {
            if (_weaponSpawners.Count > 0) {
                foreach (var spawner in _weaponSpawners) {
                    spawner.Stop();
                }
            }
        }

        /// <summary>
        /// Level data is prepared before the player's stats are read and set.
        /// </summary>
        private void SetupCharacterStat(BattleLevel levelData) {
            levelData.SetupData();
            SetupPlayerStat();
        }

        /// <summary>
        /// Total HP is the rounded sum of all health stat collections; it is written to the HP data
        /// before the character's health resets.
        /// </summary>
        private void SetupPlayerStat() {
            var playerData = PlayerStatManagerData.Instance;
            var r1 = GetStatCollectionSummary(_playerTotalHealth);
            _playerHP.SetHealth(r1);
            _player.Health.ResetData();
        }

        /// <summary>
        /// The spawner and spawn-point prefabs are both placed under the given anchor without
        /// keeping world positions, so their local layout sits at that anchor.
        /// </summary>
        private NpcSpawner CreateNpcSpawner(int npcCount, GameObject spawnerPrefab, GameObject spawnPointsPrefab, Transform position) {
            var spawnerFriend = Instantiate(spawnerPrefab, position, false);
            var spawnPointsFriend = Instantiate(spawnPointsPrefab, position, false);
            var spawn = spawnerFriend.GetComponent<NpcSpawner>();
            spawn.Setup(npcCount, spawnPointsFriend);
            return spawn;
        }

        private void CreateWeaponSpawner(GameObject[] weaponSpawnerPrefab) {
            // Always created, even when empty, so SpawnWeapons and StopSpawnWeapons can test Count
            // without a null check.
            _weaponSpawners = new List<WeaponSpawner>();
            if (weaponSpawnerPrefab.Length == 0) return;
            foreach (var prefab in weaponSpawnerPrefab) {
                var weaponSpawner = Instantiate(prefab, _weaponSpawnerParent, false);
                var spawner = weaponSpawner.GetComponent<WeaponSpawner>();
                _weaponSpawners.Add(spawner);
            }
        }

        /// <summary>
        /// -1 is passed when the level has no time limit.
        /// </summary>
        private void SetTopTime(bool timeout, int time) {
            if (timeout) {
                _topTime.SetText(time);
            } else {
                _topTime.SetText(-1);
            }
        }

        private IEnumerator StartCountDown() {
            var waitForSeconds = new WaitForSeconds(1);
            while (_currentSessionTime > 0) {
                _topTime.SetText(_currentSessionTime);
                _currentSessionTime--;
                yield return waitForSeconds;
            }
            _topTime.SetText(_currentSessionTime);

            if (_currentFriendNpcs >= _currentEnemyNpcs) {
                ShowGameOver(GameOverType.FriendWin);
            }
            else {
                ShowGameOver(GameOverType.EnemyWin);
            }
        }
        
        /// <summary>
        /// Each second it shows the time left when there is a limit, runs the level's events
        /// scheduled for the elapsed second, then advances the counter. With a limit of 99 the
        /// display reads 99, 98 and so on, and reads 0 when the loop ends at 99 elapsed seconds;
        /// the remaining head counts then decide the result.
        /// </summary>
        private IEnumerator StartSessionTime() {
            var waitForSeconds = new WaitForSeconds(1);
            while (_currentSessionTime < _maxSessionTime || IsGameOver) {
                if (_levelData.VictoryTimeout) {
                    var count = _maxSessionTime - _currentSessionTime;
                    _topTime.SetText(count);
                }
                
                _levelData.ExecuteEvent(_currentSessionTime, this);
                yield return waitForSeconds;
                _currentSessionTime++;
            }

            if (_levelData.VictoryTimeout) {
                var count = _maxSessionTime - _currentSessionTime;
                _topTime.SetText(count);
            }
            
            if (_levelData.VictoryTimeout) {
                
                Debug.Log($"{_currentFriendNpcs}, {_currentEnemyNpcs}");
                
                // Ties favour the friendly side, so 3 friends against 3 enemies is a friendly win.
                if (_currentFriendNpcs >= _currentEnemyNpcs) {
                    ShowGameOver(GameOverType.FriendWin);
                }
                else {
                    ShowGameOver(GameOverType.EnemyWin);
                }
            }

        }

        private void PlayerOnRemove() {
            // finish is false here, so picked-up money is not paid out on death.
            SoundManager.Instance.FadeMusicLowPass(0, 100);
            ShowGameOver(GameOverType.PlayerDie, false);
        }

        private void OnFriendNpcCountChanged(int current, int max) {
            _currentFriendNpcs = current;
            // An empty side ends the battle only on levels that allow victory by defeat; otherwise
            // the count is just tracked.
            if (current <= 0) {
                if (_levelData.VitoryDefeat) {
                    ShowGameOver(GameOverType.EnemyWin);
                }
            }
        }

        private void OnEnemyNpcCountChanged(int current, int max) {
            _currentEnemyNpcs = current;
            if (current <= 0) {
                if (_levelData.VitoryDefeat) {
                    ShowGameOver(GameOverType.FriendWin);
                }
            }
        }

        /// <summary>
        /// Coroutines are stopped before the game-over check, so a repeated call still halts them,
        /// but only the first call shows the panel, sets flags and pays money. Only FriendWin sets
        /// the result flag, and picked-up money goes to the silver stat only when finish is true.
        /// </summary>
        public void ShowGameOver(GameOverType type, bool finish = true) {
            if (_timeoutCoroutine != null) {
                StopCoroutine(_timeoutCoroutine);
            }

            if (_sessionTimeCoroutine != null) {
                StopCoroutine(_sessionTimeCoroutine);
            }
            
            if (_progressLevel02Coroutine != null) {
                StopCoroutine(_progressLevel02Coroutine);
            }

            if (_multiKillsDurationCoroutine != null) {
                StopCoroutine(_multiKillsDurationCoroutine);
            }

            if (IsGameOver) {
                return;
            }

            IsGameOver = true;
            
            StartCoroutine(DisplayGameOverPanel(type, finish));
            ShowMouseCursor();

            if (type == GameOverType.FriendWin) {
                _resultFlag.State = 1;
            }
           
            if (finish) {
                var quests = PlayerStatManagerData.Instance.Stats;
                var addMoney = quests.Get(GameStatType.銀兩);
                addMoney.AddValue(_moneyPicked.Count);
            }

            SetProgressLevelResult();
        }

        /// <summary>
        /// The combined level is the integer mean of the other two, so 7 and 4 give 5; all three
        /// levels then apply their current stat modifiers.
        /// </summary>
        private void SetProgressLevelResult() {
            var progressLevel01 = _progressLevel_01.State;
            var progressLevel02 = _progressLevel_02.State;
            var total = progressLevel01 + progressLevel02;
            _progressLevel_03.State = total / 2;

            ExecuteProgressLevelModify(_progressLevelData_01);
            ExecuteProgressLevelModify(_progressLevelData_02);
            ExecuteProgressLevelModify(_progressLevelData_03);
        }

        /// <summary>
        /// A null list applies nothing.
        /// </summary>
        private void ExecuteProgressLevelModify(ProgressLevelData data) {
            var stats = data.GetCurrentModifyStat();
            if (stats == null) {
                return;
            }

            foreach (var stat in stats) {
                stat.Apply();
            }
        }

        // 審判Npc放棄
        public void GiveUpExecute() {
            // Zeroing both levels also makes the combined level zero when the results are
            // computed.
            _progressLevel_01.State = 0;
            _progressLevel_02.State = 0;
            _resultFlag2.State = 1;
        }

        // 命中Npc 提升正向積極度
        public void AddHitProgressLevel01() {
            _progressLevel_01.State += _hitProgressValue;
        }

        // 擊中Npc是遠攻的 提升正向積極度
        public void AddProjectileHitProgressLevel01() {
            _progressLevel_01.State += _projectileHitProgressValue;
        }

        // 擊殺Npc 提升正向積極度
        public void AddKillProgressLevel01() {
            // The streak timer is refreshed only from the second kill, which is also when the
            // streak text and its animation appear. With the default values, the tenth kill in a
            // streak adds 5 plus a bonus of 20.
            _currentMultiKills += 1;
            if (_currentMultiKills > 1) {
                _currentMultiKillsDuration = _multiKillsDuration;
            }
            _progressLevel_01.State += _killProgressValue;
            if (_currentMultiKills > 1) {
                var key = GetBattleProgressLevelKey(_currentMultiKills);
                var text = LocalizationManager.Instance.LocaleResolver.GetString(key);
                _multiKillsText.SetText(text);
                StartCoroutine(_multiKillsText.Setup(_currentMultiKills));
            }
            if (_currentMultiKills >= _multiKillsThresold) {
                _progressLevel_01.State += _multiKillsProgressValue;
            }
        }

        /// <summary>
        /// Thresholds of 2, 5, 8 and 12 pick ever higher streak labels, so 6 kills falls in the 5
        /// to 7 band. Below 2 the key is empty, but the only caller asks from two kills upward.
        /// </summary>
        private string GetBattleProgressLevelKey(int number) {
            var Double = 2;
            var Triple = 5;
            var Ultimate = 8;
            var Legendary = 12;
            if (number >= Legendary) {
                return "System/MultiKills_04"; //傳奇
            }
            if (number >= Ultimate) {
                return "System/MultiKills_03";  //終極
            }
            if (number >= Triple) {
                return "System/MultiKills_02"; //無雙
            }
            if (number >= Double) {
                return "System/MultiKills_01";  //雙殺
            }
            return "";
        }

        private IEnumerator DisplayGameOverPanel(GameOverType type, bool finish) {
            StopSpawnWeapons();
            // Weapon spawning stops and any cinematic bars close before the HUD slides away and
            // the result panel runs.
            CinematicBarsOverlay.CloseIfExists();
            yield return FadeOutUI();
            
            yield return _gameOver.ShowGameOver(type, finish);
        }
        
        /// <summary>
        /// Each summary is rounded before summing, so 10.4 and 10.4 give 20, not 21.
        /// </summary>
        private int GetStatCollectionSummary(StatConvertCollectionData[] data) {
            var r1 = 0;
            foreach (var d in data) {
                r1 += Mathf.RoundToInt(d.GetSummary());
            }
            return r1;
        }

        private void ShowMouseCursor() {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            LogMessage("Show mouse");
        }

        private void HideMouseCursor() {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            LogMessage("Hide mouse");
        }

        private void LogMessage(string message) {
            if (_debug) {
                Debug.Log($"[{nameof(GameLevelManager)}] {message}");
            }
        }

        /// <summary>
        /// Inner panels turn off hotkeys and the menu action so the pause menu cannot open over
        /// them; OnInnerPanelClose restores both.
        /// </summary>
        public void OnInnerPanelOpen() {
            EnableHotKey = false;
            _menuAction.Disable();
        }

        public void OnInnerPanelClose() {
            EnableHotKey = true;
            _menuAction.Enable();
        }

        // 面板顯示時，關閉玩家移動、攻擊等
        public void OnPanelOpen() {
            // Stored movement is cleared so the player does not keep moving while actions are off.
            _playerController.DisableActions();
            _playerController.ResetMoveData();
        }

        // 面板關閉時，開啟玩家移動、攻擊等
        public void OnPanelClose() {
            _playerController.EnableActions();
        }

        /// <summary>
        /// Auto-pauses when a controller is lost, under the same rules as the menu key.
        /// </summary>
        public void OnControllerDisconnect() {
            if (!CanControl()) return;
            if (_levelData.DisablePause) return;
            PauseGame(isPause: true);
        }
    }
}

/*
 * Runs a one-on-one turn-based duel in a Unity scene. Start loads the level asset keyed by the
 * current scene, copies the player's game stats into combat stats and launches the round loop.
 * Each StartRound restores stamina, applies state effects, stores the enemy's action in
 * _enemyActionResult and shows the action menu. Action then starts StartAction, which resolves
 * both actions through ActionRoundHandle and the compare or simple handlers, applies effects,
 * checks for deaths and calls StartRound again. Dialogue coroutines wait on _triggerNextInput,
 * which click or submit sets. Time.timeScale follows _currentSpeedTime except while panels pause
 * it, and GameOver leads to the next scene or the game-over scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Mortal.Core;
using Random = UnityEngine.Random;

namespace Mortal.Combat
{
    /// <summary>
    /// One instance is expected per combat scene. Awake publishes it through Instance and OnDisable
    /// clears it. Level events and effects get the manager through Instance, which InitCombatRound
    /// and the event loops pass to them in place of this.
    /// </summary>
    public class CombatManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared to null in OnDisable, so readers must run between those two
        /// points. A second enabled CombatManager would overwrite the first.
        /// </summary>
        public static CombatManager Instance { get; private set; }

        /// <summary>
        /// Looked up with the key "CL_" plus the player's current scene key in
        /// LoadCombatLevelAsset. OnDisable nulls it, so the lookup only works while the component
        /// is still enabled.
        /// </summary>
        [SerializeField] private CombatLevelConfig _levelConfig;

        /// <summary>
        /// Round counter. Start resets it, and InitCombatRound and StartAction advance it with
        /// NextRound. StartRound logs its Value, and CurrentRounds exposes it.
        /// </summary>
        [SerializeField] private CombatRound _round;

        [Header("控制器物件參考")]
        [SerializeField] [Label("玩家")] private CombatActionController _playerAction;
        public CombatActionController PlayerAction
        {
            get { return _playerAction; }
        }

        [SerializeField] [Label("敵人")] private CombatActionController _enemyAction;

        public CombatActionController EnemyAction
        {
            get { return _enemyAction; }
        }

        public int CurrentRounds => _round.Value;

        /// <summary>
        /// CreateVFX instantiates this once for each distinct VFX prefab name. It must carry a
        /// CallbackParticleSystemPool component, because CreateVFX reads that component through
        /// GetComponent and uses it directly.
        /// </summary>
        [SerializeField] [Label("粒子特效物件池 Prefab")] private GameObject _particleSystemPoolPrefab;

        /// <summary>
        /// Both this world-space sprite and the UI image below receive the level's background in
        /// LoadCombatLevelAsset, but only when the level supplies one.
        /// </summary>
        [SerializeField] [Label("背景圖")] private SpriteRenderer _backSprite;

        [SerializeField] [Label("背景圖")] private Image _backImage;

        /// <summary>
        /// Time scale used while speed-up is on. EnableSpeedTime copies it into _currentSpeedTime,
        /// which ShowCharacterPanel and OnPanelClose restore. With the default of 2, every
        /// WaitForSeconds in the coroutines takes half as long in real time.
        /// </summary>
        [SerializeField] [Label("加速時間")]
        private float _speedTime = 2f;

        /// <summary>
        /// Toggled by F11 in Update. When false, the health and stamina popups are skipped, while
        /// the poison, miss, parry, dodge and message popups still appear.
        /// </summary>
        public bool _displayUI = true;

        /// <summary>
        /// PlayUltimateCompVFX plays this together with the impact sound when both sides' ultimates
        /// hit in the same exchange.
        /// </summary>
        [SerializeField] [Label("比拚特效")] private ParticleSystem _ultimateCompVFX;
        
        [SerializeField] [Label("比拚撞擊音效")] private SoundData _ultimateCompSound_1;

        /// <summary>
        /// One shared zero-second wait, reused after most steps as a pacing point. Reusing the
        /// instance avoids allocating a new WaitForSeconds each time.
        /// </summary>
        private WaitForSeconds _delayWaitSecond = new WaitForSeconds(0f);

        /// <summary>
        /// Its Key is passed to SoundManager when the enemy dies, whether the death is found after
        /// an exchange in StartAction or at the start of a round in StartRound.
        /// </summary>
        [SerializeField] private MusicData _victoryMusicData;

        [Header("介面")]
        [SerializeField] [Label("人物數值")] private CanvasGroup _characterStatusPanel;

        /// <summary>
        /// Narrative uses this mask, and the two Think coroutines use _dialogBlackMask, so
        /// narration and inner thoughts darken the screen with separate overlays.
        /// </summary>
        [SerializeField] [Label("旁白壓暗遮罩")] private CanvasGroup _blackMask;

        [SerializeField] [Label("對話壓暗遮罩")] private CanvasGroup _dialogBlackMask;
        
        /// <summary>
        /// In the coroutines below, each Say on these dialogs is followed by WaitNextInput and then
        /// Hide, so a line stays up until click or submit.
        /// </summary>
        [SerializeField] [Label("我方對話框")] private CombatDialogUI _friendDialog;
        
        [SerializeField] [Label("敵方方對話框")] private CombatDialogUI _enemyDialog;
        
        [SerializeField] [Label("旁白文字")] private CombatDialogUI _narrative;

        /// <summary>
        /// World position for the message shown when the two ultimates tie, since that message
        /// belongs to neither fighter.
        /// </summary>
        [SerializeField] [Label("訊息產生點")] private Transform _messagePoint;

        [SerializeField] [Label("介面管理器")] private CombatUIManager _uiManager;

        [Header("數值顯示設定")]
        [SerializeField] [Label("-HP顯示")] private CombatDisplaySetting _reduceHpDisplay;

        [SerializeField] [Label("-MP顯示")] private CombatDisplaySetting _reduceMpDisplay;

        [SerializeField] [Label("+HP顯示")] private CombatDisplaySetting _addHpDisplay;

        [SerializeField] [Label("+MP顯示")] private CombatDisplaySetting _addMpDisplay;

        [SerializeField] [Label("未命中")] private CombatDisplaySetting _missDisplay;

        [SerializeField] [Label("毫髮無傷")] private CombatDisplaySetting _noDamageDisplay;

        [SerializeField] [Label("中毒傷害")] private CombatDisplaySetting _poisonDisplay;
        
        [SerializeField] [Label("訊息")] private CombatDisplaySetting _messageDisplay;

        [Header("數值")]
        [SerializeField] [Label("血量")] private StatConvertCollectionData[] _playerTotalHealth;

        [SerializeField] [Label("攻擊加成")] private StatConvertCollectionData[] _playerAttackDamageAddition;
        [SerializeField] [Label("攻擊加成骰子")] private StatConvertCollectionData[] _playerAttackDiceAddition;

        [SerializeField] [Label("暗器加成")] private StatConvertCollectionData[] _playerWeaponDamageAddition;
        [SerializeField] [Label("暗器加成骰子")] private StatConvertCollectionData[] _playerWeaponDiceAddition;
        [SerializeField] [Label("暗器命中補正")] private StatConvertCollectionData[] _playerWeaponHitAddition;
        [SerializeField] [Label("絕招傷害補正")] private StatConvertCollectionData[] _playerUltimateDamageRate;
        
        /// <summary>
        /// Summed onto the player controller's Stat rather than onto its Data. They are additions
        /// on top of the fixed WeaponPoisonValue and WeaponParalyzedValue of 20.
        /// </summary>
        [SerializeField] [Label("毒素累積值加成")] private StatConvertCollectionData[] _playerPosionAddition;
        [SerializeField] [Label("麻痺累積值加成")] private StatConvertCollectionData[] _playerParalyzedAddition;
        
        [SerializeField] [Label("防禦加成")] private StatConvertCollectionData[] _playerDefenceAddition;

        /// <summary>
        /// GetStateEffect looks effects up here by key. A missing key logs an error and returns
        /// null.
        /// </summary>
        [Header("狀態")][SerializeField] [Label("狀態資料庫")]
        private CombatStateEffectDatabase _effectDatabase;
        public CombatStateEffectDatabase EffectDatabase
        {
            get { return _effectDatabase; }
        }

        /// <summary>
        /// LoadCombatLevelAsset replaces this with the asset it finds. If none is found, the
        /// serialized value stays, and the rest of the fight, including InitCombatRound's event
        /// loop, runs against it.
        /// </summary>
        [SerializeField] private CombatLevel _combatLevel;

        public CombatLevel CombatLevel
        {
            get { return _combatLevel; }
        }

        /// <summary>
        /// Must contain the actions UI/Click and UI/Submit. Awake resolves both, and OnEnable
        /// subscribes to them with no null check.
        /// </summary>
        [SerializeField] private InputActionAsset _inputActionAsset;

        public CombatUIManager UIManager
        {
            get { return _uiManager; }
        }

        /// <summary>
        /// Off during setup and scene transitions. It turns on once InitCombatRound has finished
        /// the first StartRound, and inner panels switch it off and back on. This class only writes
        /// it.
        /// </summary>
        public bool EnableHotKey { get; set; } = false;

        /// <summary>
        /// Gates LogMessage only. AddGameLog and the Debug.Log calls in GameOverRoutine and
        /// GetEnemyIntension run regardless.
        /// </summary>
        [SerializeField] private bool _debug;

        private InputAction _clickAction;
        private InputAction _submitAction;

        /// <summary>
        /// Set by either input callback. WaitNextInput clears it before and after each wait, so a
        /// press made before a wait begins never counts.
        /// </summary>
        private bool _triggerNextInput;
        private LocalizationManager _localizationManager;
        /// <summary>
        /// StartRound fills this through GetEmemyAction before the menu is shown, and StartAction
        /// reads it once the player picks. The enemy therefore commits to its action without seeing
        /// the player's choice.
        /// </summary>
        private CombatActionResult _enemyActionResult;

        /// <summary>
        /// Keyed by prefab name, so two prefabs that share a name share one pool. Entries are never
        /// removed while this component lives.
        /// </summary>
        private Dictionary<string, CallbackParticleSystemPool> _dicParticleSystemPools =
            new Dictionary<string, CallbackParticleSystemPool>();

        /// <summary>
        /// The time scale restored after a pause: 1 normally, and _speedTime while sped up.
        /// </summary>
        private float _currentSpeedTime = 1f;

        void Awake()
        {
            // Unity runs Awake before OnEnable on the same object, so the actions found here are
            // set by the time OnEnable subscribes. EnableSpeedTime(false) sets Time.timeScale to
            // 1, which clears any pause or speed-up left from before.
            Instance = this;
            _clickAction = _inputActionAsset.FindAction("UI/Click");
            _submitAction =  _inputActionAsset.FindAction("UI/Submit");
            _localizationManager = LocalizationManager.Instance;
            EnableSpeedTime(false);
        }

        void OnEnable()
        {
            // Click and submit feed the same flag, so either one advances a waiting line.
            _clickAction.performed += NextInputAction;
            _submitAction.performed += NextInputAction;
        }

        void OnDisable()
        {
            // Callbacks are removed before Instance is nulled, so no input reaches a manager that
            // other code can no longer find.
            _clickAction.performed -= NextInputAction;
            _submitAction.performed -= NextInputAction;
            _levelConfig = null;
            Instance = null;
        }

        // Start is called before the first frame update
        IEnumerator Start()
        {
            // The current story script is recorded as the start script, and battle data is
            // autosaved, before any combat setup runs.
            var playerStat = PlayerStatManagerData.Instance;
            var script = playerStat.CurrentStoryScript;
            playerStat.SetStartScript(script);
            SaveSystem.Instance.AutoSaveBattleData();
            // Hotkeys, the stats panel and the action menu stay off during setup.
            // ShowCharacterPanel(false) also sets Time.timeScale to the current speed. Both stats
            // are reset here, and again inside LoadCombatLevelAsset after new data is applied.
            EnableHotKey = false;
            ShowCharacterPanel(false);
            _uiManager.HideAction();
            _enemyAction.Stat.ResetData();
            _playerAction.Stat.ResetData();
            // LoadCombatLevelAsset starts InitCombatRound as its own coroutine rather than
            // yielding it, so Start does not wait for the first round's setup before calling
            // _round.Reset.
            yield return LoadCombatLevelAsset();
            _round.Reset();
        }

        // Update is called once per frame
        void Update()
        {
            // F11 flips the health and stamina popups on and off. It is polled from the keyboard
            // each frame, not bound through the input asset.
            if (Keyboard.current.f11Key.wasPressedThisFrame)
            {
                _displayUI = !_displayUI;
            }
        }

        void NextInputAction(InputAction.CallbackContext obj)
        {
            _triggerNextInput = true;
        }

        /// <summary>
        /// Returns null for any CombatCharacterType other than the two sides.
        /// </summary>
        public CombatActionController GetActionController(CombatCharacterType type)
        {
            switch (type)
            {
                case CombatCharacterType.我方:
                    return _playerAction;
                case CombatCharacterType.敵方:
                    return _enemyAction;
                default:
                    return null;
            }
        }

        public void ShowCharacterPanel(bool show)
        {
            // Showing the panel pauses combat by setting Time.timeScale to 0, which also freezes
            // every WaitForSeconds in the coroutines here. Hiding it returns to _currentSpeedTime,
            // so a speed-up survives the pause.
            _characterStatusPanel.alpha = (show == true) ? 1.0f : 0f;
            _characterStatusPanel.blocksRaycasts = show;
            _characterStatusPanel.interactable = show;
            Time.timeScale = show ? 0f : _currentSpeedTime;
        }

        public CombatStateEffect GetStateEffect(string name, GameObject obj)
        {
            // The database lookup is by key. A missing key logs an error and returns null, so
            // callers get no effect instead of an exception; a found entry is initialised on the
            // given object.
            var effectData = _effectDatabase.GetByKey(name);
            if (effectData == null)
            {
                Debug.LogError("Combat State Effect not found. " + name);
                return null;
            }

            return effectData.Init(obj);
        }

        public string GetLocalizeString(string key)
        {
            return _localizationManager.LocaleResolver.GetString(key);
        }

        /// <summary>
        /// The accessibility notice fires when this method is called, before the returned routine
        /// runs. So it happens even when _displayUI is off or when nothing ever iterates the
        /// routine.
        /// </summary>
        public IEnumerator DisplayHealth(int health, CombatActionController target)
        {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyCombatDisplayHealth(health, target);
            return DisplayHealthRoutine(health, target);
        }

        private IEnumerator DisplayHealthRoutine(int health, CombatActionController target)
        {
            // The popup appears one frame after the routine starts, and _displayUI is checked
            // after that frame, so an F11 toggle in between still takes effect.
            yield return null;
            if (!_displayUI) { yield break; }
            var display = GenericObjectPool<CombatDisplayValue>.Instance.Get();
            var text = string.Format(_localizationManager.LocaleResolver.GetString("CombatInfo/displayHp"), GetValueString(health));
            Vector3 position = GetRandomPosition(target.TextPointTransform.position);
            // The sign of health picks the style. For example, +12 uses _addHpDisplay and prints
            // "+12" through GetValueString, -12 uses _reduceHpDisplay, and 0 shows the localized
            // no-damage text instead of a number.
            if (health > 0)
            {
                display.Setup(position, text, GetTextSize(target, _addHpDisplay.Size), _addHpDisplay.Color);
            }
            else if (health < 0)
            {
                display.Setup(position, text, GetTextSize(target, _reduceHpDisplay.Size), _reduceHpDisplay.Color);
            }
            else
            {
                var noDamage = _localizationManager.LocaleResolver.GetString("CombatInfo/noDamage");
                display.Setup(position, noDamage, GetTextSize(target, _noDamageDisplay.Size),
                    _noDamageDisplay.Color);
            }
        }


        public IEnumerator DisplayStamina(int stamina, CombatActionController target)
        {
            // Same pattern as DisplayHealth: the accessibility notice fires at call time, and the
            // popup routine is returned for the caller to yield.
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyCombatDisplayStamina(stamina, target);
            return DisplayStaminaRoutine(stamina, target);
        }

        private IEnumerator DisplayStaminaRoutine(int stamina, CombatActionController target)
        {
            yield return null;
            if (!_displayUI) { yield break; }
            // Unlike health, a dead target gets no stamina popup, and a zero change shows nothing
            // because neither branch below matches.
            if (target.IsDead) { yield break; }
            var display = GenericObjectPool<CombatDisplayValue>.Instance.Get();
            var text = string.Format(_localizationManager.LocaleResolver.GetString("CombatInfo/displayMp"), GetValueString(stamina));
            Vector3 position = GetRandomPosition(target.TextPointTransform.position);
            if (stamina > 0)
            {
                display.Setup(position, text, GetTextSize(target, _addMpDisplay.Size), _addMpDisplay.Color);
            }
            else if (stamina < 0)
            {
                display.Setup(position, text, GetTextSize(target, _reduceMpDisplay.Size), _reduceMpDisplay.Color);
            }
        }

        /// <summary>
        /// Shown on the text point with no random offset, whatever _displayUI says. It reuses the
        /// HP format string in the poison style, and a positive value prints with a plus, so 5
        /// shows as "+5" inside that format.
        /// </summary>
        public void DisplayPoison(int value, CombatActionController target)
        {
            var display = GenericObjectPool<CombatDisplayValue>.Instance.Get();
            string text = string.Format(
                _localizationManager.LocaleResolver.GetString("CombatInfo/displayHp"),
                GetValueString(value));

            display.Setup(
                target.TextPointTransform.position,
                text,
                GetTextSize(target, _poisonDisplay.Size),
                _poisonDisplay.Color);
        }

        /// <summary>
        /// Miss, parry and dodge popups sit exactly on the target's text point. Health, stamina and
        /// position-based messages get jitter from GetRandomPosition.
        /// </summary>
        public void DisplayMiss(CombatActionController target)
        {
            var display = GenericObjectPool<CombatDisplayValue>.Instance.Get();
            var text = _localizationManager.LocaleResolver.GetString("CombatInfo/miss");
            display.Setup(target.TextPointTransform.position, text, GetTextSize(target, _missDisplay.Size),
                _missDisplay.Color);
        }

        public void DisplayBlockParry(CombatActionController target)
        {
            var display = GenericObjectPool<CombatDisplayValue>.Instance.Get();
            var text = _localizationManager.LocaleResolver.GetString("CombatInfo/parrySuccess");
            display.Setup(target.TextPointTransform.position, text, GetTextSize(target, _messageDisplay.Size), _messageDisplay.Color);
        }

        public void DisplayBlockDodge(CombatActionController target)
        {
            var display = GenericObjectPool<CombatDisplayValue>.Instance.Get();
            var text = _localizationManager.LocaleResolver.GetString("CombatInfo/dodgeSuccess");
            display.Setup(target.TextPointTransform.position, text, GetTextSize(target, _messageDisplay.Size), _messageDisplay.Color);
        }

        /// <summary>
        /// A message at a world position, jittered by GetRandomPosition, with the plain message
        /// size because there is no character whose size could be doubled.
        /// </summary>
        public void DisplayMessage(string message, Vector3 position)
        {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyCombatDisplayMessage(message);
            var display = GenericObjectPool<CombatDisplayValue>.Instance.Get();
            Vector3 randPosition = GetRandomPosition(position);
            display.Setup(randPosition, message, _messageDisplay.Size, _messageDisplay.Color);
        }

        /// <summary>
        /// A message at the character's text point, sized by GetTextSize and placed without jitter.
        /// </summary>
        public void DisplayMessage(string message, CombatActionController target)
        {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyCombatDisplayMessage(message);
            var display = GenericObjectPool<CombatDisplayValue>.Instance.Get();
            display.Setup(target.TextPointTransform.position, message, GetTextSize(target, _messageDisplay.Size), _messageDisplay.Color);
        }
        
        /// <summary>
        /// Doubles the configured size for the character whose RightPosition is set. For example, a
        /// size of 30 becomes 60 for that character and stays 30 for the other.
        /// </summary>
        private float GetTextSize(CombatActionController target, float size)
        {
            var result = size;
            if (target.Character.RightPosition)
            {
                result *= 2f;
            }

            return result;
        }

        /// <summary>
        /// Random.insideUnitCircle scaled by 2 gives an x and y offset within 2 units of the point,
        /// and z is left unchanged. Repeated popups on one fighter spread out instead of stacking.
        /// </summary>
        private Vector3 GetRandomPosition(Vector3 position)
        {
            Vector2 rnd = Random.insideUnitCircle * 2f;
            position.x += rnd.x;
            position.y += rnd.y;
            return position;
        }

        IEnumerator LoadCombatLevelAsset()
        {
            var playerStat = PlayerStatManagerData.Instance;
            string sceneKey = playerStat.CurrentSceneKey;
            // Level assets are keyed by "CL_" plus the current scene key. For example, the scene
            // key "A01" gives "CL_A01".
            string key = $"CL_{sceneKey}";
            var levelAssset = _levelConfig.Get(key);
            // A missing asset is logged only when _debug is set. InitCombatRound still starts at
            // the end either way.
            if (levelAssset == null)
            {
                LogMessage("找不到資源 " + key);
            }
            else
            {
                _combatLevel = levelAssset;
                // Order of setup: the enemy stat and both sides' talking dialogs are set before
                // the enemy's ResetData, and SetPlayerStat fills the player's data before its
                // ResetData. Each controller is then given its opponent before the status UI and
                // the characters are set up.
                _enemyAction.SetStat(_combatLevel.EnemyStat);
                _enemyAction.Stat.SetTalkingDialog(_combatLevel.EnemyTalking);
                _playerAction.Stat.SetTalkingDialog(_combatLevel.PlayerTalking);
                _enemyAction.Stat.ResetData();
                SetPlayerStat();
                _playerAction.Stat.ResetData();
                _playerAction.Setup(_enemyAction);
                _enemyAction.Setup(_playerAction);
                // Both status panels are built at the same time. Each character is then set up
                // with itself, its opponent and its stat data, and only the enemy character's
                // SetData is awaited.
                yield return SetStatusUI();
                _playerAction.Character.Setup(_playerAction, _enemyAction, _playerAction.Stat.Data);
                _enemyAction.Character.Setup(_enemyAction, _playerAction, _enemyAction.Stat.Data);
                yield return _enemyAction.Character.SetData();

                // The level's talking event, which StartAction checks when the player picks 嘴砲, is
                // reset before the fight starts.
                if (_combatLevel.TalkingEvent != null)
                {
                    _combatLevel.TalkingEvent.Reset();
                }

                if (_combatLevel.BackImage != null)
                {
                    _backSprite.sprite = _combatLevel.BackImage;
                    _backImage.sprite = _combatLevel.BackImage;
                }

                // Level music starts here. The win branch later switches to _victoryMusicData, and
                // LoadNextScene fades the music out.
                SoundManager.Instance.PlayMusic(_combatLevel.MusicData.Key);
            }

            // Started as a separate coroutine, so this routine, and Start after it, carry on
            // without waiting for the first round.
            StartCoroutine(InitCombatRound());
        }

        private IEnumerator SetStatusUI()
        {
            // Both setups are started before either is yielded, so they run in parallel and the
            // total wait is the longer of the two.
            Coroutine playerReady = StartCoroutine(_playerAction.SetupStatusUI());
            Coroutine enemyReady = StartCoroutine(_enemyAction.SetupStatusUI());
            yield return playerReady;
            yield return enemyReady;
        }

        private void SetPlayerStat()
        {
            var manager = PlayerStatManagerData.Instance;

            var stat = _playerAction.Stat.Data;
            // Max health is the rounded sum of the health conversion table, and the fight starts
            // at full health.
            int total = GetStatCollectionSummary(_playerTotalHealth);
            stat.MaxHealth = total;
            stat.DefaultHealth = stat.MaxHealth;

            // Max stamina is 50 plus a tenth of the HEALTH stat, using integer division, clamped
            // to the range 50 to 120. For example, 359 gives 35 and then 85, 900 gives 140 and is
            // clamped to 120, and a negative result is raised to 50.
            int baseStamina = 50;
            int healthStat = manager.Stats.Get(GameStatType.HEALTH).FinalValue / 10;
            int maxStamina = 120;
            int raw = baseStamina + healthStat;
            stat.MaxStamina = Mathf.Clamp(raw, baseStamina, maxStamina);
            
            // Weapon poison and paralysis build-up each start at a base of 20. The configured
            // additions are set on the controller's Stat further down.
            stat.WeaponPoisonValue = 20;
            stat.WeaponParalyzedValue = 20;
            stat.Strength = manager.Stats.Get(GameStatType.STRENGTH).FinalValue;
            stat.Stamina = manager.Stats.Get(GameStatType.STAMINA).FinalValue;
            stat.Dexterity = manager.Stats.Get(GameStatType.DEXTERITY).FinalValue;
            stat.Training = manager.Stats.Get(GameStatType.TRAIN).FinalValue;
            stat.Talking = manager.Stats.Get(GameStatType.TALKING).FinalValue;
            stat.Defence = manager.Stats.Get(GameStatType.DEFENCE).FinalValue;
            stat.Karma = manager.Stats.Get(GameStatType.KARMA).FinalValue;
            stat.Disposition = manager.Stats.Get(GameStatType.DISPOSITION).FinalValue;
            stat.Behaviour = manager.Stats.Get(GameStatType.EMOTION).FinalValue;
            stat.MartialWeapon = manager.Stats.Get(GameStatType.ART_OF_WEAPON).FinalValue;
            stat.Internal = manager.Stats.Get(GameStatType.ART_OF_ENERGY).FinalValue;
            stat.Sword = manager.Stats.Get(GameStatType.SWORD).FinalValue;
            stat.Fist = manager.Stats.Get(GameStatType.FIST).FinalValue;
            stat.PoisonResist = manager.Stats.Get(GameStatType.RESIST_POISON).FinalValue;
            stat.ParalyzedResist = manager.Stats.Get(GameStatType.RESIST_PARALYZED).FinalValue;
            stat.Mental = manager.Stats.Get(GameStatType.MENTAL).Value;
            stat.AttackDamageAddition = GetStatCollectionSummary(_playerAttackDamageAddition);
            stat.AttackDiceAddition = GetStatCollectionSummary(_playerAttackDiceAddition);
            stat.WeaponDamageAddition = GetStatCollectionSummary(_playerWeaponDamageAddition);
            stat.WeaponDiceAddition = GetStatCollectionSummary(_playerWeaponDiceAddition);
            stat.DefenceAddition = GetStatCollectionSummary(_playerDefenceAddition);
            stat.WeaponHitAddition = GetStatCollectionSummary(_playerWeaponHitAddition);
            _playerAction.Stat.WeaponPoisonValueAddition = GetStatCollectionSummary(_playerPosionAddition);
            _playerAction.Stat.WeaponParalyzedValueAddition = GetStatCollectionSummary(_playerParalyzedAddition);

            // Only talents flagged CombatSkill with a level above 0 enter combat. A fresh list is
            // created on every call, so entries from earlier calls are dropped.
            var talents = PlayerStatManagerData.Instance.Talents;
            stat.TalentItems = new List<CombatTalentItem>();
            foreach (var talent in talents.List)
            {
                if (talent.CombatSkill && talent.Level > 0)
                {
                    stat.TalentItems.Add(new CombatTalentItem { Data = talent, Level = talent.Level });
                }
            }

            // The edited data is handed back to the player controller through SetStat.
            _playerAction.SetStat(stat);
        }

        /// <summary>
        /// Each entry is rounded before it is added. For example, summaries of 12.4 and 7.6 give 12
        /// + 8 = 20, whereas rounding their sum would also give 20, but 0.4 and 0.4 give 0 here
        /// where the sum would round to 1.
        /// </summary>
        private int GetStatCollectionSummary(StatConvertCollectionData[] data)
        {
            int result = 0;
            foreach (var collection in data)
            {
                result += Mathf.RoundToInt(collection.GetSummary());
            }

            return result;
        }

        public void Action(CombatActionType playerAction)
        {
            var playerActionResult = new CombatActionResult();
            playerActionResult.Action = playerAction;
            // A 絕招1 choice is replaced by the CombatActionType that GetCurrentUltimateLevel
            // returns. The handlers below treat 絕招1, 絕招2 and 絕招3 alike in their case lists.
            if (playerAction == CombatActionType.絕招1)
            {
                playerActionResult.Action = _playerAction.GetCurrentUltimateLevel();
            }

            // Round resolution runs as a new coroutine, so the caller returns at once.
            StartCoroutine(StartAction(playerActionResult));
        }

        public void ShowBlackMask(bool show)
        {
            // Alpha, interactable and blocksRaycasts change together, so a visible mask also stops
            // clicks from reaching the UI beneath it.
            _blackMask.alpha = show ? 1f : 0f;
            _blackMask.interactable = show;
            _blackMask.blocksRaycasts = show;
        }

        public void ShowDialogBlackMask(bool show)
        {
            _dialogBlackMask.alpha = show ? 1f : 0f;
            _dialogBlackMask.interactable = show;
            _dialogBlackMask.blocksRaycasts = show;
        }

        /// <summary>
        /// Friend and enemy Say leave the screen undimmed. The Think versions raise the dialog mask
        /// for the length of the line.
        /// </summary>
        public IEnumerator FriendSay(string key, string text, Sprite image)
        {
            _friendDialog.Say(key, text, image);
            yield return WaitNextInput();
            _friendDialog.Hide();
        }

        public IEnumerator FriendThink(string key, string text, Sprite image)
        {
            ShowDialogBlackMask(true);
            _friendDialog.Say(key, text, image);
            yield return WaitNextInput();
            ShowDialogBlackMask(false);
            _friendDialog.Hide();
        }

        public IEnumerator EnemySay(string key, string text, Sprite image)
        {
            _enemyDialog.Say(key, text, image);
            yield return WaitNextInput();
            _enemyDialog.Hide();
        }

        public IEnumerator EnemyThink(string key, string text, Sprite image)
        {
            ShowDialogBlackMask(true);
            _enemyDialog.Say(key, text, image);
            yield return WaitNextInput();
            ShowDialogBlackMask(false);
            _enemyDialog.Hide();
        }

        /// <summary>
        /// Narration passes an empty key and no portrait, and uses the full black mask rather than
        /// the dialog one.
        /// </summary>
        public IEnumerator Narrative(string text)
        {
            ShowBlackMask(true);
            _narrative.Say("", text, null);
            yield return WaitNextInput();
            ShowBlackMask(false);
            _narrative.Hide();
        }

        private IEnumerator StartAction(CombatActionResult playerActionResult)
        {
            // The menu is hidden before anything in the round resolves.
            _uiManager.HideAction();
            var eventData = _combatLevel.TalkingEvent;
            // When the player picks 嘴砲 and the level has a talking event, the event gets first
            // say. If its Check passes, Execute runs instead of ActionRoundHandle, so that round
            // has no normal exchange and no action costs.
            if (eventData != null && playerActionResult.Action == CombatActionType.嘴砲)
            {
                if (eventData.Check(this))
                {
                    yield return eventData.Execute(this);
                }
                else
                {
                    yield return ActionRoundHandle(playerActionResult, _enemyActionResult);
                }
            }
            else
            {
                yield return ActionRoundHandle(playerActionResult, _enemyActionResult);
            }

            // Before-result effects apply to both sides whether or not the exchange ran normally.
            // Deaths are checked only after them, enemy first, so if both fall the player wins,
            // after a 5 s wait with victory music.
            yield return _playerAction.ApplyEffectBeforeResult();
            yield return _enemyAction.ApplyEffectBeforeResult();

            if (_enemyAction.IsDead)
            {
                SoundManager.Instance.PlayMusic(_victoryMusicData.Key);
                yield return new WaitForSeconds(5f);
                yield return GameOver(true);
            }
            else if (_playerAction.IsDead)
            {
                yield return new WaitForSeconds(2f);
                yield return GameOver(false);
            }
            else
            {
                // Both survive: after-result events and effects run, lingering effects tick
                // against the opponent and attack combos are cleared. The round counter then
                // advances and the next round starts inside this same coroutine.
                yield return CombatEventAfterResult();
                yield return _playerAction.ApplyEffectAfterResult();
                yield return _enemyAction.ApplyEffectAfterResult();

                yield return _playerAction.UpdateRemainEffect(_enemyAction);
                yield return _enemyAction.UpdateRemainEffect(_playerAction);

                yield return _playerAction.ResetAttackCombo();
                yield return _enemyAction.ResetAttackCombo();
                _round.NextRound();
                yield return StartRound();
            }
        }

        public IEnumerator WaitNextInput()
        {
            // The flag is cleared and polling waits 0.25 s, so a press that came earlier or during
            // the first moment of the line is discarded. WaitForSeconds follows Time.timeScale: at
            // speed 2 the pause is 0.125 s of real time, and at scale 0 it does not finish.
            _triggerNextInput = false;
            yield return new WaitForSeconds(0.25f);
            yield return new WaitUntil(() => GetNextInput());
            // Clearing the flag again afterwards stops the press that ended this wait from also
            // ending the next one.
            _triggerNextInput = false;
        }

        public void CreateVFX(GameObject prefab, Vector3 position, bool right)
        {
            // A null prefab does nothing. Otherwise the pool for the prefab's name is taken from
            // the cache, or created from _particleSystemPoolPrefab, given this prefab and cached
            // under that name.
            if (prefab != null)
            {
                string key = prefab.name;
                CallbackParticleSystemPool pools = null;
                if (_dicParticleSystemPools.ContainsKey(key))
                {
                    pools = _dicParticleSystemPools[key];
                }
                else
                {
                    var system = GameObject.Instantiate(_particleSystemPoolPrefab, Vector3.zero, Quaternion.identity);
                    system.name = key + " Pool";
                    pools = system.GetComponent<CallbackParticleSystemPool>();
                    pools.SetPrefab(prefab);
                    _dicParticleSystemPools.Add(key, pools);
                }

                // Each instance taken from the pool is moved to the given position with identity
                // rotation. Its x scale is set to -1 when right is set and to 1 otherwise, which
                // mirrors the effect and drops any earlier x magnitude; y and z keep their current
                // values.
                var vfx = pools.Get();
                vfx.gameObject.transform.position = position;
                vfx.gameObject.transform.rotation = Quaternion.identity;
                Vector3 scale = vfx.gameObject.transform.localScale;
                if (right)
                {
                    scale.x = -1;
                }
                else
                {
                    scale.x = 1;
                }

                vfx.gameObject.transform.localScale = scale;
                // The owning pool is recorded on an instance only if it has none yet. Then the
                // object is activated and played.
                if (vfx.Pool == null)
                {
                    vfx.Pool = pools;
                }

                vfx.gameObject.SetActive(true);
                vfx.PlayParticle();
            }
        }

        /// <summary>
        /// An enemy whose IsAutoAction is true takes AutoAction. Otherwise its choice comes from
        /// GetActionByStat.
        /// </summary>
        private CombatActionResult GetEmemyAction()
        {
            CombatActionResult enemyActionResult;
            if (_enemyAction.IsAutoAction())
            {
                enemyActionResult = _enemyAction.AutoAction();
            }
            else
            {
                enemyActionResult = _enemyAction.GetActionByStat();
            }

            return enemyActionResult;
        }

        private IEnumerator InitCombatRound()
        {
            // The loading screen is unloaded first. Then the first round begins: NextRound, both
            // fighters move to their start points in parallel, a 0.5 s pause, then the ready text
            // and the ready UI.
            yield return SceneController.Instance.UnloadLoading();
            _round.NextRound();
            yield return InitCharacterReady();
            yield return new WaitForSeconds(0.5f);
            yield return CombatUIManager.Instance.InitReadyText();
            yield return CombatUIManager.Instance.InitUIReady();

            // Every level event gets Init, in list order, before StartRound runs the first
            // before-action hook.
            foreach (var evetData in _combatLevel.Events)
            {
                yield return evetData.Init(Instance);
            }

            // When mission flag "Z00001" has State 0, the player starts with state effect "T001"
            // at level 0.
            var isFirst = MissionManagerData.Instance.GetFlag("Z00001");
            if (isFirst.State == 0)
            {
                var s = "T001";
                yield return _playerAction.AddStateEffect(s, 0);
            }

            // Skills are initialised for the player, then the enemy, and then the first round
            // starts. Hotkeys are switched on only after that first StartRound returns.
            yield return _playerAction.InitSkill();
            yield return _enemyAction.InitSkill();
            yield return StartRound();
            EnableHotKey = true;
        }

        IEnumerator InitCharacterReady()
        {
            Coroutine playerReady = StartCoroutine(_playerAction.MoveToOrigin());
            Coroutine enemyReady = StartCoroutine(_enemyAction.MoveToOrigin());
            yield return playerReady;
            yield return enemyReady;
        }

        private IEnumerator StartRound()
        {
            // Order at the start of a round: the action info panel is hidden, both sides' stats
            // refresh in parallel, the round number is logged, stamina is restored, and level
            // events get their before-action hook.
            yield return _uiManager.ShowActionInfoPanel(false);
            Coroutine playerStat = StartCoroutine(_playerAction.UpdateStat());
            Coroutine enemyStat = StartCoroutine(_enemyAction.UpdateStat());
            yield return playerStat;
            yield return enemyStat;
            AddGameLog(string.Format("回合數: {0}", _round.Value));
            yield return RestoreStamina();
            yield return CombatEventBeforeAction();

            // Player effects resolve fully before the enemy's. Poison and paralysis restoration
            // run side by side, and then the before-action state effects apply.
            AddGameLog("玩家狀態效果");
            Coroutine playerPosion = StartCoroutine(_playerAction.RestorePoisonValue());
            Coroutine playerParalyzed = StartCoroutine(_playerAction.RestoreParalyzedValue());
            yield return playerPosion;
            yield return playerParalyzed;
            yield return _playerAction.ApplyEffectBeforeAction();

            AddGameLog("--------");
            AddGameLog("敵人狀態效果");
            Coroutine enemyPosion = StartCoroutine(_enemyAction.RestorePoisonValue());
            Coroutine enemyParalyzed = StartCoroutine(_enemyAction.RestoreParalyzedValue());
            yield return enemyPosion;
            yield return enemyParalyzed;
            yield return _enemyAction.ApplyEffectBeforeAction();
            AddGameLog("--------");

            // The effects above can change health, so deaths are checked before any action is
            // chosen. The enemy is checked first, with the same delays as in StartAction.
            if (_enemyAction.IsDead)
            {
                SoundManager.Instance.PlayMusic(_victoryMusicData.Key);
                yield return new WaitForSeconds(5f);
                yield return GameOver(true);
            }
            else if (_playerAction.IsDead)
            {
                yield return new WaitForSeconds(2f);
                yield return GameOver(false);
            }
            else
            {
                // Default action costs are reset for both sides. Then the enemy's action is fixed
                // in _enemyActionResult before the player sees the menu.
                _playerAction.ResetDefaultActionCost();
                _enemyAction.ResetDefaultActionCost();
                _enemyActionResult = GetEmemyAction();

                // A player who can use no action skips the menu. After both init-action effects, a
                // 無動作 result with type 無法動作 is resolved at once through StartAction, against the
                // enemy's stored action.
                if (!_playerAction.CanUseAnyAction())
                {
                    var action = new CombatActionResult();
                    action.Action = CombatActionType.無動作;
                    action.ResultType = CombatActionResultType.無法動作;
                    yield return _playerAction.ApplyEffectInitAction();
                    yield return _enemyAction.ApplyEffectInitAction();
                    yield return StartAction(action);
                }
                else
                {
                    // GetEnemyIntension gives a probability. When Random.value is at or under it,
                    // a narration line says whether the enemy's chosen action is an attack or a
                    // defence, before the menu opens.
                    float intension = GetEnemyIntension();
                    if (Random.value <= intension)
                    {
                        if (_enemyActionResult.IsAnyAttackAction())
                        {
                            yield return Narrative(_localizationManager.LocaleResolver.GetString("CombatInfo/enemyAttackIntension"));
                        }
                        else
                        {
                            yield return Narrative(_localizationManager.LocaleResolver.GetString("CombatInfo/enemyDefenseIntension"));
                        }
                    }

                    yield return _playerAction.ApplyEffectInitAction();
                    yield return _enemyAction.ApplyEffectInitAction();
                    // Button labels are set from the names of the player's current actions every
                    // round, just before ShowAction opens the menu.
                    _uiManager.SetActionButtonName(CombatActionType.嘴砲, _playerAction.TalkAction.Name);
                    _uiManager.SetActionButtonName(CombatActionType.捅人, _playerAction.AttackAction.Name);
                    _uiManager.SetActionButtonName(CombatActionType.暗器, _playerAction.WeaponAction.Name);
                    _uiManager.SetActionButtonName(CombatActionType.備揍, _playerAction.BlockAction.Name);
                    _uiManager.SetActionButtonName(CombatActionType.絕招1, _playerAction.UltimateAction.Name);
                    yield return _uiManager.ShowAction();
                }
            }
        }

        IEnumerator CombatEventBeforeAction()
        {
            // The three event loops run one hook on each level event in list order, and yield on
            // each, so events play out one at a time.
            foreach (var evetData in _combatLevel.Events)
            {
                yield return evetData.ExecuteBeforeAction(Instance);
            }
        }

        IEnumerator CombatEventAfterAction()
        {
            foreach (var evetData in _combatLevel.Events)
            {
                yield return evetData.ExecuteAfterAction(Instance);
            }
        }

        IEnumerator CombatEventAfterResult()
        {
            foreach (var evetData in _combatLevel.Events)
            {
                yield return evetData.ExecuteAfterResult(Instance);
            }
        }

        IEnumerator RestoreStamina()
        {
            // Each side restores stamina only if its Stat allows it, player first. The popup is
            // started before the value changes.
            AddGameLog("雙方每回合恢復氣力");
            if (_playerAction.Stat.CanRestoreStamina)
            {
                var playerRestore = _playerAction.GetRestoreStamina();
                yield return DisplayStamina(playerRestore, _playerAction);
                yield return _playerAction.ModifyStamina(playerRestore);
            }

            if (_enemyAction.Stat.CanRestoreStamina)
            {
                var enemyRestore = _enemyAction.GetRestoreStamina();
                yield return DisplayStamina(enemyRestore, _enemyAction);
                yield return _enemyAction.ModifyStamina(enemyRestore);
            }

            yield return _delayWaitSecond;
        }

        public IEnumerator GameOver(bool win)
        {
            // The accessibility notice fires when this is called. The returned routine does the
            // actual ending.
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyCombatGameOver(win);
            return GameOverRoutine(win);
        }

        private IEnumerator GameOverRoutine(bool win)
        {
            // Time scale is set to 1, which drops both any pause and the speed-up, so the 0.5 s
            // wait and the transitions run at normal speed.
            Time.timeScale = 1;
            var manager = MissionManagerData.Instance;
            yield return new WaitForSeconds(0.5f);
            if (win)
            {
                AddGameLog("決鬥結束，你贏了");
                // Win or lose results are applied in array order before any scene load. A null
                // array is skipped.
                if (_combatLevel.WinResult != null)
                {
                    Debug.Log($"win result count: {_combatLevel.WinResult.Length}");
                    foreach (var data in _combatLevel.WinResult)
                    {
                        data.Apply();
                    }
                }

                yield return LoadNextScene();
            }
            else
            {
                AddGameLog("決鬥結束，你死了");
                if (_combatLevel.LoseResult != null)
                {
                    Debug.Log($"lose result count: {_combatLevel.LoseResult.Length}");
                    foreach (var data in _combatLevel.LoseResult)
                    {
                        data.Apply();
                    }
                }

                // A loss leads to the game-over scene only when the level is a DeadEnd. Otherwise
                // the story moves to the next scene, as after a win.
                if (_combatLevel.DeadEnd)
                {
                    yield return LoadGameOver();
                }
                else
                {
                    yield return LoadNextScene();
                }
            }
        }

        public IEnumerator LoadNextScene()
        {
            EnableHotKey = false;
            // Hotkeys go off and the music fades before the transition, and the next scene loads
            // only once the transition has finished.
            SoundManager.Instance.FadeOutMusic(0, 1000);
            yield return _uiManager.Transition();
            SceneController.Instance.LoadNextScene();
        }

        public IEnumerator LoadGameOver()
        {
            EnableHotKey = false;
            yield return _uiManager.Transition();

            // When the level names a DeadLibrary, the player's scene key is set to that object's
            // name before SceneController loads the game-over scene.
            if (_combatLevel.DeadLibrary != null)
            {
                PlayerStatManagerData.Instance.SetSceneKey(_combatLevel.DeadLibrary.name);
            }

            SceneController.Instance.LoadGameOver();
        }

        public IEnumerator LoadNewScene(string name)
        {
            // Transition first, then 0.5 s, then the load by name. Hotkeys are left as they are.
            yield return _uiManager.Transition();
            yield return new WaitForSeconds(0.5f);
            SceneController.Instance.LoadNewScene(name);
        }

        private IEnumerator ActionRoundHandle(CombatActionResult playerActionResult,
            CombatActionResult enemyActionResult)
        {
            // Setup runs in this order: damage results from the chosen actions, then
            // CheckActionResult, then SetCurrentAction, then CompareAction. Each step is done for
            // the player and then for the enemy, against the other side's result.
            _playerAction.SetCurrentDamageResult(playerActionResult.Action);
            _enemyAction.SetCurrentDamageResult(enemyActionResult.Action);
            _playerAction.CheckActionResult(playerActionResult, enemyActionResult, _enemyAction);
            _enemyAction.CheckActionResult(enemyActionResult, playerActionResult, _playerAction);
            _playerAction.SetCurrentAction(playerActionResult);
            _enemyAction.SetCurrentAction(enemyActionResult);
            _playerAction.CompareAction(playerActionResult, enemyActionResult, _enemyAction);
            _enemyAction.CompareAction(enemyActionResult, playerActionResult, _playerAction);

            // After-action effects run first. Then both action names fill the info panels, the
            // menu closes, the info panel opens and each side's dice result is shown.
            yield return _playerAction.ApplyEffectAfterAction();
            yield return _enemyAction.ApplyEffectAfterAction();
            _playerAction.ActionInfo.Setup(_playerAction.CurrentActionResult.Name);
            _enemyAction.ActionInfo.Setup(_enemyAction.CurrentActionResult.Name);
            _playerAction.UpdateCurrentActionInfoText();
            _enemyAction.UpdateCurrentActionInfoText();
            yield return _uiManager.ShowMenuPanel(false);
            yield return _uiManager.ShowActionInfoPanel(true);

            yield return ShowDiceResult(_playerAction);
            yield return ShowDiceResult(_enemyAction);

            AddGameLog(string.Format("玩家動作: {0}, 敵人動作: {1}", playerActionResult.Action, enemyActionResult.Action));
            AddGameLog("--------");
            var playerStat = _playerAction.Stat;
            var enemyStat = _enemyAction.Stat;
            // Each side whose action failed gets a failure line, and then level events get their
            // after-action hook.
            yield return ExecuteFailureActionDialog(_playerAction, playerActionResult);
            yield return ExecuteFailureActionDialog(_enemyAction, enemyActionResult);
            yield return CombatEventAfterAction();
            // Branch on IsSuccess. If both succeed, CompareActionHandle runs with the player as
            // attacker and charges costs itself. If one succeeds, SimpleActionHandle runs with the
            // successful side as attacker and both sides pay costs. If neither succeeds, only
            // costs are paid.
            if (playerActionResult.IsSuccess && enemyActionResult.IsSuccess)
            {
                yield return CompareActionHandle(_playerAction, _enemyAction, playerActionResult, enemyActionResult);
            }
            else if (playerActionResult.IsSuccess && !enemyActionResult.IsSuccess)
            {
                yield return SimpleActionHandle(_playerAction, _enemyAction, playerActionResult, enemyActionResult);
                yield return ActionCost(_playerAction, playerActionResult.Action);
                yield return ActionCost(_enemyAction, enemyActionResult.Action);
            }
            else if (!playerActionResult.IsSuccess && enemyActionResult.IsSuccess)
            {
                yield return SimpleActionHandle(_enemyAction, _playerAction, enemyActionResult, playerActionResult);
                yield return ActionCost(_playerAction, playerActionResult.Action);
                yield return ActionCost(_enemyAction, enemyActionResult.Action);
            }
            else
            {
                yield return ActionCost(_playerAction, playerActionResult.Action);
                yield return ActionCost(_enemyAction, enemyActionResult.Action);
            }
            
            // A side whose current result is 無氣力 and whose action ended as 無動作 receives state
            // effect "D019".
            if (_playerAction.CurrentActionResult.ResultType == CombatActionResultType.無氣力)
            {
                if (_playerAction.CurrentActionResult.Action == CombatActionType.無動作)
                {
                    yield return _playerAction.AddStateEffect("D019");
                }
            }
            
            if (_enemyAction.CurrentActionResult.ResultType == CombatActionResultType.無氣力)
            {
                if (_enemyAction.CurrentActionResult.Action == CombatActionType.無動作)
                {
                    yield return _enemyAction.AddStateEffect("D019");
                }
            }  

            // Standing still restores stamina: a side whose action is 無動作 gets a +15 popup and
            // ModifyStamina(15). This also applies to the 無法動作 case from StartRound.
            int noActionStamina = 15;

            if (_playerAction.CurrentActionResult.Action == CombatActionType.無動作)
            {
                yield return DisplayStamina(noActionStamina, _playerAction);
                yield return _playerAction.ModifyStamina(noActionStamina);
            }

            if (_enemyAction.CurrentActionResult.Action == CombatActionType.無動作)
            {
                yield return DisplayStamina(noActionStamina, _enemyAction);
                yield return _enemyAction.ModifyStamina(noActionStamina);
            }
            
            
            yield return null;
        }

        private IEnumerator ExecuteFailureActionDialog(CombatActionController controller,
            CombatActionResult result)
        {
            // Only a failed action by a living controller gets a line. 無氣力 uses the stat's
            // no-action dialog. 規避, 嬴 and 輸 use the localized CurrentFailureDialog when one is set
            // and the stop-action dialog otherwise. Any other result type says nothing.
            if (result.IsSuccess) yield break;
            if (controller.IsDead) yield break;
            switch (result.ResultType)
            {
                case CombatActionResultType.無氣力:
                    string noActionDialog = controller.Stat.GetNoActionDialog();
                    yield return controller.Say(noActionDialog);
                    break;
                case CombatActionResultType.規避:
                case CombatActionResultType.嬴:
                case CombatActionResultType.輸:
                    if (!string.IsNullOrEmpty(controller.CurrentFailureDialog))
                    {
                        var str = _localizationManager.LocaleResolver.GetString(controller.CurrentFailureDialog);
                        yield return controller.Say(str);
                    }
                    else
                    {
                        string stopActionDialog = controller.Stat.GetStopActionDialog();
                        yield return controller.Say(stopActionDialog);
                    }

                    break;
            }
        }

        private IEnumerator ExecuteActionDialog(CombatActionController attacker, CombatActionController target,
            CombatActionResult attackerActionResult,
            CombatActionResult targetActionResult)
        {
            // One 0.5 s wait object is shared by both pauses in this routine.
            var delay = new WaitForSeconds(0.5f);
            if (!target.IsDead)
            {
                // A target doing 嘴砲 is cut off by its stop-talk line. An empty line ends the
                // routine here, so the attacker's 自動攻擊 line is not shown either. When the
                // attacker's result is 自動攻擊, the pause after the stop-talk line is skipped.
                if (targetActionResult.Action == CombatActionType.嘴砲)
                {
                    string stopTalkDialog = target.Stat.GetStopTalkDialog();
                    if (string.IsNullOrEmpty(stopTalkDialog)) yield break;
                    target.ShowDialog(stopTalkDialog);
                    if (attackerActionResult.ResultType != CombatActionResultType.自動攻擊)
                    {
                        yield return delay;
                    }
                }
            }

            if (!attacker.IsDead)
            {
                // A 自動攻擊 attacker shows its auto-attack line for 0.5 s, then hides it.
                if (attackerActionResult.ResultType == CombatActionResultType.自動攻擊)
                {
                    string autoAttackDialog = attacker.Stat.GetAutoAttackDialog();
                    attacker.ShowDialog(autoAttackDialog);
                    yield return delay;
                    attacker.HideDialog();
                }
            }
        }

        private IEnumerator SimpleActionHandle(CombatActionController attacker, CombatActionController target,
            CombatActionResult attackerActionResult, CombatActionResult targetActionResult)
        {
            var attackerStat = attacker.Stat;
            var targetStat = target.Stat;
            var attackerAction = attackerActionResult.Action;
            var targetAction = targetActionResult.Action;

            // Only the successful side acts. 嘴砲, 捅人, 暗器 and the three ultimates are resolved; any
            // other attacker action, such as 備揍 or 無動作, does nothing here.
            switch (attackerAction)
            {
                case CombatActionType.嘴砲: //嘴攻
                    yield return TalkActionHandle(attacker, target);
                    break;
                case CombatActionType.捅人: //攻擊
                    // A hit roll compares Random.value with a rate. With a rate of 0.7, a roll of
                    // 0.42 hits and a roll of 0.85 misses.
                    float attackHitRate = attacker.GetAttackHitRate();
                    bool attackIsHit = Random.value < attackHitRate;
                    yield return ExecuteActionDialog(attacker, target, attackerActionResult, targetActionResult);
                    yield return AttackActionHandle(attacker, target, targetAction, attackIsHit);
                    break;
                case CombatActionType.暗器: //暗器
                    float weaponHitRate = attacker.GetWeaponHitRate();
                    bool weaponIsHit = Random.value < weaponHitRate;
                    AddGameLog(string.Format("{0}的暗器命中率: {1}", attacker.CharacterName, weaponHitRate));
                    yield return ExecuteActionDialog(attacker, target, attackerActionResult, targetActionResult);
                    yield return WeaponActionHandle(attacker, target, targetAction, weaponIsHit);
                    break;
                // All three ultimate tiers resolve the same way and roll against the ordinary
                // attack hit rate. No action dialog is shown first.
                case CombatActionType.絕招1:
                case CombatActionType.絕招2:
                case CombatActionType.絕招3:
                    float ultimateAttackHit = attacker.GetAttackHitRate();
                    bool ultimateAttackIsHit = Random.value < ultimateAttackHit;
                    yield return UltimateActionHandle(attacker, target, attackerAction, targetAction,
                        ultimateAttackIsHit);
                    break;
            }
        }

        private IEnumerator CompareActionHandle(CombatActionController attacker, CombatActionController target,
            CombatActionResult attackerActionResult, CombatActionResult targetActionResult)
        {
            var attackerStat = attacker.Stat;
            var targetStat = target.Stat;
            var attackerAction = attackerActionResult.Action;
            var targetAction = targetActionResult.Action;

            // The player is always the attacker here, and each branch ends by charging both sides'
            // costs. An attacker action with no case, such as 無動作, does nothing and charges no
            // cost.
            switch (attackerAction)
            {
                case CombatActionType.嘴砲: //嘴攻
                    switch (targetAction)
                    {
                        case CombatActionType.嘴砲: //嘴攻
                            // Talk against talk: the side with the higher Talking.FinalValue lands
                            // its talk on the other, and a tie goes to the attacker. For example,
                            // 40 against 40 lets the attacker talk.
                            if (attackerStat.Talking.FinalValue >= targetStat.Talking.FinalValue)
                            {
                                AddGameLog(attacker.CharacterName + "嘴力 > " + target.CharacterName);
                                yield return TalkActionHandle(attacker, target);
                            }
                            else
                            {
                                AddGameLog(attacker.CharacterName + "嘴力 < " + target.CharacterName);
                                yield return TalkActionHandle(target, attacker);
                            }

                            break;
                        case CombatActionType.暗器: //暗器
                            // Talk against weapon: the thrown weapon is resolved first. The talk
                            // still lands if the throw missed or if the talker's result is
                            // IsForce.
                            float enemyHitRate = target.GetWeaponHitRate();
                            bool enemyIsHit = Random.value < enemyHitRate;
                            AddGameLog(attacker.CharacterName + "的嘴攻被克制");
                            yield return ExecuteActionDialog(target, attacker, targetActionResult,
                                attackerActionResult);
                            yield return WeaponActionHandle(target, attacker, attackerAction, enemyIsHit);
                            if (!enemyIsHit || attacker.CurrentActionResult.IsForce)
                            {
                                AddGameLog(target.CharacterName + "的暗器未命中");
                                yield return _delayWaitSecond;
                                yield return TalkActionHandle(attacker, target);
                            }

                            break;
                        case CombatActionType.絕招1:
                        case CombatActionType.絕招2:
                        case CombatActionType.絕招3:
                            // Talk against ultimate: the talk lands first. The hit chance for the
                            // target's ultimate then comes from the talker's
                            // GetTalkUltimateHitRate, and the target's AbsortTalkUltimateDamage is
                            // called with the talker before the ultimate resolves.
                            yield return TalkActionHandle(attacker, target);
                            float ultimateHit = attacker.GetTalkUltimateHitRate();
                            bool ultimateHitResult = Random.value < ultimateHit;
                            target.AbsortTalkUltimateDamage(attacker);
                            yield return UltimateActionHandle(target, attacker, targetAction, attackerAction,
                                ultimateHitResult);

                            break;
                        default:
                            yield return TalkActionHandle(attacker, target);
                            break;
                    }

                    yield return ActionCost(attacker, attackerAction);
                    yield return ActionCost(target, targetAction);
                    break;
                case CombatActionType.捅人: //攻擊
                    switch (targetAction)
                    {
                        case CombatActionType.捅人: //攻擊
                            // Attack against attack: both sides roll their own hit chance and keep
                            // their own damage results.
                            float attackerHitRate = attacker.GetAttackHitRate();
                            float targetHitRate = target.GetAttackHitRate();
                            var attackerDiceResult = attacker.CurrentDamageResult;
                            var targetDiceResult = target.CurrentDamageResult;
                            float attackerRandomHit = Random.value;
                            float targetRandomHit = Random.value;
                            var attackerIsHit = attackerRandomHit < attackerHitRate;
                            var targetRandomIsHit = targetRandomHit < targetHitRate;
                            // 雙方都命中
                            if (attackerIsHit && targetRandomIsHit)
                            {
                                // 有機率反擋
                                float attackerParryRate = attacker.GetAttackParryRate();
                                // When both strikes would hit, each side also rolls its attack
                                // parry rate. A side that parries turns the strike against it into
                                // a miss and shows the parry popup, and IsParry records the roll
                                // on each result.
                                float targetParryRate = target.GetAttackParryRate();
                                bool attackerBlock = Random.value < attackerParryRate;
                                bool targetBlock = Random.value < targetParryRate;
                                attacker.CurrentActionResult.IsParry = attackerBlock;
                                target.CurrentActionResult.IsParry = targetBlock;

                                // 敏捷高的優先攻擊
                                if (attackerStat.Dexterity.FinalValue > targetStat.Dexterity.FinalValue)
                                {
                                    yield return ExecuteActionDialog(attacker, target, attackerActionResult,
                                        targetActionResult);
                                    yield return AttackActionHandle(attacker, target, targetAction,
                                        !targetBlock);
                                    if (targetBlock)
                                    {
                                        DisplayBlockParry(target);
                                    }
                                    
                                    yield return ExecuteActionDialog(target, attacker, targetActionResult,
                                        attackerActionResult);
                                    yield return AttackActionHandle(target, attacker, attackerAction,
                                        !attackerBlock);
                                    if (attackerBlock)
                                    {
                                        DisplayBlockParry(attacker);
                                    }
                                }
                                else
                                {
                                    yield return ExecuteActionDialog(target, attacker, targetActionResult,
                                        attackerActionResult);
                                    yield return AttackActionHandle(target, attacker, attackerAction,
                                        !attackerBlock);
                                    if (attackerBlock)
                                    {
                                        DisplayBlockParry(attacker);
                                    }
                                    
                                    yield return ExecuteActionDialog(attacker, target, attackerActionResult,
                                        targetActionResult);
                                    yield return AttackActionHandle(attacker, target, targetAction,
                                        !targetBlock);
                                    if (targetBlock)
                                    {
                                        DisplayBlockParry(target);
                                    }
                                }
                            }
                            else
                            {
                                // When either strike misses, no parry is rolled, and each strike
                                // resolves on its own roll, attacker first.
                                yield return ExecuteActionDialog(attacker, target, attackerActionResult,
                                    targetActionResult);
                                yield return AttackActionHandle(attacker, target, targetAction, attackerIsHit);
                                yield return ExecuteActionDialog(target, attacker, targetActionResult,
                                    attackerActionResult);
                                yield return AttackActionHandle(target, attacker, attackerAction, targetRandomIsHit);
                            }

                            break;
                        case CombatActionType.暗器: //暗器
                            // Attack against weapon: the weapon is thrown first, with no action
                            // dialog. The attacker's strike follows on a fresh roll only if the
                            // throw missed or the attacker's result is IsForce.
                            float enemyHitRate = target.GetWeaponHitRate();
                            bool enemyIsHit = Random.value < enemyHitRate;
                            AddGameLog(attacker.CharacterName + "的捅人被克制");
                            yield return WeaponActionHandle(target, attacker, attackerAction, enemyIsHit);
                            if (!enemyIsHit || attacker.CurrentActionResult.IsForce)
                            {
                                AddGameLog(target.CharacterName + "的暗器未命中");
                                yield return _delayWaitSecond;
                                float playerHitRate = attacker.GetAttackHitRate();
                                bool playerIsHit = Random.value < playerHitRate;
                                yield return AttackActionHandle(attacker, target, targetAction, playerIsHit);
                            }

                            break;
                        case CombatActionType.備揍: //備打
                            // Attack against 備揍: the blocker's parry rate is rolled, and a
                            // successful parry makes the strike a miss and shows the parry popup.
                            float parryRate = target.GetBlockParryRate();
                            bool parryResult = Random.value < parryRate;
                            yield return AttackActionHandle(attacker, target, targetAction, !parryResult);
                            if (parryResult)
                            {
                                DisplayBlockParry(target);
                            }

                            break;
                        default:
                            float playerAttackHitRate = attacker.GetAttackHitRate();
                            bool playerAttackIsHit = Random.value < playerAttackHitRate;
                            yield return ExecuteActionDialog(attacker, target, attackerActionResult,
                                targetActionResult);
                            yield return AttackActionHandle(attacker, target, targetAction, playerAttackIsHit);
                            break;
                    }

                    yield return ActionCost(attacker, attackerAction);
                    yield return ActionCost(target, targetAction);
                    break;
                case CombatActionType.暗器: //暗器
                    switch (targetAction)
                    {
                        case CombatActionType.暗器: //暗器
                            // Weapon against weapon: both sides roll, and the attacker's throw
                            // resolves first.
                            float playerWeaponHitRate = attacker.GetWeaponHitRate();
                            float enemyWeaponHitRate = target.GetWeaponHitRate();
                            bool playerIsHit = Random.value < playerWeaponHitRate;
                            var enemyIsHit = Random.value < enemyWeaponHitRate;
                            yield return ExecuteActionDialog(attacker, target, attackerActionResult,
                                targetActionResult);
                            yield return WeaponActionHandle(attacker, target, targetAction, playerIsHit);
                            yield return ExecuteActionDialog(target, attacker, targetActionResult,
                                attackerActionResult);
                            yield return WeaponActionHandle(target, attacker, attackerAction, enemyIsHit);
                            break;
                        case CombatActionType.捅人: //攻擊
                            // Weapon against attack: the throw resolves first. The target strikes
                            // back on a fresh roll only if the throw missed or the target's result
                            // is IsForce.
                            float playerHit = attacker.GetWeaponHitRate();
                            var weaponIsHit = Random.value < playerHit;
                            AddGameLog(target.CharacterName + "的捅人被克制");
                            yield return ExecuteActionDialog(attacker, target, attackerActionResult,
                                targetActionResult);
                            yield return WeaponActionHandle(attacker, target, targetAction, weaponIsHit);
                            if (!weaponIsHit || target.CurrentActionResult.IsForce)
                            {
                                yield return _delayWaitSecond;
                                float enemyHit = target.GetAttackHitRate();
                                var enemyAttackIsHit = Random.value < enemyHit;
                                yield return ExecuteActionDialog(target, attacker, targetActionResult,
                                    attackerActionResult);
                                yield return AttackActionHandle(target, attacker, attackerAction,
                                    enemyAttackIsHit);
                            }

                            break;
                        case CombatActionType.嘴砲: //嘴攻
                            // Weapon against talk: the throw resolves first. The target's talk
                            // lands only if the throw missed or the target's result is IsForce.
                            float weaponHitRate = attacker.GetWeaponHitRate();
                            bool isHit = Random.value < weaponHitRate;
                            AddGameLog(target.CharacterName + "的嘴攻被克制");
                            yield return ExecuteActionDialog(attacker, target, attackerActionResult,
                                targetActionResult);
                            yield return WeaponActionHandle(attacker, target, targetAction, isHit);
                            if (!isHit || target.CurrentActionResult.IsForce)
                            {
                                AddGameLog(attacker.CharacterName + "的暗器未命中");
                                yield return _delayWaitSecond;
                                yield return TalkActionHandle(target, attacker);
                            }

                            break;
                        // 備打
                        case CombatActionType.備揍:
                            // Weapon against 備揍: the blocker's dodge rate is rolled, and a
                            // successful dodge makes the throw a miss and shows the dodge popup.
                            float blockHitRate = target.GetBlockDodgeRate();
                            bool blockResult = Random.value < blockHitRate;
                            yield return WeaponActionHandle(attacker, target, targetAction, !blockResult);
                            if (blockResult)
                            {
                                DisplayBlockDodge(target);
                            }
                            break;
                        default:
                            // Weapon against any other action resolves on a plain hit roll, with
                            // an extra pause on a miss.
                            float playerHitRate = attacker.GetWeaponHitRate();
                            bool itemIsHit = Random.value < playerHitRate;
                            yield return ExecuteActionDialog(attacker, target, attackerActionResult,
                                targetActionResult);
                            yield return WeaponActionHandle(attacker, target, targetAction, itemIsHit);
                            if (!itemIsHit)
                            {
                                AddGameLog(attacker.CharacterName + "的暗器未命中");
                                yield return _delayWaitSecond;
                            }

                            break;
                    }

                    yield return ActionCost(attacker, attackerAction);
                    yield return ActionCost(target, targetAction);

                    break;
                case CombatActionType.絕招1:
                case CombatActionType.絕招2:
                case CombatActionType.絕招3:
                    switch (targetAction)
                    {
                        case CombatActionType.絕招1:
                        case CombatActionType.絕招2:
                        case CombatActionType.絕招3:
                            // Ultimate against ultimate: both sides roll the ordinary attack hit
                            // rate, and a clash happens only when both roll under their rates.
                            float ultimateAttackHitRate = attacker.GetAttackHitRate();
                            float ultimateTargetHitRate = target.GetAttackHitRate();
                            float ultimateAttackRandomHit = Random.value;
                            float ultimateTargetRandomHit = Random.value;
                            // 雙方都命中
                            if (ultimateAttackRandomHit < ultimateAttackHitRate &&
                                (ultimateTargetRandomHit < ultimateTargetHitRate))
                            {
                                // In a clash, both characters' clash animations and the delayed
                                // VFX run in parallel, and all three finish before internal power
                                // is compared.
                                Coroutine playComp =
                                    StartCoroutine(_playerAction.Character.UltimateComp());
                                Coroutine enemyComp = StartCoroutine(_enemyAction.Character.UltimateComp());
                                Coroutine playCompVFX = StartCoroutine(PlayUltimateCompVFX());
                                yield return playComp;
                                yield return enemyComp;
                                yield return playCompVFX;
                                var attackerIneral = attacker.GetUltimateInteral();
                                var targetIneral = target.GetUltimateInteral();
                                // Internal values within 0.1 of each other tie. For example, 3.05
                                // against 3.1 collapses both: each side pays half its cost and
                                // both get "D019".
                                if (Mathf.Abs(attackerIneral - targetIneral) <= 0.1f)
                                {
                                    // 相同內功
                                    string collapseAllText =
                                        _localizationManager.LocaleResolver.GetString("CombatInfo/collapseAll");
                                    DisplayMessage(collapseAllText, _messagePoint.position);
                                    AddGameLog("雙方內勁相等");
                                    yield return _delayWaitSecond;
                                    yield return ActionCost(attacker, attackerAction, 0.5f);
                                    yield return ActionCost(target, targetAction, 0.5f);
                                    yield return attacker.AddStateEffect("D019");
                                    yield return target.AddStateEffect("D019");
                                }
                                else if (attackerIneral < targetIneral)
                                {
                                    // B內功勝出
                                    AddGameLog(target.CharacterName + "的內勁勝出");
                                    // Target's internal power is higher, for example 3.0 against
                                    // 3.5. The attacker pays 20% of its cost, the target pays 80%,
                                    // and only the attacker gets "D019".
                                    string collapseText =
                                        _localizationManager.LocaleResolver.GetString("CombatInfo/collapse");
                                    DisplayMessage(collapseText, attacker);
                                    yield return ActionCost(attacker, attackerAction, 0.2f);
                                    yield return ActionCost(target, targetAction, 0.8f);
                                    yield return attacker.AddStateEffect("D019");
                                }
                                else
                                {
                                    // A內功勝出
                                    AddGameLog(attacker.CharacterName + "的內勁勝出");
                                    // Attacker's internal power is higher, the mirror of the case
                                    // above: the target pays 20% and gets "D019", and the attacker
                                    // pays 80%.
                                    string collapseText =
                                        _localizationManager.LocaleResolver.GetString("CombatInfo/collapse");
                                    DisplayMessage(collapseText, target);
                                    yield return ActionCost(target, targetAction, 0.2f);
                                    yield return ActionCost(attacker, attackerAction, 0.8f);
                                    yield return target.AddStateEffect("D019");
                                }
                            }
                            else
                            {
                                // 只有有命中
                                var attackIsHit = ultimateAttackRandomHit < ultimateAttackHitRate;
                                yield return UltimateActionHandle(attacker, target, attackerAction, targetAction,
                                    attackIsHit);
                                if (!attackIsHit)
                                {
                                    AddGameLog(attacker.CharacterName + "的絕招未命中");
                                    yield return _delayWaitSecond;
                                }

                                yield return ActionCost(attacker, attackerAction);
                                var targetIsHit = ultimateTargetRandomHit < ultimateTargetHitRate;
                                yield return UltimateActionHandle(target, attacker, targetAction, attackerAction,
                                    targetIsHit);
                                if (!targetIsHit)
                                {
                                    AddGameLog(target.CharacterName + "的絕招未命中");
                                    yield return _delayWaitSecond;
                                }

                                yield return ActionCost(target, targetAction);
                            }

                            break;
                        case CombatActionType.嘴砲: // 嘴攻
                            // Ultimate against talk: the target's talk lands first, and the
                            // target's talk-ultimate hit rate decides whether the attacker's
                            // ultimate lands. The attacker's AbsortTalkUltimateDamage is called
                            // before the ultimate resolves.
                            yield return TalkActionHandle(target, attacker);
                            float playerHitRate = target.GetTalkUltimateHitRate();
                            bool playerIsHit = Random.value < playerHitRate;
                            attacker.AbsortTalkUltimateDamage(target);
                            yield return UltimateActionHandle(attacker, target, attackerAction, targetAction,
                                playerIsHit);
                            yield return ActionCost(attacker, attackerAction);
                            yield return ActionCost(target, targetAction);
                            break;
                        default:
                            // An ultimate against any other action rolls the ordinary attack hit
                            // rate.
                            float attackHitRate = attacker.GetAttackHitRate();

                            bool ultimateAttackIsHit = Random.value < attackHitRate;
                            yield return UltimateActionHandle(attacker, target, attackerAction, targetAction,
                                ultimateAttackIsHit);
                            if (!ultimateAttackIsHit)
                            {
                                AddGameLog(attacker.CharacterName + "的絕招未命中");
                                yield return _delayWaitSecond;
                            }

                            yield return ActionCost(attacker, attackerAction);
                            yield return ActionCost(target, targetAction);
                            break;
                    }

                    break;
                case CombatActionType.備揍: // 備打
                    switch (targetAction)
                    {
                        case CombatActionType.捅人: //攻擊
                            // 備揍 against attack: the blocker rolls its parry rate and records the
                            // result in IsParry. A parry makes the incoming strike a miss.
                            float attackBlockParryRate = attacker.GetBlockParryRate();
                            bool attackParryResult = Random.value < attackBlockParryRate;
                            attacker.CurrentActionResult.IsParry = attackParryResult;
                            yield return AttackActionHandle(target, attacker, attackerAction, !attackParryResult);
                            if (attackParryResult)
                            {
                                DisplayBlockParry(attacker);
                            }

                            break;
                        case CombatActionType.暗器: //暗器
                            // 備揍 against weapon: the blocker rolls its dodge rate, and a dodge
                            // makes the throw a miss.
                            float blockHitRate = attacker.GetBlockDodgeRate();
                            bool blockResult = Random.value < blockHitRate;
                            yield return WeaponActionHandle(target, attacker, attackerAction, !blockResult);
                            if (blockResult)
                            {
                                DisplayBlockDodge(attacker);
                            }
                            break;
                        default:
                            // Against anything else, the other side's action resolves as a simple
                            // action, with the blocker as its target.
                            yield return SimpleActionHandle(target, attacker, targetActionResult,
                                attackerActionResult);
                            break;
                    }

                    yield return ActionCost(attacker, attackerAction);
                    yield return ActionCost(target, targetAction);
                    break;
            }
        }

        IEnumerator PlayUltimateCompVFX()
        {
            // The effect and sound fire 1.2 s into the clash, a delay that shrinks under speed-up
            // because WaitForSeconds follows the time scale.
            yield return new WaitForSeconds(1.2f);
            _ultimateCompVFX.Play();
            SoundManager.Instance.PlaySound(_ultimateCompSound_1.Key);
        }

        private IEnumerator ActionCost(CombatActionController controller, CombatActionType action, float rate = 1f)
        {
            // Dead controllers pay nothing. The cost is scaled and rounded. For example, a cost of
            // -15 at rate 0.2 gives -3, and at rate 1 stays -15. A result of 0 only yields one
            // frame.
            if (controller.IsDead) yield break;
            int actionCost = controller.GetActionCost(action);
            int finalCost = Mathf.RoundToInt(actionCost * rate);
            if (finalCost != 0)
            {
                yield return DisplayStamina(finalCost, controller);
                yield return controller.ModifyStamina(finalCost);
                AddGameLog(string.Format("{0}使用{1}，氣力{2}", controller.CharacterName, action,
                    GetValueString(finalCost)));
                yield return _delayWaitSecond;
                // Paying stamina, which means a negative cost, can also cost health when the stat
                // says so. For example, -20 with a rate of 0.25 removes 5 health.
                if (finalCost < 0)
                {
                    if (controller.Stat.ReduceHealthWhenCostStamina)
                    {
                        int reduceHealth =
                            Mathf.RoundToInt(finalCost * controller.Stat.ReduceHealthRateWhenCostStamina);
                        yield return DisplayHealth(reduceHealth, controller);
                        yield return controller.ModifyHealth(reduceHealth);
                    }
                }
            }
            else
            {
                yield return null;
            }
        }

        private IEnumerator TalkActionHandle(CombatActionController attacker, CombatActionController target)
        {
            // Nothing happens if either side is dead. Otherwise a talk always lands: IsHit is set
            // to true, and the talker's line and curse animation play in parallel.
            if (attacker.IsDead || target.IsDead) yield break;
            var attackerStat = attacker.Stat;
            var enemyStat = target.Stat;
            var damageResult = attacker.CurrentDamageResult;
            AddGameLog(string.Format("嘴攻基礎傷害: {0}", damageResult.BaseDamage));
            attacker.CurrentActionResult.IsHit = true;
            attacker.ActionInfo.Hover();
            var attackerText = attackerStat.GetTalkingDialog();
            Coroutine attackerDialog = StartCoroutine(attacker.Say(attackerText));
            Coroutine animationCoroutine = StartCoroutine(attacker.Character.Curse(1));
            yield return attackerDialog;
            yield return animationCoroutine;
            // An angered target gets state effect "B001". Its level is +1 when the target's
            // Disposition is at level 5 of GameStatUtils' 100-step, 5-level scale, -1 at level 1,
            // and 0 otherwise. A target that is not angered answers with its talk-attacked line
            // instead.
            if (target.IsAngry(attackerStat.Talking.FinalValue))
            {
                int talkingStatLevel = 0;
                var lvl = GameStatUtils.GetGameStatLevel(enemyStat.Disposition, 100, 5);
                if (lvl == 5) talkingStatLevel = 1;
                else if (lvl == 1) talkingStatLevel = -1;
                yield return target.AddStateEffect("B001", talkingStatLevel);
                var angryText = _localizationManager.LocaleResolver.GetString("CombatInfo/getAngry");
                DisplayMessage(angryText, target);
                AddGameLog(target.CharacterName + "因受到嘴攻而感到憤怒");
                yield return _delayWaitSecond;
            }
            else
            {
                var attackedText = enemyStat.GetTalkAttackedDialog();
                yield return target.Say(attackedText);
            }

            // Talk moves stamina from target to talker. For example, InitDamage 10 with
            // TalkDamageAddition 50 gives a rate of 0.5 and 15, so the talker gains 15 and the
            // target loses 15.
            int baseDamage = damageResult.InitDamage;
            float damageRate = attacker.Stat.TalkDamageAddition.FinalValue / 100f;
            int finalStamina = Mathf.RoundToInt(baseDamage * (1 + damageRate));
            int staminaDamage = finalStamina * -1;
            LogMessage(string.Format("{0} 嘴功傷害:{1} 加成率:{2} 結果:{3}", attacker.CharacterName, baseDamage,
                damageRate, finalStamina));
            yield return DisplayStamina(finalStamina, attacker);
            yield return DisplayStamina(staminaDamage, target);
            yield return attacker.ModifyStamina(finalStamina);
            yield return target.ModifyStamina(staminaDamage);
            AddGameLog(attacker.CharacterName + "的氣力 " + GetValueString(finalStamina));
            AddGameLog(target.CharacterName + "的氣力 " + GetValueString(staminaDamage));
            yield return _delayWaitSecond;
        }

        private IEnumerator AttackActionHandle(CombatActionController attacker, CombatActionController target,
            CombatActionType targetAction, bool isHit)
        {
            // Nothing happens if either side is dead. IsHit is recorded before the animation so
            // that later effects can read it.
            if (attacker.IsDead || target.IsDead) yield break;
            attacker.CurrentActionResult.IsHit = isHit;
            attacker.ActionInfo.Hover();
            var damageResult = attacker.CurrentDamageResult;
            AddGameLog(string.Format("基礎傷害: {0}", damageResult.BaseDamage));
            int dmg        = damageResult.InitDamage;
                // Damage is computed and split even on a miss. The isHit flag goes to the attack
                // animation along with the per-hit amounts. GetTotalDamage returns a positive
                // amount, and the negation turns it into a health change.
                int totalDamage = GetTotalDamage(attacker, target, targetAction, dmg, false) * -1;

                int[] damageArray = GetDamageArray(totalDamage, damageResult.DamageCount);
            attacker.SetCurrentTotalDamage(totalDamage);
            
            yield return attacker.Character.Attack(damageArray, isHit, damageResult.OverrideAnimation);
            yield return target.TriggerEffectAfterAttacked();
            AddGameLog(string.Format("{0}的血量 {1}", target.CharacterName, totalDamage));
            yield return _delayWaitSecond;
            // A hit by an attacker whose IsCoward is true adds an inner-thought line and state
            // effect "D005".
            if (isHit)
            {
                if (attacker.IsCoward())
                {
                    string key = "CombatTalking/Coward_001";
                    string m = _localizationManager.LocaleResolver.GetString(key);
                    yield return attacker.Think(m);
                    yield return attacker.AddStateEffect("D005");
                    AddGameLog(attacker.CharacterName + " 這刀好像捅太深了，有點心慌。");
                }
            }


            // The target's stamina change from being attacked depends on its own action, and it is
            // applied whether or not the strike hit.
            int restoreStamina = target.GetAttackResotreStaminaLevel(targetAction);
            yield return DisplayStamina(restoreStamina, target);
            yield return target.ModifyStamina(restoreStamina);
            AddGameLog(target.CharacterName + "被捅了，氣力" + GetValueString(restoreStamina));
            yield return _delayWaitSecond;
        }

        private IEnumerator WeaponActionHandle(CombatActionController attacker, CombatActionController target,
            CombatActionType
                targetAction, bool isHit)
        {
            // Same opening as AttackActionHandle: no action if either side is dead, IsHit set,
            // action info hovered and damage computed even on a miss.
            if (attacker.IsDead || target.IsDead) yield break;
            var attackerStat = attacker.Stat;
            var targetStat = target.Stat;
            attacker.CurrentActionResult.IsHit = isHit;
            attacker.ActionInfo.Hover();
            var damageResult = attacker.CurrentDamageResult;
            AddGameLog(string.Format("基礎傷害: {0}", damageResult.BaseDamage));
            var initDamage = damageResult.InitDamage;
            int totalDamage = GetTotalDamage(attacker, target, targetAction, initDamage, false) * -1;
            attacker.SetCurrentTotalDamage(totalDamage);
            // Unlike an attack, the weapon animation receives the whole total as one value rather
            // than a split array.
            yield return attacker.Character.Weapon(totalDamage, isHit, damageResult.OverrideAnimation);
            yield return target.TriggerEffectAfterAttacked();
            AddGameLog(string.Format("{0}的血量 {1}", target.CharacterName, totalDamage));
            yield return _delayWaitSecond;
            if (isHit)
            {
                // Poison and paralysis build-up apply only when a hit deals damage. totalDamage is
                // negated, so a value below 0 means at least 1 damage; a hit for 0 adds nothing,
                // and a stat value of 0 skips that build-up.
                if (totalDamage < 0)
                {
                    int poison = attackerStat.WeaponPoisonValue.FinalValue;
                    int paralyzed = attackerStat.WeaponParalyzedValue.FinalValue;

                    if (poison > 0)
                    {
                        yield return target.ModifyPoisonValue(poison);
                        AddGameLog(target.CharacterName + "中毒累積值" + GetValueString(poison));
                    }

                    if (paralyzed > 0)
                    {
                        yield return target.ModifyParalyzedValue(paralyzed);
                        AddGameLog(target.CharacterName + "麻痺累積值" + GetValueString(paralyzed));
                    }

                    yield return target.AddWeaponBuff();
                    yield return _delayWaitSecond;
                }
            }

            // As with attacks, the target's stamina change from the throw depends on its own
            // action and is applied whether the throw hit or not.
            int restoreStamina = target.GetWeaponRestoreStamina(targetAction);
            yield return DisplayStamina(restoreStamina, target);
            yield return target.ModifyStamina(restoreStamina);
            AddGameLog(target.CharacterName + "被擊中，氣力" + GetValueString(restoreStamina));
            yield return _delayWaitSecond;
        }

        private IEnumerator UltimateActionHandle(CombatActionController attacker, CombatActionController target,
            CombatActionType attackerAction,
            CombatActionType targetAction, bool isHit)
        {
            // Same damage path as an attack, split over DamageCount, but the target gets no
            // stamina change here. Costs come from the callers' ActionCost.
            if (attacker.IsDead || target.IsDead) yield break;
            var attackerStat = attacker.Stat;
            var targetStat = target.Stat;
            attacker.CurrentActionResult.IsHit = isHit;
            attacker.ActionInfo.Hover();
            var damageResult = attacker.CurrentDamageResult;
            var initDamage = damageResult.InitDamage;
            int totalDamage = GetTotalDamage(attacker, target, targetAction, initDamage, false) * -1;
            attacker.SetCurrentTotalDamage(totalDamage);
            
            int[] damageArray = GetDamageArray(totalDamage, damageResult.DamageCount);
            yield return attacker.Character.Ultimate(damageArray, isHit,
                damageResult.OverrideAnimation);
            yield return target.TriggerEffectAfterAttacked();
            AddGameLog(string.Format("基礎傷害: {0}", damageResult.BaseDamage));
            AddGameLog(string.Format("{0}的血量{1}", target.CharacterName, totalDamage));
            yield return _delayWaitSecond;
        }

        private int[] GetDamageArray(int totalDamage, int count)
        {
            var list = new List<int>();
            // The total is split evenly with rounding, so the pieces may not add up to it. For
            // example, -25 over 3 hits gives -8.33, rounded to -8 each, or -24 in all. A count of
            // 0 gives an empty array.
            int unit = Mathf.RoundToInt(totalDamage / (float)count);
            for (int i = 0; i < count; i++)
            {
                list.Add(unit);
            }

            int[] result = list.ToArray();

            LogMessage("傷害陣列：" + string.Join(",", result));
            return result;
        }

        private string GetValueString(int value)
        {
            // Negative values keep their own minus sign, and zero and positive values get a plus.
            // For example, -5 gives "-5", 0 gives "+0" and 7 gives "+7".
            if (value < 0)
            {
                return value.ToString();
            }

            return "+" + value.ToString();
        }

        private int GetTotalDamage(CombatActionController attacker, CombatActionController attacked,
            CombatActionType attackedAction, int initDamage, bool ignoreDamageAbsorb)
        {
            LogMessage("Start");
            float weightRatio = attacker.Stat.AttackDamageBuffWeight;
            float debuff = attacker.Stat.AttackDamageDebuffMultiplier;
            float attackedAbsorb = attacked.Stat.DamageAbsorb;
            float attackedAdd = attacked.Stat.DamagedAdditionRate;
            float attackerBuff = attacker.GetLevelDamageMultiplier();
            int dice = attacker.GetLevelDice();
            var result = DiceUtils.GetDiceResult(dice, 6);

            // Damage is initDamage times (1 + buff weight) times debuff times level multiplier,
            // plus a GetDiceResult roll of the level dice count with 6 as the second argument. For
            // example, 10 × 1.2 × 1 × 1.5 = 18, plus a roll of 4, gives 22.
            float damageTotal = (float)initDamage * (1 + weightRatio) * debuff * attackerBuff + result.Result;
            LogMessage(string.Format("初始傷害: {0}, 傷害BUFF: {1}, 傷害DEBUFF: {2}, 境界傷害加成: {3}, 境界骰子數: {4}",
                initDamage, weightRatio, debuff, attackerBuff, dice));
            LogMessage(string.Format("加成傷害結果: {0}", damageTotal));
            if (!ignoreDamageAbsorb)
            {
                float attackedDamageBuff = attacked.GetLevelDamageAbsorb();
                // The target's absorb, its extra-damage rate and its level absorb multiply in.
                // Continuing the example, absorb 0.25, add 0 and level 1 give 22 × 0.75 = 16.5. A
                // 備揍 target then multiplies by its block rate, so 0.5 gives 8.25.
                damageTotal *= (1 - attackedAbsorb) * (1 + attackedAdd) * attackedDamageBuff;
                LogMessage(string.Format("角色傷害減免: {0}, 角色傷害加成: {1}, 境界傷害減免: {2}", attackedAbsorb,
                    attackedAdd,
                    attackedDamageBuff));
                LogMessage(string.Format("減免傷害結果: {0}", damageTotal));

                if (attackedAction == CombatActionType.備揍) // 備打
                {
                    float blockAbsorbRate = attacked.GetBlockAbsorbRate();
                    damageTotal *= blockAbsorbRate;
                    LogMessage(string.Format("備揍傷害減免: {0}", blockAbsorbRate));
                    LogMessage(string.Format("備揍減免傷害結果: {0}", damageTotal));
                }
            }

            int result2 = Mathf.RoundToInt(damageTotal);
            // The result is rounded and raised to 0 if negative, so callers always receive a
            // non-negative amount. In the example, 8.25 becomes 8.
            result2 = Mathf.Clamp(result2, 0, result2);
            LogMessage(string.Format("最終傷害: {0}",
                damageTotal));
            LogMessage(string.Format("最終傷害結果: {0}", result2));
            LogMessage("End");
            return result2;
        }

        private float GetEnemyIntension()
        {
            // Intention is a third of the player's stat total plus half the gap to the enemy's,
            // floored at 0. For example, 1.0 against 0.6 gives 0.33 + 0.2 = 0.53, and 1.0 against
            // 2.0 gives 0.33 - 0.5, which is raised to 0.
            float playerTotal = _playerAction.Stat.GetStatTotalRate();
            float enemyTotal = _enemyAction.Stat.GetStatTotalRate();
            float min = Mathf.Max(playerTotal * 0.33f, 0);
            float sub = (playerTotal - enemyTotal) * 0.5f;

            float intension = min + sub;
            intension = Mathf.Max(0, intension);
            Debug.Log($"Enemy intension: {intension}");
            return intension;
        }

        public IEnumerator ShowDiceResult(CombatActionController combatAction)
        {
            var damageResult = combatAction.CurrentDamageResult;

            // When the controller has a damage result, its dice rolls are logged, for example "3+5
            // = 8". The controller's own dice display runs either way.
            if (damageResult != null)
            {
                var dice = damageResult.Dice;
                AddGameLog($"骰子總數: {string.Join("+", dice.ResultList.ToArray())} = {dice.Result}");
            }

            yield return combatAction.ShowDiceResult();
        }

        void LogMessage(string message)
        {
            // Writes to the Unity console only when _debug is set, prefixed with the class name.
            if (!_debug) return;
            Debug.Log("[CombatManager]" + message);
        }

        public void AddGameLog(string log)
        {
            // Every game log line goes to the combat UI's log through CombatUIManager.Instance,
            // whatever _debug says.
            CombatUIManager.Instance.AddLog(log);
        }

        private bool GetNextInput()
        {
            return _triggerNextInput;
        }

        public void OnPanelOpen()
        {
            // Opening a panel pauses time, and closing it returns to the current speed. The
            // inner-panel pair below only toggles hotkeys and leaves time alone.
            Time.timeScale = 0;
        }

        public void OnPanelClose()
        {
            Time.timeScale = _currentSpeedTime;
        }

        public void OnInnerPanelOpen()
        {
            EnableHotKey = false;
        }

        public void OnInnerPanelClose()
        {
            EnableHotKey = true;
        }

        public void EnableSpeedTime(bool active)
        {
            // Switches between _speedTime and normal speed, and applies the choice at once. If a
            // panel has paused time, this call unpauses it.
            if (active)
            {
                _currentSpeedTime = _speedTime;
            }
            else
            {
                _currentSpeedTime = 1;
            }

            Time.timeScale = _currentSpeedTime;
        }
    }
}

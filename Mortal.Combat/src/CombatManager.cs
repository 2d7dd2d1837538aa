/*
 * Runs a two-sided, turn-based duel in one Unity scene. It loads the level asset keyed by the
 * current scene and turns the player's game stats into combat stats. It then loops rounds until
 * one side dies. Each round flows from StartRound (upkeep, the enemy's choice, the action menu) to
 * Action from the UI, then StartAction and ActionRoundHandle. ActionRoundHandle dispatches to
 * SimpleActionHandle or CompareActionHandle, which end in the talk, attack, weapon and ultimate
 * handlers. The two CombatActionController fields are the shared state every step reads and
 * changes, and dialog steps pause on WaitNextInput until a click or submit arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LegendOfMortalAccessibilityMod;
using Mortal.Core;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using LocalizationManager = Mortal.Core.LocalizationManager;
using SaveSystem = Mortal.Core.SaveSystem;
using SceneController = Mortal.Core.SceneController;
using SoundData = Mortal.Core.SoundData;

namespace Mortal.Combat
{
    /// <summary>
    /// Scene singleton. Awake publishes this component as Instance and OnDisable clears it, so
    /// other combat code that reaches CombatManager.Instance only works while this component is
    /// enabled. Round flow is built entirely from coroutines that yield one another, so most public
    /// IEnumerator methods here are meant to be yielded from a running coroutine, not just called.
    /// </summary>
    public class CombatManager : MonoBehaviour
    {
        /// <summary>
        /// Mission flag key that Start resets to state 0 before every duel, through
        /// ResetCombatResultFlag.
        /// </summary>
        private const string CombatResultFlagName = "C00000";

        /// <summary>
        /// Time scale used by EnableSpeedTime(true). EnableSpeedTime(false) uses 1 instead, and
        /// every later time-scale restore reads the chosen value from _currentSpeedTime.
        /// </summary>
        [SerializeField]
        [Label("加速時間")]
        private float _speedTime = 2f;

        /// <summary>
        /// Looked up in LoadCombatLevelAsset with the key "CL_" plus the current scene key.
        /// OnDisable clears the reference.
        /// </summary>
        [SerializeField]
        private CombatLevelConfig _levelConfig;

        /// <summary>
        /// Round counter. Start resets it, InitCombatRound advances it once before the first round,
        /// and StartAction advances it after each round that ends with both sides alive.
        /// CurrentRounds exposes its value.
        /// </summary>
        [SerializeField]
        private CombatRound _round;

        [Header("控制器物件參考")]
        [SerializeField]
        [Label("玩家")]
        private CombatActionController _playerAction;

        [SerializeField]
        [Label("敵人")]
        private CombatActionController _enemyAction;

        /// <summary>
        /// CreateVFX instantiates this prefab once per distinct effect prefab name, and the
        /// CallbackParticleSystemPool on the copy becomes that effect's pool.
        /// </summary>
        [SerializeField]
        [Label("粒子特效物件池 Prefab")]
        private GameObject _particleSystemPoolPrefab;

        /// <summary>
        /// This renderer and _backImage both receive the level's BackImage when the level sets one;
        /// otherwise both keep what the scene holds.
        /// </summary>
        [SerializeField]
        [Label("背景圖")]
        private SpriteRenderer _backSprite;

        [SerializeField]
        [Label("背景圖")]
        private Image _backImage;

        /// <summary>
        /// PlayUltimateCompVFX plays this effect, together with _ultimateCompSound_1, when both
        /// sides' ultimates hit in the same round.
        /// </summary>
        [SerializeField]
        [Label("比拚特效")]
        private ParticleSystem _ultimateCompVFX;

        [SerializeField]
        [Label("比拚撞擊音效")]
        private SoundData _ultimateCompSound_1;

        /// <summary>
        /// Music started once the enemy is found dead, before the five-second wait and
        /// GameOver(true).
        /// </summary>
        [SerializeField]
        private MusicData _victoryMusicData;

        /// <summary>
        /// ShowCharacterPanel shows and hides this panel, and it also sets the time scale to 0
        /// while the panel is visible.
        /// </summary>
        [Header("介面")]
        [SerializeField]
        [Label("人物數值")]
        private CanvasGroup _characterStatusPanel;

        /// <summary>
        /// Narrative shows this mask; the two Think methods use _dialogBlackMask instead.
        /// </summary>
        [SerializeField]
        [Label("旁白壓暗遮罩")]
        private CanvasGroup _blackMask;

        [SerializeField]
        [Label("對話壓暗遮罩")]
        private CanvasGroup _dialogBlackMask;

        [SerializeField]
        [Label("我方對話框")]
        private CombatDialogUI _friendDialog;

        [SerializeField]
        [Label("敵方方對話框")]
        private CombatDialogUI _enemyDialog;

        [SerializeField]
        [Label("旁白文字")]
        private CombatDialogUI _narrative;

        /// <summary>
        /// Anchor for the message shown when both ultimates tie. DisplayMessage offsets it by a
        /// random amount up to 2 units.
        /// </summary>
        [SerializeField]
        [Label("訊息產生點")]
        private Transform _messagePoint;

        [SerializeField]
        [Label("介面管理器")]
        private CombatUIManager _uiManager;

        /// <summary>
        /// Each CombatDisplaySetting gives the Size and Color of one kind of floating popup. Sizes
        /// for popups that name a target pass through GetTextSize, which doubles them for a
        /// character at the right position.
        /// </summary>
        [Header("數值顯示設定")]
        [SerializeField]
        [Label("-HP顯示")]
        private CombatDisplaySetting _reduceHpDisplay;

        [SerializeField]
        [Label("-MP顯示")]
        private CombatDisplaySetting _reduceMpDisplay;

        [SerializeField]
        [Label("+HP顯示")]
        private CombatDisplaySetting _addHpDisplay;

        [SerializeField]
        [Label("+MP顯示")]
        private CombatDisplaySetting _addMpDisplay;

        [SerializeField]
        [Label("未命中")]
        private CombatDisplaySetting _missDisplay;

        [SerializeField]
        [Label("毫髮無傷")]
        private CombatDisplaySetting _noDamageDisplay;

        [SerializeField]
        [Label("中毒傷害")]
        private CombatDisplaySetting _poisonDisplay;

        [SerializeField]
        [Label("訊息")]
        private CombatDisplaySetting _messageDisplay;

        /// <summary>
        /// SetPlayerStat collapses each of these arrays to one int with GetStatCollectionSummary.
        /// The poison and paralysis arrays go to the player controller's addition properties, and
        /// the others go into the player's stat data.
        /// </summary>
        [Header("數值")]
        [SerializeField]
        [Label("血量")]
        private StatConvertCollectionData[] _playerTotalHealth;

        [SerializeField]
        [Label("攻擊加成")]
        private StatConvertCollectionData[] _playerAttackDamageAddition;

        [SerializeField]
        [Label("攻擊加成骰子")]
        private StatConvertCollectionData[] _playerAttackDiceAddition;

        [SerializeField]
        [Label("暗器加成")]
        private StatConvertCollectionData[] _playerWeaponDamageAddition;

        [SerializeField]
        [Label("暗器加成骰子")]
        private StatConvertCollectionData[] _playerWeaponDiceAddition;

        [SerializeField]
        [Label("暗器命中補正")]
        private StatConvertCollectionData[] _playerWeaponHitAddition;

        [SerializeField]
        [Label("絕招傷害補正")]
        private StatConvertCollectionData[] _playerUltimateDamageRate;

        [SerializeField]
        [Label("毒素累積值加成")]
        private StatConvertCollectionData[] _playerPosionAddition;

        [SerializeField]
        [Label("麻痺累積值加成")]
        private StatConvertCollectionData[] _playerParalyzedAddition;

        [SerializeField]
        [Label("防禦加成")]
        private StatConvertCollectionData[] _playerDefenceAddition;

        /// <summary>
        /// Source for GetStateEffect. Other combat code can also reach it through EffectDatabase.
        /// </summary>
        [Header("狀態")]
        [SerializeField]
        [Label("狀態資料庫")]
        private CombatStateEffectDatabase _effectDatabase;

        /// <summary>
        /// Level asset in use. LoadCombatLevelAsset replaces it when the keyed asset is found;
        /// otherwise the serialized value stays and InitCombatRound still reads its Events.
        /// </summary>
        [SerializeField]
        private CombatLevel _combatLevel;

        /// <summary>
        /// Shared zero-length wait, yielded between steps as a pacing point. Reusing one instance
        /// avoids allocating a new wait at each step.
        /// </summary>
        WaitForSeconds _delayWaitSecond = new WaitForSeconds(0);

        /// <summary>
        /// Particle pools keyed by prefab name. Two different prefabs with the same name therefore
        /// share one pool, set up with whichever prefab was seen first.
        /// </summary>
        Dictionary<string, CallbackParticleSystemPool> _dicParticleSystemPools = new Dictionary<string, CallbackParticleSystemPool>();

        /// <summary>
        /// Source of the "UI/Click" and "UI/Submit" actions that Awake looks up.
        /// </summary>
        [SerializeField]
        private InputActionAsset _inputActionAsset;


        /// <summary>
        /// F11 toggles this in Update. Only the health and stamina popups check it; miss, parry,
        /// dodge, poison and message popups still appear when it is false.
        /// </summary>
        public bool _displayUI = true;

        [SerializeField]
        private bool _debug;

        /// <summary>
        /// Both this action and _submitAction fire NextInputAction while the component is enabled.
        /// </summary>
        private InputAction _clickAction;

        private InputAction _submitAction;

        /// <summary>
        /// Set by NextInputAction and cleared by WaitNextInput before and after each wait, so one
        /// press releases at most one pending dialog.
        /// </summary>
        private bool _triggerNextInput;

        /// <summary>
        /// Time scale the scene returns to after a pause. EnableSpeedTime sets it to 1 or
        /// _speedTime, and ShowCharacterPanel and OnPanelClose restore it.
        /// </summary>
        private float _currentSpeedTime = 1f;

        private LocalizationManager _localizationManager;

        /// <summary>
        /// Enemy's choice for the current round. StartRound fills it from GetEnemyAction before the
        /// player picks, and StartAction may replace it with a reaction to the player's action
        /// before ActionRoundHandle reads it.
        /// </summary>
        CombatActionResult _enemyActionResult;

        public static CombatManager Instance { get; private set; }

        public CombatActionController PlayerAction => _playerAction;

        public CombatActionController EnemyAction => _enemyAction;

        public int CurrentRounds => _round.Value;

        public CombatStateEffectDatabase EffectDatabase => _effectDatabase;

        public CombatLevel CombatLevel => _combatLevel;

        public CombatUIManager UIManager => _uiManager;

        /// <summary>
        /// Cleared during loading, scene transitions and while an inner panel is open. Set again
        /// once the first round's menu is up and when an inner panel closes.
        /// </summary>
        public bool EnableHotKey { get; set; }

        /// <summary>
        /// Instance is assigned before anything else so that code running during setup can use it.
        /// The input actions must be found here, because OnEnable subscribes to them and runs right
        /// after Awake. EnableSpeedTime(false) starts every duel at normal speed.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            _clickAction = _inputActionAsset.FindAction("UI/Click");
            _submitAction = _inputActionAsset.FindAction("UI/Submit");
            _localizationManager = LocalizationManager.Instance;
            EnableSpeedTime(false);
        }

        /// <summary>
        /// Click and submit both map to the same handler, so either one advances a waiting dialog.
        /// </summary>
        private void OnEnable()
        {
            _clickAction.performed += NextInputAction;
            _submitAction.performed += NextInputAction;
        }

        /// <summary>
        /// Unsubscribes the same handler that OnEnable added, then clears the level config and the
        /// singleton.
        /// </summary>
        private void OnDisable()
        {
            _clickAction.performed -= NextInputAction;
            _submitAction.performed -= NextInputAction;
            _levelConfig = null;
            Instance = null;
        }

        /// <summary>
        /// Setup order matters. The story script is recorded and battle data auto-saved before
        /// anything changes, the result flag is cleared, and the stat panel is hidden, which also
        /// sets the time scale to _currentSpeedTime. Both stats are reset before the level asset is
        /// loaded. LoadCombatLevelAsset starts InitCombatRound as its own coroutine and does not
        /// wait for it, so the round reset below runs once loading returns. The first NextRound in
        /// InitCombatRound only comes after it has waited on SceneController.UnloadLoading.
        /// </summary>
        private IEnumerator Start()
        {
            var playerStatData = PlayerStatManagerData.Instance;
            var script = playerStatData.CurrentStoryScript;
            playerStatData.SetStartScript(script);
            SaveSystem.Instance.AutoSaveBattleData();
            ResetCombatResultFlag();
            EnableHotKey = false;
            ShowCharacterPanel(false);
            _uiManager.HideAction();
            _enemyAction.Stat.ResetData();
            _playerAction.Stat.ResetData();
            yield return LoadCombatLevelAsset();
            _round.Reset();
        }

        /// <summary>
        /// Reads the keyboard directly instead of going through the input asset. Keyboard.current
        /// is assumed to exist here.
        /// </summary>
        private void Update()
        {
            if (Keyboard.current.f11Key.wasPressedThisFrame)
            {
                _displayUI = !_displayUI;
            }
        }

        /// <summary>
        /// Only raises the flag; WaitNextInput polls it through GetNextInput.
        /// </summary>
        private void NextInputAction(InputAction.CallbackContext obj)
        {
            _triggerNextInput = true;
        }

        /// <summary>
        /// If the flag is missing, logs an error and leaves things as they are, so the duel still
        /// starts.
        /// </summary>
        private void ResetCombatResultFlag()
        {
            var flag = MissionManagerData.Instance.GetFlag(CombatResultFlagName);
            if (flag == null)
            {
                Debug.LogError("找不到決鬥成敗旗標 C00000");
                return;
            }

            flag.State = 0;
        }

        /// <summary>
        /// Maps the side enum to its controller. Any value other than the two sides returns null.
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

        /// <summary>
        /// Showing the panel also freezes time by setting the time scale to 0, which stalls every
        /// WaitForSeconds in running coroutines. Hiding it restores _currentSpeedTime rather than
        /// 1, so speed-up survives opening the panel.
        /// </summary>
        public void ShowCharacterPanel(bool show)
        {
            _characterStatusPanel.alpha = show ? 1 : 0;
            _characterStatusPanel.blocksRaycasts = show;
            _characterStatusPanel.interactable = show;
            Time.timeScale = show ? 0 : _currentSpeedTime;
        }

        /// <summary>
        /// Looks the effect up by key and returns what Init gives back for the given object. An
        /// unknown key logs an error and returns null, so callers must check for null.
        /// </summary>
        public CombatStateEffect GetStateEffect(string name, GameObject obj)
        {
            var state = _effectDatabase.GetByKey(name);
            if (state == null)
            {
                Debug.LogError("Combat State Effect not found. " + name);
                return null;
            }

            return state.Init(obj);
        }

        public string GetLocalizeString(string key)
        {
            return _localizationManager.LocaleResolver.GetString(key);
        }

        /// <summary>
        /// Notifies the accessibility layer first, then shows a pooled popup. It reuses the
        /// "CombatInfo/displayHp" format with the signed value, in the poison colour and size.
        /// </summary>
        public void DisplayPoison(int value, CombatActionController target)
        {
            AccessibilityRuntime.NotifyCombatDisplayPoison(value, target);
            var display = GenericObjectPool<CombatDisplayValue>.Instance.Get();
            var message = string.Format(_localizationManager.LocaleResolver.GetString("CombatInfo/displayHp"), GetValueString(value));
            display.Setup(target.TextPointTransform.position, message, GetTextSize(target, _poisonDisplay.Size), _poisonDisplay.Color);
        }

        /// <summary>
        /// Miss, parry and dodge popups all sit at the target's text point, without the random
        /// offset that health and stamina popups get.
        /// </summary>
        public void DisplayMiss(CombatActionController target)
        {
            AccessibilityRuntime.NotifyCombatDisplayMiss(target);
            var display = GenericObjectPool<CombatDisplayValue>.Instance.Get();
            var message = _localizationManager.LocaleResolver.GetString("CombatInfo/miss");
            display.Setup(target.TextPointTransform.position, message, GetTextSize(target, _missDisplay.Size), _missDisplay.Color);
        }

        public void DisplayBlockParry(CombatActionController target)
        {
            AccessibilityRuntime.NotifyCombatDisplayParry(target);
            var display = GenericObjectPool<CombatDisplayValue>.Instance.Get();
            var message = _localizationManager.LocaleResolver.GetString("CombatInfo/parrySuccess");
            display.Setup(target.TextPointTransform.position, message, GetTextSize(target, _messageDisplay.Size), _messageDisplay.Color);
        }

        public void DisplayBlockDodge(CombatActionController target)
        {
            AccessibilityRuntime.NotifyCombatDisplayDodge(target);
            var display = GenericObjectPool<CombatDisplayValue>.Instance.Get();
            var message = _localizationManager.LocaleResolver.GetString("CombatInfo/dodgeSuccess");
            display.Setup(target.TextPointTransform.position, message, GetTextSize(target, _messageDisplay.Size), _messageDisplay.Color);
        }

        /// <summary>
        /// Shows the popup at a randomly offset world position, with the unscaled message size,
        /// since there is no target to take a right-side size from.
        /// </summary>
        public void DisplayMessage(string message, Vector3 position)
        {
            AccessibilityRuntime.NotifyCombatDisplayMessage(message);
            var display = GenericObjectPool<CombatDisplayValue>.Instance.Get();
            var randomPosition = GetRandomPosition(position);
            display.Setup(randomPosition, message, _messageDisplay.Size, _messageDisplay.Color);
        }

        /// <summary>
        /// Target-anchored overload. It places the popup on the target's text point and scales the
        /// size through GetTextSize.
        /// </summary>
        public void DisplayMessage(string message, CombatActionController target)
        {
            AccessibilityRuntime.NotifyCombatTargetMessage(message, target);
            var display = GenericObjectPool<CombatDisplayValue>.Instance.Get();
            display.Setup(target.TextPointTransform.position, message, GetTextSize(target, _messageDisplay.Size), _messageDisplay.Color);
        }

        /// <summary>
        /// Example: a base size of 3 becomes 6 when target.Character.RightPosition is true, and
        /// stays 3 otherwise.
        /// </summary>
        private float GetTextSize(CombatActionController target, float size)
        {
            var textSize = size;
            if (target.Character.RightPosition)
            {
                textSize *= 2f;
            }

            return textSize;
        }

        /// <summary>
        /// Not an iterator, so the accessibility notice goes out as soon as this is called. The
        /// visual popup in ShowHealthValue only runs once the returned enumerator is yielded.
        /// </summary>
        public IEnumerator DisplayHealth(int health, CombatActionController target)
        {
            AccessibilityRuntime.NotifyCombatDisplayHealth(health, target);
            return ShowHealthValue(health, target);
        }

        /// <summary>
        /// Chooses the style by sign: positive uses the +HP style, negative the -HP style, and zero
        /// replaces the text with the "CombatInfo/noDamage" string. It stops before taking a pool
        /// object when _displayUI is false.
        /// </summary>
        private IEnumerator ShowHealthValue(int health, CombatActionController target)
        {
            if (_displayUI == false) yield break;
            var display = GenericObjectPool<CombatDisplayValue>.Instance.Get();
            var message = string.Format(_localizationManager.LocaleResolver.GetString("CombatInfo/displayHp"), GetValueString(health));
            var randomPosition = GetRandomPosition(target.TextPointTransform.position);
            if (health > 0)
            {
                display.Setup(randomPosition, message, GetTextSize(target, _addHpDisplay.Size), _addHpDisplay.Color);
            }
            else if (health < 0)
            {
                display.Setup(randomPosition, message, GetTextSize(target, _reduceHpDisplay.Size), _reduceHpDisplay.Color);
            }
            else
            {
                var message2 = _localizationManager.LocaleResolver.GetString("CombatInfo/noDamage");
                display.Setup(randomPosition, message2, GetTextSize(target, _noDamageDisplay.Size), _noDamageDisplay.Color);
            }

            yield return null;
        }

        /// <summary>
        /// Like DisplayHealth, the accessibility notice is sent immediately, even for a zero or a
        /// dead target that ShowStaminaValue will skip.
        /// </summary>
        public IEnumerator DisplayStamina(int stamina, CombatActionController target)
        {
            AccessibilityRuntime.NotifyCombatDisplayStamina(stamina, target);
            return ShowStaminaValue(stamina, target);
        }

        /// <summary>
        /// Returns without a popup when UI display is off or the target is dead. A positive value
        /// uses the +MP style and a negative one the -MP style. A zero change takes a display from
        /// the pool but gives it no Setup.
        /// </summary>
        private IEnumerator ShowStaminaValue(int stamina, CombatActionController target)
        {
            if (_displayUI == false) yield break;
            if (target.IsDead) yield break;
            var display = GenericObjectPool<CombatDisplayValue>.Instance.Get();
            var message = string.Format(_localizationManager.LocaleResolver.GetString("CombatInfo/displayMp"), GetValueString(stamina));
            var randomPosition = GetRandomPosition(target.TextPointTransform.position);
            if (stamina > 0)
            {
                display.Setup(randomPosition, message, GetTextSize(target, _addMpDisplay.Size), _addMpDisplay.Color);
            }
            else if (stamina < 0)
            {
                display.Setup(randomPosition, message, GetTextSize(target, _reduceMpDisplay.Size), _reduceMpDisplay.Color);
            }

            yield return null;
        }

        /// <summary>
        /// insideUnitCircle times 2 gives an offset of up to 2 units in x and y; z keeps its value.
        /// </summary>
        private Vector3 GetRandomPosition(Vector3 position)
        {
            var xOffset = UnityEngine.Random.insideUnitCircle * 2;
            position.x += xOffset.x;
            position.y += xOffset.y;
            return position;
        }

        /// <summary>
        /// The level is found by prefixing the current scene key with "CL_". If nothing matches,
        /// combat still begins through InitCombatRound with the serialized _combatLevel, and all
        /// controller, UI and music setup below is skipped.
        /// </summary>
        private IEnumerator LoadCombatLevelAsset()
        {
            var currentSceneKey = PlayerStatManagerData.Instance.CurrentSceneKey;
            var combatKey = "CL_" + currentSceneKey;
            var combatLevel = _levelConfig.Get(combatKey);
            if (combatLevel == null)
            {
                LogMessage("找不到資源 " + combatKey);
                StartCoroutine(InitCombatRound());
                yield break;
            }

            _combatLevel = combatLevel;
            // The enemy's stat must be set before its ResetData, and SetPlayerStat must run before
            // the player's ResetData, so both resets start from the new values.
            _enemyAction.SetStat(_combatLevel.EnemyStat);
            _enemyAction.Stat.SetTalkingDialog(_combatLevel.EnemyTalking);
            _playerAction.Stat.SetTalkingDialog(_combatLevel.PlayerTalking);
            _enemyAction.Stat.ResetData();
            SetPlayerStat();
            _playerAction.Stat.ResetData();
            // Each controller is linked to the other before UI and character setup, which take
            // both sides.
            _playerAction.Setup(_enemyAction);
            _enemyAction.Setup(_playerAction);
            // Both status UIs are built in parallel; see SetStatusUI.
            yield return SetStatusUI();
            _playerAction.Character.Setup(_playerAction, _enemyAction, _playerAction.Stat.Data);
            _enemyAction.Character.Setup(_enemyAction, _playerAction, _enemyAction.Stat.Data);
            // Only the enemy character loads extra data here; the player character needs only
            // Setup.
            yield return _enemyAction.Character.SetData();
            // The level's talking event is reset so that its state from a previous use of the
            // asset does not carry over.
            if (_combatLevel.TalkingEvent != null)
            {
                _combatLevel.TalkingEvent.Reset();
            }

            if (_combatLevel.BackImage != null)
            {
                _backSprite.sprite = _combatLevel.BackImage;
                _backImage.sprite = _combatLevel.BackImage;
            }
            SoundManager.Instance.PlayMusic(_combatLevel.MusicData.Key);
            // Started as an independent coroutine, so the caller's coroutine goes on without
            // waiting for the first round.
            StartCoroutine(InitCombatRound());
        }

        /// <summary>
        /// Starts both coroutines before yielding either, so the two setups overlap and this ends
        /// when the slower one does.
        /// </summary>
        private IEnumerator SetStatusUI()
        {
            var player = StartCoroutine(_playerAction.SetupStatusUI());
            var enemy = StartCoroutine(_enemyAction.SetupStatusUI());
            yield return player;
            yield return enemy;
        }

        /// <summary>
        /// Converts the player's persistent game stats into the combat stat record, then hands it
        /// back with SetStat. Health is the sum of the health conversion table, and full health
        /// starts at that maximum.
        /// </summary>
        private void SetPlayerStat()
        {
            var statData = PlayerStatManagerData.Instance;
            var stat = _playerAction.Stat.Data;
            int total = GetStatCollectionSummary(_playerTotalHealth);
            stat.MaxHealth = total;
            stat.DefaultHealth = stat.MaxHealth;
            // Max stamina is 50 plus a tenth of the total martial points, clamped to the range 50
            // to 120. Example: 300 points gives 50 + 30 = 80; 900 points gives 140, clamped to
            // 120; 0 points gives 50.
            var defaultStamina = 50;
            var convertStamina = statData.Stats.Get(GameStatType.全武學點數).FinalValue / 10;
            var maxStamina = 120;
            var staminaValue = defaultStamina + convertStamina;
            stat.MaxStamina = Mathf.Clamp(staminaValue, defaultStamina, maxStamina);
            // Base weapon poison and paralysis values are fixed at 20. The table-driven extras go
            // to the controller's addition properties further down.
            stat.WeaponPoisonValue = 20;
            stat.WeaponParalyzedValue = 20;
            stat.Strength = statData.Stats.Get(GameStatType.體力).FinalValue;
            stat.Stamina = statData.Stats.Get(GameStatType.內力).FinalValue;
            stat.Dexterity = statData.Stats.Get(GameStatType.輕功).FinalValue;
            stat.Training = statData.Stats.Get(GameStatType.修養).FinalValue;
            stat.Talking = statData.Stats.Get(GameStatType.嘴力).FinalValue;
            stat.Fate = statData.Stats.Get(GameStatType.命運).FinalValue;
            stat.Defence = statData.Stats.Get(GameStatType.防禦).FinalValue;
            stat.Karma = statData.Stats.Get(GameStatType.道德).FinalValue;
            stat.Disposition = statData.Stats.Get(GameStatType.性情).FinalValue;
            stat.Behaviour = statData.Stats.Get(GameStatType.處世).FinalValue;
            stat.MartialWeapon = statData.Stats.Get(GameStatType.武功暗器).FinalValue;
            stat.Internal = statData.Stats.Get(GameStatType.陰陽內功).FinalValue;
            stat.Sword = statData.Stats.Get(GameStatType.武功刀劍).FinalValue;
            stat.Fist = statData.Stats.Get(GameStatType.武功拳掌).FinalValue;
            stat.PoisonResist = statData.Stats.Get(GameStatType.抗毒).FinalValue;
            stat.ParalyzedResist = statData.Stats.Get(GameStatType.抗麻).FinalValue;
            stat.Mental = statData.Stats.Get(GameStatType.心理衛生).Value;
            stat.TotalMartial = statData.Stats.Get(GameStatType.全武學點數).FinalValue;
            stat.AttackDamageAddition = GetStatCollectionSummary(_playerAttackDamageAddition);
            stat.AttackDiceAddition = GetStatCollectionSummary(_playerAttackDiceAddition);
            stat.WeaponDamageAddition = GetStatCollectionSummary(_playerWeaponDamageAddition);
            stat.WeaponDiceAddition = GetStatCollectionSummary(_playerWeaponDiceAddition);
            stat.DefenceAddition = GetStatCollectionSummary(_playerDefenceAddition);
            stat.WeaponHitAddition = GetStatCollectionSummary(_playerWeaponHitAddition);
            _playerAction.Stat.WeaponPoisonValueAddition = GetStatCollectionSummary(_playerPosionAddition);
            _playerAction.Stat.WeaponParalyzedValueAddition = GetStatCollectionSummary(_playerParalyzedAddition);
            // Only talents marked as combat skills with a level above 0 enter the combat list, and
            // each keeps its level. The list is rebuilt from nothing each time.
            var talents = PlayerStatManagerData.Instance.Talents;
            stat.TalentItems = new();
            foreach (var t in talents.List)
            {
                if (t.CombatSkill && t.Level > 0)
                {
                    stat.TalentItems.Add(new CombatTalentItem { Data = t, Level = t.Level });
                }
            }

            _playerAction.SetStat(stat);
        }

        /// <summary>
        /// Each element's summary is rounded to an int before adding, so rounding happens per
        /// element. Example: two summaries of 1.4 give 1 + 1 = 2, not the 3 from rounding 2.8. An
        /// empty array gives 0.
        /// </summary>
        private int GetStatCollectionSummary(StatConvertCollectionData[] data)
        {
            var total = 0;
            foreach (var element in data)
            {
                total += Mathf.RoundToInt(element.GetSummary());
            }

            return total;
        }

        /// <summary>
        /// Entry point for the action menu. It wraps the chosen type in a fresh result and starts
        /// StartAction as a new coroutine, so the round goes on independently of the UI call.
        /// </summary>
        public void Action(CombatActionType playerAction)
        {
            var playerActionResult = new CombatActionResult
            {
                Action = playerAction,
            };
            // The menu's first ultimate button stands for whichever ultimate level the player
            // currently has, so the type is replaced by GetCurrentUltimateLevel.
            if (playerAction == CombatActionType.絕招1)
            {
                playerActionResult.Action = _playerAction.GetCurrentUltimateLevel();
            }

            StartCoroutine(StartAction(playerActionResult));
        }

        /// <summary>
        /// The alpha, interactable and blocksRaycasts switches move together, so a hidden mask
        /// neither shows nor swallows clicks.
        /// </summary>
        public void ShowBlackMask(bool show)
        {
            _blackMask.alpha = show ? 1 : 0;
            _blackMask.interactable = show;
            _blackMask.blocksRaycasts = show;
        }

        public void ShowDialogBlackMask(bool show)
        {
            _dialogBlackMask.alpha = show ? 1 : 0;
            _dialogBlackMask.interactable = show;
            _dialogBlackMask.blocksRaycasts = show;
        }

        /// <summary>
        /// Say methods leave the screen undimmed; the Think variants below add the dialog mask
        /// around the same wait. Each one blocks its caller until the next click or submit.
        /// </summary>
        public IEnumerator FriendSay(string key, string text, Sprite image)
        {
            _friendDialog.Say(key, text, image);
            yield return WaitNextInput();
            _friendDialog.Hide();
        }

        /// <summary>
        /// The mask is switched off before the dialog is hidden, as in EnemyThink.
        /// </summary>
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
        /// Narrative uses the full black mask and passes an empty key and no image to the narrative
        /// box.
        /// </summary>
        public IEnumerator Narrative(string text)
        {
            ShowBlackMask(true);
            _narrative.Say("", text, null);
            yield return WaitNextInput();
            ShowBlackMask(false);
            _narrative.Hide();
        }

        /// <summary>
        /// Resolves one round after the player's choice. If the player picked 嘴砲 and the level's
        /// talking event passes Check, that event replaces the normal exchange. Otherwise the enemy
        /// may re-pick its action, and ActionRoundHandle plays both actions.
        /// </summary>
        private IEnumerator StartAction(CombatActionResult playerActionResult)
        {
            _uiManager.HideAction();
            var talk = _combatLevel.TalkingEvent;
            if (talk != null && playerActionResult.Action == CombatActionType.嘴砲 && talk.Check(this))
            {
                yield return talk.Execute(this);
            }
            else
            {
                // When the player's intention rate is not at least the enemy's, the enemy may
                // react to the player's actual choice. It does so only if it can still act and a
                // random roll falls at or below its IntentionRate. Example: a rate of 0.3 replaces
                // the choice made in StartRound about 30% of the time.
                if (!CheckPlayerIntention())
                {
                    if (_enemyAction.CanUseAnyAction() &&
                        _enemyAction.Stat.IntentionRate >= UnityEngine.Random.value)
                    {
                        _enemyActionResult = _enemyAction.GetActionByPlayerAction(playerActionResult);
                    }
                }

                yield return ActionRoundHandle(playerActionResult, _enemyActionResult);
            }

            // Effects run before the death checks so that damage from them can end the duel. The
            // enemy is checked first, so if both are dead the duel counts as a win.
            yield return _playerAction.ApplyEffectBeforeResult();
            yield return _enemyAction.ApplyEffectBeforeResult();
            if (_enemyAction.IsDead)
            {
                SoundManager.Instance.PlayMusic(_victoryMusicData.Key);
                yield return new WaitForSeconds(5); // VFX時間 / 5
                yield return GameOver(true);
            }
            else if (_playerAction.IsDead)
            {
                yield return new WaitForSeconds(2);
                yield return GameOver(false);
            }
            else
            {
                // Survivors go through after-result events, effects, lingering effects and combo
                // resets in this order. Then the counter advances and StartRound prepares the next
                // menu.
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

        /// <summary>
        /// The flag is cleared first, and the quarter-second wait keeps a dialog up for a minimum
        /// time. A press during that wait still counts, because the flag is not cleared again until
        /// after the WaitUntil. The wait is in scaled time, so at a time scale of 0 it does not
        /// end.
        /// </summary>
        public IEnumerator WaitNextInput()
        {
            _triggerNextInput = false;
            yield return new WaitForSeconds(0.25f);
            yield return new WaitUntil(() => GetNextInput());
            _triggerNextInput = false;
        }

        /// <summary>
        /// Draws one particle from a pool per prefab name, creating the pool on first use. It
        /// places the particle without rotation and mirrors it horizontally when right is true. A
        /// null prefab does nothing.
        /// </summary>
        public void CreateVFX(GameObject prefab, Vector3 position, bool right)
        {
            if (prefab != null)
            {
                var prefabName = prefab.name;
                CallbackParticleSystemPool pool = null;
                // A new pool object is spawned at the origin, renamed after the prefab, and stored
                // in the dictionary, so later calls for the same name reuse it.
                if (_dicParticleSystemPools.ContainsKey(prefabName))
                {
                    pool = _dicParticleSystemPools[prefabName];
                }
                else
                {
                    var poolObject = GameObject.Instantiate(_particleSystemPoolPrefab, Vector3.zero, Quaternion.identity);
                    poolObject.name = prefabName + " Pool";
                    pool = poolObject.GetComponent<CallbackParticleSystemPool>();
                    pool.SetPrefab(prefab);
                    _dicParticleSystemPools.Add(prefabName, pool);
                }

                var particle = pool.Get();
                particle.gameObject.transform.position = position;
                particle.gameObject.transform.rotation = Quaternion.identity;
                var scale = particle.gameObject.transform.localScale;
                // The x scale is set to exactly -1 or 1, whatever it was before, while y and z are
                // kept.
                if (right)
                {
                    scale.x = -1;
                }
                else
                {
                    scale.x = 1;
                }

                particle.gameObject.transform.localScale = scale;
                // Links the particle back to its pool the first time it is handed out.
                if (particle.Pool == null)
                {
                    particle.Pool = pool;
                }

                particle.gameObject.SetActive(true);
                particle.PlayParticle();
            }
        }

        /// <summary>
        /// If the enemy is in auto-action mode, AutoAction decides; otherwise GetActionByStat picks
        /// from its stats. Called once per round from StartRound, before the player chooses.
        /// </summary>
        private CombatActionResult GetEnemyAction()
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

        /// <summary>
        /// Opening sequence: it waits for the loading screen to unload, counts the first round,
        /// moves both fighters to their start positions, and shows the ready text and UI. Level
        /// events then get their Init before any state effects are applied.
        /// </summary>
        private IEnumerator InitCombatRound()
        {
            yield return SceneController.Instance.UnloadLoading();
            _round.NextRound();
            yield return InitCharacterReady();
            yield return new WaitForSeconds(0.5f);
            yield return CombatUIManager.Instance.InitReadyText();
            yield return CombatUIManager.Instance.InitUIReady();

            // 進場時的狀態效果
            foreach (var e in _combatLevel.Events)
            {
                yield return e.Init(Instance);
            }

            // Under BraveMode the enemy gets the "T002_1" effect before skills are set up and the
            // "T002_2" effect after. The split around InitSkill is part of the sequence.
            if (SystemSettings.BraveMode)
            {
                const string enemyStateEffectKey = "T002_1";
                yield return _enemyAction.AddStateEffect(enemyStateEffectKey);
            }

            // While flag "Z00001" is in state 0, the player starts with the "T001" effect.
            var gameFlag = MissionManagerData.Instance.GetFlag("Z00001");
            if (gameFlag.State == 0)
            {
                const string playerStateEffectKey = "T001";
                yield return _playerAction.AddStateEffect(playerStateEffectKey);
            }

            yield return _playerAction.InitSkill();
            yield return _enemyAction.InitSkill();

            if (SystemSettings.BraveMode)
            {
                const string enemyStateEffectKey = "T002_2";
                yield return _enemyAction.AddStateEffect(enemyStateEffectKey);
            }

            yield return StartRound();

            // Hotkeys open only after the first StartRound has finished showing the action menu.
            EnableHotKey = true;
        }

        /// <summary>
        /// Both fighters move together; this waits for the player and then the enemy.
        /// </summary>
        private IEnumerator InitCharacterReady()
        {
            var playerReady = StartCoroutine(_playerAction.MoveToOrigin());
            var enemyReady = StartCoroutine(_enemyAction.MoveToOrigin());
            yield return playerReady;
            yield return enemyReady;
        }

        /// <summary>
        /// Upkeep and decision for one round. Stats refresh in parallel, then stamina regenerates,
        /// before-action events fire, and each side's poison and paralysis values restore before
        /// its before-action effects run. After the death checks, the enemy decision is made and
        /// the player is either given the menu or forced into no action.
        /// </summary>
        private IEnumerator StartRound()
        {
            yield return _uiManager.ShowActionInfoPanel(false);
            var playerStat = StartCoroutine(_playerAction.UpdateStat());
            var enemyStat = StartCoroutine(_enemyAction.UpdateStat());
            yield return playerStat;
            yield return enemyStat;

            //--- 決策 ---
            AddGameLog($"回合數: {_round.Value}");
            // Regeneration comes before the before-action events, so those events see the
            // refreshed stamina.
            yield return RestoreStamina();
            yield return CombatEventBeforeAction();
            AddGameLog("玩家狀態效果");
            // A side's poison and paralysis restores run side by side, and the player's finish
            // before the enemy's begin.
            var restorePlayerPosion = StartCoroutine(_playerAction.RestorePoisonValue());
            var playerParalyzed = StartCoroutine(_playerAction.RestoreParalyzedValue());
            yield return restorePlayerPosion;
            yield return playerParalyzed;
            yield return _playerAction.ApplyEffectBeforeAction();

            AddGameLog("--------");

            AddGameLog("敵人狀態效果");
            var restoreEnemyPosion = StartCoroutine(_enemyAction.RestorePoisonValue());
            var enemyParalyzed = StartCoroutine(_enemyAction.RestoreParalyzedValue());
            yield return restoreEnemyPosion;
            yield return enemyParalyzed;
            yield return _enemyAction.ApplyEffectBeforeAction();

            AddGameLog("--------");

            // Poison or effect damage from upkeep can end the duel here, before any action. A dead
            // enemy wins even if the player also died.
            if (_enemyAction.IsDead)
            {
                SoundManager.Instance.PlayMusic(_victoryMusicData.Key);
                yield return new WaitForSeconds(5); // VFC時間 / 5
                yield return GameOver(true);
            }
            else if (_playerAction.IsDead)
            {
                yield return new WaitForSeconds(2);
                yield return GameOver(false);
            }
            else
            {
                // 重製預設動作花費
                _playerAction.ResetDefaultActionCost();
                _enemyAction.ResetDefaultActionCost();
                yield return _playerAction.ApplyEffectInitAction();
                yield return _enemyAction.ApplyEffectInitAction();
                // The enemy decides before the player sees the menu; StartAction may still replace
                // this choice.
                _enemyActionResult = GetEnemyAction();
                // A player who cannot use any action skips the menu. A 無動作 result with type 無法動作
                // is played at once, and the nested StartAction goes on into the next StartRound.
                if (!_playerAction.CanUseAnyAction())
                {
                    var noActionResult = new CombatActionResult();
                    noActionResult.Action = CombatActionType.無動作;
                    noActionResult.ResultType = CombatActionResultType.無法動作;
                    yield return StartAction(noActionResult);
                }
                else
                {
                    // Only when the player's intention rate is at least the enemy's does the
                    // player get a chance to learn the enemy's plan. The chance is
                    // GetEnemyIntention, and the narration only says whether the enemy's choice is
                    // an attack of any kind or not.
                    var playerActionIntention = GetEnemyIntention();
                    if (CheckPlayerIntention())
                    {
                        if (UnityEngine.Random.value <= playerActionIntention)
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
                    }

                    // Button labels follow the controller's current action data, so changes from
                    // effects or ultimate level appear each round.
                    _uiManager.SetActionButtonName(CombatActionType.嘴砲, _playerAction.TalkAction.Name);
                    _uiManager.SetActionButtonName(CombatActionType.捅人, _playerAction.AttackAction.Name);
                    _uiManager.SetActionButtonName(CombatActionType.暗器, _playerAction.WeaponAction.Name);
                    _uiManager.SetActionButtonName(CombatActionType.備揍, _playerAction.BlockAction.Name);
                    _uiManager.SetActionButtonName(CombatActionType.絕招1, _playerAction.UltimateAction.Name);
                    yield return _uiManager.ShowAction();
                }
            }
        }

        /// <summary>
        /// These three loops run one level event hook each, in list order, and each one waits for
        /// the previous event.
        /// </summary>
        private IEnumerator CombatEventBeforeAction()
        {
            foreach (var e in _combatLevel.Events)
            {
                yield return e.ExecuteBeforeAction(Instance);
            }
        }

        private IEnumerator CombatEventAfterAction()
        {
            foreach (var e in _combatLevel.Events)
            {
                yield return e.ExecuteAfterAction(Instance);
            }
        }

        private IEnumerator CombatEventAfterResult()
        {
            foreach (var e in _combatLevel.Events)
            {
                yield return e.ExecuteAfterResult(Instance);
            }
        }

        /// <summary>
        /// Each side regenerates only while its stat allows it. The popup is shown before the
        /// change is applied, with the amount from GetRestoreStamina.
        /// </summary>
        private IEnumerator RestoreStamina()
        {
            AddGameLog("雙方每回合恢復氣力");
            if (_playerAction.Stat.CanRestoreStamina)
            {
                var restore = _playerAction.GetRestoreStamina();
                yield return DisplayStamina(restore, _playerAction);
                yield return _playerAction.ModifyStamina(restore);
            }

            if (_enemyAction.Stat.CanRestoreStamina)
            {
                var restore = _enemyAction.GetRestoreStamina();
                yield return DisplayStamina(restore, _enemyAction);
                yield return _enemyAction.ModifyStamina(restore);
            }

            yield return _delayWaitSecond;
        }

        /// <summary>
        /// Hotkeys are switched off and the music fades before the transition, and the scene load
        /// is requested only after the transition finishes.
        /// </summary>
        public IEnumerator LoadNextScene()
        {
            EnableHotKey = false;
            SoundManager.Instance.FadeOutMusic(0, 1000);
            yield return _uiManager.Transition();
            SceneController.Instance.LoadNextScene();
        }

        /// <summary>
        /// When the level names a dead-end library, its asset name becomes the scene key before the
        /// game-over scene loads.
        /// </summary>
        public IEnumerator LoadGameOver()
        {
            EnableHotKey = false;
            yield return _uiManager.Transition();
            if (_combatLevel.DeadLibrary != null)
            {
                PlayerStatManagerData.Instance.SetSceneKey(_combatLevel.DeadLibrary.name);
            }

            SceneController.Instance.LoadGameOver();
        }

        /// <summary>
        /// Unlike the other loaders, this neither fades music nor changes hotkeys.
        /// </summary>
        public IEnumerator LoadNewScene(string name)
        {
            yield return _uiManager.Transition();
            yield return new WaitForSeconds(0.5f);
            SceneController.Instance.LoadNewScene(name);
        }

        /// <summary>
        /// True when the player's intention rate is at least the enemy's; ties favour the player.
        /// </summary>
        private bool CheckPlayerIntention()
        {
            var playerIntention = _playerAction.Stat.IntentionRate;
            var enemyIntention = _enemyAction.Stat.IntentionRate;
            return playerIntention - enemyIntention >= 0;
        }

        /// <summary>
        /// Plays one exchange. Both sides get damage results, are validated against each other, and
        /// store their current actions. They are compared, after-action effects run, the action
        /// info and dice are shown, and failure dialogs play. Then exactly one of three paths
        /// resolves the outcome: both succeed, only the player succeeds, or the player fails.
        /// </summary>
        private IEnumerator ActionRoundHandle(CombatActionResult playerActionResult,
            CombatActionResult enemyActionResult)
        {
            // The steps below go strictly player then enemy for each phase, so one side's change
            // in CheckActionResult or CompareActionHandle is in place before the other side's next
            // phase.
            _playerAction.SetCurrentDamageResult(playerActionResult.Action);
            _enemyAction.SetCurrentDamageResult(enemyActionResult.Action);

            _playerAction.CheckActionResult(playerActionResult, enemyActionResult, _enemyAction);
            _enemyAction.CheckActionResult(enemyActionResult, playerActionResult, _playerAction);

            _playerAction.SetCurrentAction(playerActionResult);
            _enemyAction.SetCurrentAction(enemyActionResult);

            _playerAction.CompareAction(playerActionResult, enemyActionResult, _enemyAction);
            _enemyAction.CompareAction(enemyActionResult, playerActionResult, _playerAction);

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
            AddGameLog($"玩家動作: {playerActionResult.Action}, 敵人動作: {enemyActionResult.Action}");
            AddGameLog("--------");
            var playerStat = _playerAction.Stat;
            var enemyStat = _enemyAction.Stat;
            yield return ExecuteFailureActionDialog(_playerAction, playerActionResult);
            yield return ExecuteFailureActionDialog(_enemyAction, enemyActionResult);
            yield return CombatEventAfterAction();

            // CompareActionHandle pays both action costs itself. The one-sided paths pay them here
            // at full rate, including for the side whose action failed.
            if (playerActionResult.IsSuccess)
            {
                if (enemyActionResult.IsSuccess)
                {
                    yield return CompareActionHandle(_playerAction, _enemyAction, playerActionResult, enemyActionResult);
                }
                else
                {
                    yield return SimpleActionHandle(_playerAction, _enemyAction, playerActionResult, enemyActionResult);
                    yield return ActionCost(_playerAction, playerActionResult.Action, 1);
                    yield return ActionCost(_enemyAction, enemyActionResult.Action, 1);
                }
            }
            else
            {
                // If both fail, no action plays and only the costs are paid.
                if (enemyActionResult.IsSuccess)
                {
                    yield return SimpleActionHandle(_enemyAction, _playerAction, enemyActionResult, playerActionResult);
                }

                yield return ActionCost(_playerAction, playerActionResult.Action, 1);
                yield return ActionCost(_enemyAction, enemyActionResult.Action, 1);
            }

            // A side whose current result is 無氣力 with 無動作 receives the "D019" effect. These checks
            // read the controllers' CurrentActionResult, which earlier steps may have changed, not
            // the parameters.
            if (_playerAction.CurrentActionResult.ResultType == CombatActionResultType.無氣力 && _playerAction.CurrentActionResult.Action == CombatActionType.無動作)
            {
                yield return _playerAction.AddStateEffect("D019");
            }

            if (_enemyAction.CurrentActionResult.ResultType == CombatActionResultType.無氣力 && _enemyAction.CurrentActionResult.Action == CombatActionType.無動作)
            {
                yield return _enemyAction.AddStateEffect("D019");
            }

            // 無動作回氣力
            const int noActionStamina = 15;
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

        /// <summary>
        /// Only failed actions of a living side speak. 無氣力 uses the stat's no-action line. The
        /// three listed failure types use the controller's localized failure key when set, and the
        /// stat's stop-action line otherwise. Other failure types stay silent.
        /// </summary>
        private IEnumerator ExecuteFailureActionDialog(CombatActionController controller, CombatActionResult result)
        {
            if (!result.IsSuccess && !controller.IsDead)
            {
                switch (result.ResultType)
                {
                    case CombatActionResultType.無氣力:
                        var noActionDialog = controller.Stat.GetNoActionDialog();
                        yield return controller.Say(noActionDialog);
                        break;
                    case CombatActionResultType.使用暗器失敗:
                    case CombatActionResultType.毒素死亡:
                    case CombatActionResultType.無法動作:
                        if (!string.IsNullOrEmpty(controller.CurrentFailureDialog))
                        {
                            var failure = _localizationManager.LocaleResolver.GetString(controller.CurrentFailureDialog);
                            yield return controller.Say(failure);
                        }
                        else
                        {
                            var stopAction = controller.Stat.GetStopActionDialog();
                            yield return controller.Say(stopAction);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Plays the short lines around an action: a talking target complains about being cut off,
        /// and an auto-attacking attacker shouts its auto-attack line. Each line gets a half-second
        /// wait, in scaled time.
        /// </summary>
        private IEnumerator ExecuteActionDialog(CombatActionController attacker, CombatActionController target, CombatActionResult attackerActionResult, CombatActionResult targetActionResult)
        {
            var delay = new WaitForSeconds(0.5f);
            if (!target.IsDead)
            {
                if (targetActionResult.Action == CombatActionType.嘴砲)
                {
                    var stopTalkDialog = target.Stat.GetStopTalkDialog();
                    // An empty stop-talk line ends the whole coroutine, so in that case the
                    // attacker's auto-attack line below is skipped as well.
                    if (string.IsNullOrEmpty(stopTalkDialog)) yield break;
                    target.ShowDialog(stopTalkDialog);
                    // When the attacker is auto-attacking, the target's pause is skipped, because
                    // the attacker's branch waits for the same delay.
                    if (attackerActionResult.ResultType != CombatActionResultType.自動攻擊)
                    {
                        yield return delay;
                    }
                }
            }

            if (!attacker.IsDead)
            {
                if (attackerActionResult.ResultType == CombatActionResultType.自動攻擊)
                {
                    var autoAttackDialog = attacker.Stat.GetAutoAttackDialog();
                    attacker.ShowDialog(autoAttackDialog);
                    yield return delay;
                    attacker.HideDialog();
                }
            }
        }

        /// <summary>
        /// Plays one side's action on a target whose own action failed. Hit chance comes from the
        /// attacker's attack or weapon rate against a fresh random roll, and talk always lands.
        /// Action costs are paid by the caller. A 備揍 or any unlisted action does nothing here.
        /// </summary>
        private IEnumerator SimpleActionHandle(CombatActionController attacker, CombatActionController target,
            CombatActionResult attackerActionResult, CombatActionResult targetActionResult)
        {
            var attackerStat = attacker.Stat;
            var targetStat = target.Stat;
            var attackerAction = attackerActionResult.Action;
            var targetAction = targetActionResult.Action;
            switch (attackerAction)
            {
                case CombatActionType.嘴砲:
                    yield return TalkActionHandle(attacker, target);
                    break;
                case CombatActionType.捅人:
                {
                    var hitRate = attacker.GetAttackHitRate();
                    // Random.value is in [0, 1], and a hit needs it strictly below the rate. A
                    // rate of 0 never hits, and a rate of 1 hits unless the roll is exactly 1.
                    var isHit = UnityEngine.Random.value < hitRate;
                    yield return ExecuteActionDialog(attacker, target, attackerActionResult, targetActionResult);
                    yield return AttackActionHandle(attacker, target, targetAction, isHit);
                    break;
                }
                case CombatActionType.暗器:
                {
                    var hitRate = attacker.GetWeaponHitRate();
                    var isHit = UnityEngine.Random.value < hitRate;
                    AddGameLog($"{attacker.CharacterName}的暗器命中率: {hitRate}");
                    yield return ExecuteActionDialog(attacker, target, attackerActionResult, targetActionResult);
                    yield return WeaponActionHandle(attacker, target, targetAction, isHit);
                    break;
                }
                // Ultimates use the attack hit rate and skip ExecuteActionDialog.
                case CombatActionType.絕招1:
                case CombatActionType.絕招2:
                case CombatActionType.絕招3:
                {
                    var hitRate = attacker.GetAttackHitRate();
                    var isHit = UnityEngine.Random.value < hitRate;
                    yield return UltimateActionHandle(attacker, target, attackerAction, targetAction, isHit);
                    break;
                }
            }
        }

        /// <summary>
        /// Resolves two successful actions against each other, always called with the player as
        /// attacker. Each outer case plays the matchup, then pays both costs at full rate, except
        /// ultimate clashes, which use their own rates. The order of strikes and rolls in each case
        /// decides who can still act, because every handler stops once either side is dead.
        /// </summary>
        private IEnumerator CompareActionHandle(CombatActionController attacker, CombatActionController target, CombatActionResult attackerActionResult, CombatActionResult targetActionResult)
        {
            var attackerStat = attacker.Stat;
            var targetStat = target.Stat;
            var attackerAction = attackerActionResult.Action;
            var targetAction = targetActionResult.Action;
            switch (attackerAction)
            {
                case CombatActionType.嘴砲:
                    switch (targetAction)
                    {
                        case CombatActionType.嘴砲:
                            // Talk against talk: only the side with the higher or equal Talking
                            // speaks. A tie goes to the attacker, so the player wins ties.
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
                        // A weapon beats talk: the thrower's weapon resolves first. Talk still
                        // goes through if the weapon missed, or if the talker's current result has
                        // IsForce.
                        case CombatActionType.暗器:
                        {
                            var hitRate = target.GetWeaponHitRate();
                            var isHit = UnityEngine.Random.value < hitRate;
                            AddGameLog(attacker.CharacterName + "的嘴攻被克制");
                            yield return ExecuteActionDialog(target, attacker, targetActionResult, attackerActionResult);
                            yield return WeaponActionHandle(target, attacker, attackerAction, isHit);
                            if (!isHit || attacker.CurrentActionResult.IsForce)
                            {
                                AddGameLog(target.CharacterName + "的暗器未命中");
                                yield return _delayWaitSecond;
                                yield return TalkActionHandle(attacker, target);
                            }

                            break;
                        }
                        // Talk against an ultimate: the talk lands first. The talker's
                        // GetTalkUltimateHitRate then sets the ultimate's hit chance, and the
                        // ultimate user goes through AbsortTalkUltimateDamage before striking
                        // back.
                        case CombatActionType.絕招1:
                        case CombatActionType.絕招2:
                        case CombatActionType.絕招3:
                        {
                            yield return TalkActionHandle(attacker, target);
                            var isTalkUltimateHit = attacker.GetTalkUltimateHitRate();
                            var isHit = UnityEngine.Random.value < isTalkUltimateHit;
                            target.AbsortTalkUltimateDamage(attacker);
                            yield return UltimateActionHandle(target, attacker, targetAction, attackerAction, isHit);
                            break;
                        }
                        default:
                            yield return TalkActionHandle(attacker, target);
                            break;
                    }

                    yield return ActionCost(attacker, attackerAction);
                    yield return ActionCost(target, targetAction);
                    break;
                case CombatActionType.捅人:
                    switch (targetAction)
                    {
                        // Both sides roll to hit. When both would hit, each also rolls a parry,
                        // and the side with strictly higher Dexterity strikes first, so a tie lets
                        // the enemy strike first. Each strike lands unless the other side parried
                        // it. When either misses, both swing in player-then-enemy order with their
                        // own hit results and no parry.
                        case CombatActionType.捅人:
                        {
                            var hitRate = attacker.GetAttackHitRate();
                            var targetHitRate = target.GetAttackHitRate();
                            var isHit = UnityEngine.Random.value < hitRate;
                            var targetIsHit = UnityEngine.Random.value < targetHitRate;
                            
                            if (isHit && targetIsHit)
                            {
                                var attackerBlockRate = attacker.GetAttackParryRate();
                                var targetBlockRate = target.GetAttackParryRate();
                                var attackerBlock = UnityEngine.Random.value < attackerBlockRate;
                                var targetBlock = UnityEngine.Random.value < targetBlockRate;
                                attacker.CurrentActionResult.IsParry = attackerBlock;
                                target.CurrentActionResult.IsParry = targetBlock;
                                if (attackerStat.Dexterity.FinalValue > targetStat.Dexterity.FinalValue)
                                {
                                    yield return ExecuteActionDialog(attacker, target, attackerActionResult, targetActionResult);
                                    // The hit flag here is the inverse of the defender's parry
                                    // roll, since both sides are already known to have hit.
                                    yield return AttackActionHandle(attacker, target, targetAction, !targetBlock);

                                    if (targetBlock)
                                    {
                                        DisplayBlockParry(target);
                                    }
                                    
                                    yield return ExecuteActionDialog(target, attacker, targetActionResult, attackerActionResult);
                                    yield return AttackActionHandle(target, attacker, attackerAction, !attackerBlock);

                                    if (attackerBlock)
                                    {
                                        DisplayBlockParry(attacker);
                                    }
                                }
                                else
                                {
                                    yield return ExecuteActionDialog(target, attacker, targetActionResult, attackerActionResult);
                                    yield return AttackActionHandle(target, attacker, attackerAction, !attackerBlock);

                                    if (attackerBlock)
                                    {
                                        DisplayBlockParry(attacker);
                                    }
                                    
                                    yield return ExecuteActionDialog(attacker, target, attackerActionResult, targetActionResult);
                                    yield return AttackActionHandle(attacker, target, targetAction, !targetBlock);

                                    if (targetBlock)
                                    {
                                        DisplayBlockParry(target);
                                    }
                                }
                            }
                            else
                            {
                                yield return ExecuteActionDialog(attacker, target, attackerActionResult, targetActionResult);
                                yield return AttackActionHandle(attacker, target, targetAction, isHit);
                                yield return ExecuteActionDialog(target, attacker, targetActionResult, attackerActionResult);
                                yield return AttackActionHandle(target, attacker, attackerAction, targetIsHit);
                            }

                            break;
                        }
                        // A weapon beats a stab: the thrower goes first. The stab follows, with a
                        // new hit roll, only if the weapon missed or the stabber's result has
                        // IsForce. No action dialogs play in this matchup.
                        case CombatActionType.暗器:
                        {
                            var hitRate = target.GetWeaponHitRate();
                            var isHit = UnityEngine.Random.value < hitRate;
                            AddGameLog(attacker.CharacterName + "的捅人被克制");
                            yield return WeaponActionHandle(target, attacker, attackerAction, isHit);
                            if (!isHit || attacker.CurrentActionResult.IsForce)
                            {
                                AddGameLog(target.CharacterName + "的暗器未命中");
                                yield return _delayWaitSecond;
                                var hitRate2 = attacker.GetAttackHitRate();
                                var isHit2 = UnityEngine.Random.value < hitRate2;
                                yield return AttackActionHandle(attacker, target, targetAction, isHit2);
                            }

                            break;
                        }
                        // Against 備揍 the defender's block-parry rate decides. A successful parry
                        // stops the stab and shows the parry popup, and there is no separate hit
                        // roll.
                        case CombatActionType.備揍:
                        {
                            var parryRate = target.GetBlockParryRate();
                            var isHit = UnityEngine.Random.value < parryRate;
                            yield return AttackActionHandle(attacker, target, targetAction, !isHit);
                            if (isHit)
                            {
                                DisplayBlockParry(target);
                            }
                            break;
                        }
                        default:
                        {
                            var hitRate = attacker.GetAttackHitRate();
                            var isHit = UnityEngine.Random.value < hitRate;
                            yield return ExecuteActionDialog(attacker, target, attackerActionResult, targetActionResult);
                            yield return AttackActionHandle(attacker, target, targetAction, isHit);
                            break;
                        }
                    }

                    yield return ActionCost(attacker, attackerAction);
                    yield return ActionCost(target, targetAction);
                    break;
                case CombatActionType.暗器:
                    switch (targetAction)
                    {
                        // Two weapons resolve independently, each with its own roll, attacker
                        // first.
                        case CombatActionType.暗器:
                        {
                            var hitRate = attacker.GetWeaponHitRate();
                            var hitRate2 = target.GetWeaponHitRate();
                            var isHit = UnityEngine.Random.value < hitRate;
                            var isHit2 = UnityEngine.Random.value < hitRate2;
                            yield return ExecuteActionDialog(attacker, target, attackerActionResult, targetActionResult);
                            yield return WeaponActionHandle(attacker, target, targetAction, isHit);
                            yield return ExecuteActionDialog(target, attacker, targetActionResult, attackerActionResult);
                            yield return WeaponActionHandle(target, attacker, attackerAction, isHit2);
                            break;
                        }
                        // Mirror of stab against weapon with the roles swapped: the weapon
                        // resolves first, and the stab follows with its own roll when the weapon
                        // missed or the stabber's result has IsForce.
                        case CombatActionType.捅人:
                        {
                            var hitRate = attacker.GetWeaponHitRate();
                            var isHit = UnityEngine.Random.value < hitRate;
                            AddGameLog(target.CharacterName + "的捅人被克制");
                            yield return ExecuteActionDialog(attacker, target, attackerActionResult, targetActionResult);
                            yield return WeaponActionHandle(attacker, target, targetAction, isHit);
                            if (!isHit || target.CurrentActionResult.IsForce)
                            {
                                yield return _delayWaitSecond;
                                var hitRate2 = target.GetAttackHitRate();
                                var isHit2 = UnityEngine.Random.value < hitRate2;
                                yield return ExecuteActionDialog(target, attacker, targetActionResult, attackerActionResult);
                                yield return AttackActionHandle(target, attacker, attackerAction, isHit2);
                            }

                            break;
                        }
                        // Mirror of talk against weapon: the weapon goes first, and the talk
                        // follows when the weapon missed or the talker's result has IsForce.
                        case CombatActionType.嘴砲:
                        {
                            var hitRate = attacker.GetWeaponHitRate();
                            var isHit = UnityEngine.Random.value < hitRate;
                            AddGameLog(target.CharacterName + "的嘴攻被克制");
                            yield return ExecuteActionDialog(attacker, target, attackerActionResult, targetActionResult);
                            yield return WeaponActionHandle(attacker, target, targetAction, isHit);
                            if (!isHit || target.CurrentActionResult.IsForce)
                            {
                                AddGameLog(attacker.CharacterName + "的暗器未命中");
                                yield return _delayWaitSecond;
                                yield return TalkActionHandle(target, attacker);
                            }

                            break;
                        }
                        // Against 備揍 a weapon is dodged rather than parried, using the defender's
                        // block-dodge rate.
                        case CombatActionType.備揍:
                        {
                            var dodgeRate = target.GetBlockDodgeRate();
                            var isHit = UnityEngine.Random.value < dodgeRate;
                            yield return WeaponActionHandle(attacker, target, targetAction, !isHit);
                            if (isHit)
                            {
                                DisplayBlockDodge(target);
                            }
                            break;
                        }
                        default:
                        {
                            var hitRate = attacker.GetWeaponHitRate();
                            var isHit = UnityEngine.Random.value < hitRate;
                            yield return ExecuteActionDialog(attacker, target, attackerActionResult, targetActionResult);
                            yield return WeaponActionHandle(attacker, target, targetAction, isHit);
                            if (!isHit)
                            {
                                AddGameLog(attacker.CharacterName + "的暗器未命中");
                                yield return _delayWaitSecond;
                            }

                            break;
                        }
                    }

                    yield return ActionCost(attacker, attackerAction);
                    yield return ActionCost(target, targetAction);
                    break;
                case CombatActionType.絕招1:
                case CombatActionType.絕招2:
                case CombatActionType.絕招3:
                    switch (targetAction)
                    {
                        // Mirror of talk against an ultimate: talk from the target first. The
                        // ultimate's hit chance then comes from the target's talk-ultimate rate,
                        // after the attacker absorbs through AbsortTalkUltimateDamage.
                        case CombatActionType.嘴砲:
                            yield return TalkActionHandle(target, attacker);
                            var isTalkUltimateHit = target.GetTalkUltimateHitRate();
                            var isHit = UnityEngine.Random.value < isTalkUltimateHit;
                            attacker.AbsortTalkUltimateDamage(target);
                            yield return UltimateActionHandle(attacker, target, attackerAction, targetAction, isHit);
                            yield return ActionCost(attacker, attackerAction);
                            yield return ActionCost(target, targetAction);
                            break;
                        case CombatActionType.絕招1:
                        case CombatActionType.絕招2:
                        case CombatActionType.絕招3:
                            // Both ultimates roll once, and the same rolls are reused if the clash
                            // does not happen.
                            var attackerHitRate = attacker.GetAttackHitRate();
                            var targetHitRate = target.GetAttackHitRate();
                            var attackerRandomHit = UnityEngine.Random.value;
                            var targetRandomHit = UnityEngine.Random.value;

                            // When both would hit, the ultimates clash instead of dealing damage.
                            // Both characters play the clash animation while the effect starts
                            // after a 1.2-second delay, then GetUltimateInteral decides the
                            // outcome.
                            if (attackerRandomHit < attackerHitRate && targetRandomHit < targetHitRate)
                            {
                                var attackerComp = StartCoroutine(_playerAction.Character.UltimateComp());
                                var enemyComp = StartCoroutine(_enemyAction.Character.UltimateComp());
                                var playCompVFX = StartCoroutine(PlayUltimateCompVFX());
                                yield return attackerComp;
                                yield return enemyComp;
                                yield return playCompVFX;
                                var attackerInteral = attacker.GetUltimateInteral();
                                var targetInteral = target.GetUltimateInteral();
                                // Values within 0.1 of each other count as equal. Example: 0.55
                                // against 0.5 is a tie, so both pay half the cost and receive
                                // "D019". 0.7 against 0.5 goes to the higher side, and the loser
                                // is the only one who receives "D019".
                                if (Mathf.Abs(attackerInteral - targetInteral) <= 0.1f)
                                {
                                    var message = _localizationManager.LocaleResolver.GetString("CombatInfo/collapseAll");
                                    DisplayMessage(message, _messagePoint.position);
                                    AddGameLog("雙方內勁相等");
                                    yield return _delayWaitSecond;
                                    yield return ActionCost(attacker, attackerAction, 0.5f);
                                    yield return ActionCost(target, targetAction, 0.5f);
                                    yield return attacker.AddStateEffect("D019");
                                    yield return target.AddStateEffect("D019");
                                }
                                else if (attackerInteral < targetInteral)
                                {
                                    AddGameLog(target.CharacterName + "的內勁勝出");
                                    var message = _localizationManager.LocaleResolver.GetString("CombatInfo/collapse");
                                    DisplayMessage(message, attacker);
                                    yield return ActionCost(attacker, attackerAction, 0.2f);
                                    yield return ActionCost(target, targetAction, 0.8f);
                                    yield return attacker.AddStateEffect("D019");
                                }
                                else
                                {
                                    AddGameLog(attacker.CharacterName + "的內勁勝出");
                                    var message = _localizationManager.LocaleResolver.GetString("CombatInfo/collapse");
                                    DisplayMessage(message, target);
                                    yield return ActionCost(target, targetAction, 0.2f);
                                    yield return ActionCost(attacker, attackerAction, 0.8f);
                                    yield return target.AddStateEffect("D019");
                                }

                                // This break leaves the inner switch, so the full-cost payments
                                // below are skipped after a clash.
                                break;
                            }

                            // Without a clash, each ultimate lands or misses on its earlier roll.
                            // The attacker strikes and pays, then the target strikes and pays, so
                            // a kill by the first skips the second's strike.
                            var isHit2 = attackerRandomHit < attackerHitRate;
                            yield return UltimateActionHandle(attacker, target, attackerAction, targetAction, isHit2);
                            if (!isHit2)
                            {
                                AddGameLog(attacker.CharacterName + "的絕招未命中");
                                yield return _delayWaitSecond;
                            }

                            yield return ActionCost(attacker, attackerAction);
                            var isHit3 = targetRandomHit < targetHitRate;
                            yield return UltimateActionHandle(target, attacker, targetAction, attackerAction, isHit3);
                            if (!isHit3)
                            {
                                AddGameLog(target.CharacterName + "的絕招未命中");
                                yield return _delayWaitSecond;
                            }

                            yield return ActionCost(target, targetAction);
                            break;
                        default:
                            var hitRate = attacker.GetAttackHitRate();
                            var isHit4 = UnityEngine.Random.value < hitRate;
                            yield return UltimateActionHandle(attacker, target, attackerAction, targetAction, isHit4);
                            if (!isHit4)
                            {
                                AddGameLog(attacker.CharacterName + "的絕招未命中");
                                yield return _delayWaitSecond;
                            }

                            yield return ActionCost(attacker, attackerAction);
                            yield return ActionCost(target, targetAction);
                            break;
                    }

                    break;
                // A defender facing a stab rolls its parry rate, and the result is stored in
                // IsParry. A defender facing a weapon rolls its dodge rate. In both cases success
                // blocks all damage.
                case CombatActionType.備揍:
                    switch (targetAction)
                    {
                        case CombatActionType.捅人:
                        {
                            var hitRate = attacker.GetBlockParryRate();
                            var isHit = UnityEngine.Random.value < hitRate;
                            attacker.CurrentActionResult.IsParry = isHit;
                            yield return AttackActionHandle(target, attacker, attackerAction, !isHit);
                            if (isHit)
                            {
                                DisplayBlockParry(attacker);
                            }
                            break;
                        }
                        case CombatActionType.暗器:
                        {
                            var hitRate = attacker.GetBlockDodgeRate();
                            var isHit = UnityEngine.Random.value < hitRate;
                            yield return WeaponActionHandle(target, attacker, attackerAction, !isHit);
                            if (isHit)
                            {
                                DisplayBlockDodge(attacker);
                            }
                            break;
                        }
                        // Any other opposing action, such as talk or an ultimate, plays through
                        // SimpleActionHandle as if the defender had not acted. 備揍 against 備揍 then
                        // does nothing.
                        default:
                            yield return SimpleActionHandle(target, attacker, targetActionResult, attackerActionResult);
                            break;
                    }

                    yield return ActionCost(attacker, attackerAction);
                    yield return ActionCost(target, targetAction);
                    break;
            }
        }

        /// <summary>
        /// Runs alongside the clash animations; the 1.2-second scaled delay lines the effect and
        /// sound up with them.
        /// </summary>
        private IEnumerator PlayUltimateCompVFX()
        {
            yield return new WaitForSeconds(1.2f);
            _ultimateCompVFX.Play();
            SoundManager.Instance.PlaySound(_ultimateCompSound_1.Key);
        }

        /// <summary>
        /// Charges the action's stamina cost scaled by rate. Costs that are spent are negative, as
        /// the check below for health loss shows. Example: a cost of -20 at rate 0.5 becomes -10. A
        /// dead side pays nothing, and a cost that rounds to 0 shows and logs nothing.
        /// </summary>
        private IEnumerator ActionCost(CombatActionController controller, CombatActionType action, float rate = 1f)
        {
            if (controller.IsDead) yield break;
            var cost = controller.GetActionCost(action);
            var finalCost = (float)cost * rate;
            var finalCostInt = Mathf.RoundToInt(finalCost);
            if (finalCostInt != 0)
            {
                yield return DisplayStamina(finalCostInt, controller);
                yield return controller.ModifyStamina(finalCostInt);
                AddGameLog($"{controller.CharacterName}使用{action}，氣力{GetValueString(finalCostInt)}");
                yield return _delayWaitSecond;
                // When the side's stat makes spending stamina hurt, health falls by the spent
                // amount times ReduceHealthRateWhenCostStamina. Example: -10 stamina at a rate of
                // 0.5 costs 5 health.
                if (finalCostInt < 0 && controller.Stat.ReduceHealthWhenCostStamina)
                {
                    var reduceHealth = Mathf.RoundToInt(finalCostInt * controller.Stat.ReduceHealthRateWhenCostStamina);
                    yield return DisplayHealth(reduceHealth, controller);
                    yield return controller.ModifyHealth(reduceHealth);
                }
            }
            else
            {
                yield return null;
            }
        }

        /// <summary>
        /// Talk always counts as a hit. The speaker's line and curse animation run together. The
        /// target may become angry or answer back, and then stamina moves: the speaker gains what
        /// the target loses. Nothing happens if either side is already dead.
        /// </summary>
        private IEnumerator TalkActionHandle(CombatActionController attacker, CombatActionController target)
        {
            if (attacker.IsDead || target.IsDead) yield break;
            var attackerStat = attacker.Stat;
            var targetStat = target.Stat;
            CombatDamageResult damageResult = attacker.CurrentDamageResult;
            AddGameLog($"嘴攻基礎傷害: {damageResult.BaseDamage}");
            attacker.CurrentActionResult.IsHit = true;
            attacker.ActionInfo.Hover();

            // A sequential talk provider, when present and returning a non-empty line, takes
            // priority over the stat's regular talking line.
            var dialog = attackerStat.SequentialTalkProvider?.Invoke();
            var text = !string.IsNullOrEmpty(dialog) ? dialog : attackerStat.GetTalkingDialog();
            var sayCoroutine = StartCoroutine(attacker.Say(text));
            var animationCoroutine = StartCoroutine(attacker.Character.Curse(1));
            yield return sayCoroutine;
            yield return animationCoroutine;

            // 動怒反應
            if (!targetStat.IgnoreTalkDebuff)
            {
                // When the attacker's Talking makes the target angry, the target gets the effect
                // from GetCurseSideEffect. The sign argument comes from GetGameStatLevel on
                // Disposition with 100 and 5: level 1 gives -1, level 5 gives +1, any other level
                // gives 0.
                if (target.IsAngry(attackerStat.Talking.FinalValue))
                {
                    var isPositive = 0;
                    var isTalking = GameStatUtils.GetGameStatLevel(targetStat.Disposition, 100, 5);
                    if (isTalking == 1)
                    {
                        isPositive = -1;
                    }
                    else if (isTalking == 5)
                    {
                        isPositive = 1;
                    }

                    yield return target.AddStateEffect(target.GetCurseSideEffect(), isPositive);
                    var angryMessage = _localizationManager.LocaleResolver.GetString(target.GetCurseSideEffectLocaleKey());
                    DisplayMessage(angryMessage, target);
                    AddGameLog(target.CharacterName + "因受到嘴攻而" + angryMessage);
                    yield return _delayWaitSecond;
                }
                else
                {
                    var parry = targetStat.GetTalkAttackedDialog();
                    yield return target.Say(parry);
                }
            }

            {
                // Stamina from talk is the damage result's InitDamage raised by the speaker's
                // TalkDamageAddition percent. Example: 20 with 50 gives round(20 × 1.5) = 30, so
                // the speaker gains 30 and the target loses 30. A target with IgnoreTalkDebuff
                // loses nothing, although the speaker still gains.
                var damageStamina = damageResult.InitDamage;
                var talkDamageAddition = attacker.Stat.TalkDamageAddition.FinalValue / 100f;
                var finalStamina = Mathf.RoundToInt(damageStamina * (1 + talkDamageAddition));
                var staminaDamage = targetStat.IgnoreTalkDebuff ? 0 : finalStamina * -1;
                LogMessage($"{attacker.CharacterName} 嘴功傷害:{damageStamina} 加成率:{talkDamageAddition} 結果:{finalStamina}");
                yield return DisplayStamina(finalStamina, attacker);
                yield return DisplayStamina(staminaDamage, target);
                yield return attacker.ModifyStamina(finalStamina); // 攻擊加氣力
                yield return target.ModifyStamina(staminaDamage); // 嘴功扣氣力
                AddGameLog(attacker.CharacterName + "的氣力 " + GetValueString(finalStamina));
                AddGameLog(target.CharacterName + "的氣力 " + GetValueString(staminaDamage));
                yield return _delayWaitSecond;
            }
        }

        /// <summary>
        /// Plays one stab. Damage is computed and stored even on a miss, and Character.Attack
        /// receives the hit flag with the per-strike damages. A landed hit by a cowardly attacker
        /// adds a think line and the "D005" effect. The target then gets its stamina reaction for
        /// being attacked, whether or not the stab hit.
        /// </summary>
        private IEnumerator AttackActionHandle(CombatActionController attacker, CombatActionController target, CombatActionType targetAction, bool isHit)
        {
            if (attacker.IsDead || target.IsDead)
            {
                yield break;
            }

            attacker.CurrentActionResult.IsHit = isHit;
            attacker.ActionInfo.Hover();

            CombatDamageResult damageResult = attacker.CurrentDamageResult;

            AddGameLog($"基礎傷害: {damageResult.BaseDamage}");
            var initDamage = damageResult.InitDamage;
            // GetTotalDamage returns a non-negative amount, and the negation turns it into the
            // negative health change the character code and logs use.
            var totalDamage = GetTotalDamage(attacker, target, targetAction, initDamage, attacker.Stat.IgnoreDamageAbsorb) * -1;
            attacker.SetCurrentTotalDamage(totalDamage);
            // The negative total is split across DamageCount strikes for the attack animation.
            var damageArray = GetDamageArray(totalDamage, damageResult.DamageCount);
            yield return attacker.Character.Attack(damageArray, isHit, damageResult.OverrideAnimation);
            yield return target.TriggerEffectAfterAttacked();
            AddGameLog($"{target.CharacterName}的血量 {totalDamage}");
            yield return _delayWaitSecond;
            // The coward line falls back to the "CombatTalking/Coward_001" string when the stat
            // gives none.
            if (isHit && attacker.IsCoward())
            {
                var thinkText = attacker.Stat.GetCowardDialog();
                if (string.IsNullOrEmpty(thinkText))
                {
                    thinkText = _localizationManager.LocaleResolver.GetString("CombatTalking/Coward_001");
                }

                yield return attacker.Think(thinkText);
                yield return attacker.AddStateEffect("D005");
                AddGameLog(attacker.CharacterName + " 這刀好像捅太深了，有點心慌。");
            }
            
            {
                var restoreStamina = target.GetAttackResotreStaminaLevel(targetAction);
                yield return DisplayStamina(restoreStamina, target);
                yield return target.ModifyStamina(restoreStamina);
                AddGameLog(target.CharacterName + "被捅了，氣力" + GetValueString(restoreStamina));
                yield return _delayWaitSecond;
            }
            
        }

        /// <summary>
        /// Like AttackActionHandle, but the weapon animation takes the whole total at once. A hit
        /// that does at least 1 damage also adds the attacker's poison and paralysis values, when
        /// positive, and the weapon debuff. A hit reduced to 0, for example by a damage cap of 0,
        /// skips all three.
        /// </summary>
        private IEnumerator WeaponActionHandle(CombatActionController attacker, CombatActionController target, CombatActionType targetAction, bool isHit)
        {
            if (attacker.IsDead || target.IsDead)
            {
                yield break;
            }

            var attackerStat = attacker.Stat;
            var targetStat = target.Stat;
            attacker.CurrentActionResult.IsHit = isHit;
            attacker.ActionInfo.Hover();
            CombatDamageResult damageResult = attacker.CurrentDamageResult;
            AddGameLog($"基礎傷害: {damageResult.BaseDamage}");
            var initDamage = damageResult.InitDamage;
            var totalDamage = GetTotalDamage(attacker, target, targetAction, initDamage, attacker.Stat.IgnoreDamageAbsorb) * -1;
            attacker.SetCurrentTotalDamage(totalDamage);
            yield return attacker.Character.Weapon(totalDamage, isHit, damageResult.OverrideAnimation);
            yield return target.TriggerEffectAfterAttacked();
            AddGameLog($"{target.CharacterName}的血量 {totalDamage}");
            yield return _delayWaitSecond;
            if (isHit && totalDamage < 0)
            {
                var poisonValue = attackerStat.WeaponPoisonValue.FinalValue;
                var paralyzedValue = attackerStat.WeaponParalyzedValue.FinalValue;
                if (poisonValue > 0)
                {
                    yield return target.ModifyPoisonValue(poisonValue);
                    AddGameLog($"{target.CharacterName}中毒累積值{GetValueString(poisonValue)}");
                }

                if (paralyzedValue > 0)
                {
                    yield return target.ModifyParalyzedValue(paralyzedValue);
                    AddGameLog($"{target.CharacterName}麻痺累積值{GetValueString(paralyzedValue)}");
                }

                yield return target.AddWeaponBuff(); // 武器施加Debuff
                yield return _delayWaitSecond;
            }

            {
                // The target's stamina reaction depends on its own current action and runs on hits
                // and misses alike.
                var restoreStamina = target.GetWeaponRestoreStamina(targetAction);
                yield return DisplayStamina(restoreStamina, target);
                yield return target.ModifyStamina(restoreStamina);
                AddGameLog($"{target.CharacterName}被擊中，氣力{GetValueString(restoreStamina)}");
                yield return _delayWaitSecond;
            }
        }

        /// <summary>
        /// Plays one ultimate with the same damage steps as a stab. It gives the target no stamina
        /// reaction, and the logs are written after the animation.
        /// </summary>
        private IEnumerator UltimateActionHandle(CombatActionController attacker, CombatActionController target, CombatActionType attackerAction, CombatActionType targetAction, bool isHit)
        {
            if (attacker.IsDead || target.IsDead)
            {
                yield break;
            }

            var attackerStat = attacker.Stat;
            var targetStat = target.Stat;
            attacker.CurrentActionResult.IsHit = isHit;
            attacker.ActionInfo.Hover();
            CombatDamageResult damageResult = attacker.CurrentDamageResult;
            {
                var initDamage = damageResult.InitDamage;
                var totalDamage = GetTotalDamage(attacker, target, targetAction, initDamage, attacker.Stat.IgnoreDamageAbsorb) * -1;
                attacker.SetCurrentTotalDamage(totalDamage);
                var damageArray = GetDamageArray(totalDamage, damageResult.DamageCount);
                yield return attacker.Character.Ultimate(damageArray, isHit, damageResult.OverrideAnimation);
                yield return target.TriggerEffectAfterAttacked();
                AddGameLog($"基礎傷害: {damageResult.BaseDamage}");
                AddGameLog($"{target.CharacterName}的血量{totalDamage}");
                yield return _delayWaitSecond;
            }
        }

        /// <summary>
        /// Splits a total evenly, rounding each part. Example: -25 over 3 strikes gives
        /// round(-8.33) = -8 three times, so the parts add up to -24. Each part carries the
        /// rounding, not the total.
        /// </summary>
        private int[] GetDamageArray(int totalDamage, int count)
        {
            var damageList = new List<int>();
            var divideDamage = Mathf.RoundToInt(totalDamage * 1f / count);
            for (var i = 0; i < count; i++)
            {
                damageList.Add(divideDamage);
            }

            var damageArray = damageList.ToArray();
            LogMessage("傷害陣列：" + string.Join(",", damageArray));
            return damageArray;
        }

        /// <summary>
        /// Prefixes non-negative values with "+": 5 gives "+5", 0 gives "+0", -3 gives "-3".
        /// </summary>
        private string GetValueString(int value)
        {
            if (value < 0)
            {
                return value.ToString();
            }

            return "+" + value.ToString();
        }

        /// <summary>
        /// Returns the positive damage a hit would deal. The base is scaled by the attacker's buff,
        /// debuff and level multiplier, plus a roll of levelDice six-sided dice. Unless absorption
        /// is ignored, the defender's absorb, damage-taken bonus and level absorb are applied, and
        /// block absorb too when the defender chose 備揍. The result is rounded, floored at 0, and
        /// capped when a cap applies.
        /// </summary>
        private int GetTotalDamage(CombatActionController attacker, CombatActionController attacked, CombatActionType attackedAction, int initDamage, bool ignoreDamageAbsorb)
        {
            LogMessage("Start");
            var damageBuffWeight = attacker.Stat.AttackDamageBuffWeight;
            var damageDebuffWeight = attacker.Stat.AttackDamageDebuffMultiplier;
            var characterDamageAbsorb = attacked.Stat.DamageAbsorb;
            var damageAddition = attacked.Stat.DamagedAdditionRate;
            var levelMultiplier = attacker.GetLevelDamageMultiplier();
            var levelDice = attacker.GetLevelDice();
            var diceResult = DiceUtils.GetDiceResult(levelDice, 6);
            // Example: InitDamage 10, buff 0.2, debuff multiplier 1, level multiplier 1.5 and a
            // dice total of 4 give 10 × 1.2 × 1 × 1.5 + 4 = 22.
            var totalAdd = initDamage * (1 + damageBuffWeight) * damageDebuffWeight * levelMultiplier + diceResult.Result;
            LogMessage($"初始傷害: {initDamage}, 傷害BUFF: {damageBuffWeight}, 傷害DEBUFF: {damageDebuffWeight}, 境界傷害加成: {levelMultiplier}, 境界骰子數: {levelDice}");
            LogMessage($"加成傷害結果: {totalAdd}");
            var totalDamage = totalAdd;
            if (!ignoreDamageAbsorb)
            {
                var levelAbsorb = attacked.GetLevelDamageAbsorb();
                // Continuing the example: an absorb of 0.2, no damage-taken bonus and a level
                // absorb of 1 give 22 × 0.8 = 17.6, which later rounds to 18.
                totalDamage = totalAdd * (1 - characterDamageAbsorb) * (1 + damageAddition) * levelAbsorb;
                LogMessage($"角色傷害減免: {characterDamageAbsorb}, 角色傷害加成: {damageAddition}, 境界傷害減免: {levelAbsorb}");
                LogMessage($"減免傷害結果: {totalDamage}");
                if (attackedAction == CombatActionType.備揍)
                {
                    var blockDamageDebuff = attacked.GetBlockAbsorbRate();
                    // With a block absorb rate of 0.5 the example becomes 8.8, which rounds to 9.
                    totalDamage *= blockDamageDebuff;
                    LogMessage($"備揍傷害減免: {blockDamageDebuff}");
                    LogMessage($"備揍減免傷害結果: {totalDamage}");
                }
            }
            var roundDamage = Mathf.RoundToInt(totalDamage);
            // The upper bound equals the value itself, so this only lifts a negative result to 0.
            roundDamage = Mathf.Clamp(roundDamage, 0, roundDamage);
            var damageCap = attacked.GetMaxDamageCap();
            // A negative cap means no cap. Any cap of 0 or more limits the result; in the example
            // a cap of 5 turns 9 into 5.
            if (damageCap >= 0)
            {
                roundDamage = Mathf.Min(roundDamage, damageCap);
                LogMessage($"單次傷害上限: {damageCap}");
            }

            LogMessage($"最終傷害: {totalDamage}");
            LogMessage($"最終傷害結果: {roundDamage}");
            LogMessage("End");

            return roundDamage;
        }
        /// <summary>
        /// Chance that StartRound reveals the enemy's plan. It is a third of the player's total
        /// stat rate plus half the player's lead over the enemy, floored at 0. Example: 0.6 against
        /// 0.4 gives 0.198 + 0.1 = 0.298. Results of 1 or more always reveal.
        /// </summary>
        private float GetEnemyIntention()
        {
            var player = _playerAction.Stat.GetStatTotalRate();
            var enemy = _enemyAction.Stat.GetStatTotalRate();
            var baseRate = Mathf.Max(player * 0.33f, 0);
            var advantageRate = (player - enemy) * 0.5f;
            var intention = baseRate + advantageRate;
            intention = Mathf.Max(0f, intention);
            Debug.Log($"Enemy intension: {intention}");
            return intention;
        }

        /// <summary>
        /// Logs the dice breakdown when the controller has a damage result, and always lets the
        /// controller show its dice.
        /// </summary>
        public IEnumerator ShowDiceResult(CombatActionController combatAction)
        {
            if (combatAction.CurrentDamageResult != null)
            {
                var dice = combatAction.CurrentDamageResult.Dice;
                AddGameLog($"骰子總數: {string.Join("+", dice.ResultList.ToArray())} = {dice.Result.ToString()}");
            }

            yield return combatAction.ShowDiceResult();
        }

        /// <summary>
        /// Diagnostic output only appears when the _debug field is on.
        /// </summary>
        private void LogMessage(string message)
        {
            if (_debug)
            {
                Debug.Log("[CombatManager]" + message);
            }
        }

        /// <summary>
        /// Forwards the text to the combat UI's log, so the UI manager singleton must exist before
        /// any round step logs.
        /// </summary>
        public void AddGameLog(string log)
        {
            CombatUIManager.Instance.AddLog(log);
        }

        /// <summary>
        /// Polled every frame by WaitNextInput's WaitUntil.
        /// </summary>
        private bool GetNextInput()
        {
            return _triggerNextInput;
        }

        /// <summary>
        /// Opening a panel freezes scaled time, and closing it restores the selected speed rather
        /// than 1.
        /// </summary>
        public void OnPanelOpen()
        {
            Time.timeScale = 0;
        }

        public void OnPanelClose()
        {
            Time.timeScale = _currentSpeedTime;
        }

        /// <summary>
        /// Inner panels only toggle the hotkey flag and leave the time scale alone.
        /// </summary>
        public void OnInnerPanelOpen()
        {
            EnableHotKey = false;
        }

        public void OnInnerPanelClose()
        {
            EnableHotKey = true;
        }

        /// <summary>
        /// Updates both the remembered speed and the live time scale, so later restores keep the
        /// chosen speed.
        /// </summary>
        public void EnableSpeedTime(bool active)
        {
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

        /// <summary>
        /// The accessibility notice fires when this is called; the routine itself runs only when
        /// the result is yielded.
        /// </summary>
        public IEnumerator GameOver(bool win)
        {
            AccessibilityRuntime.NotifyCombatGameOver(win);
            return GameOverRoutine(win);
        }

        /// <summary>
        /// Forces normal time before any result steps, so the waits and transitions that follow are
        /// not paused or sped up. The level's win or lose results are applied in order before the
        /// half-second wait and the scene change.
        /// </summary>
        private IEnumerator GameOverRoutine(bool win)
        {
            Time.timeScale = 1;
            var flags = MissionManagerData.Instance;
            var wait0_5Second = new WaitForSeconds(0.5f);
            if (win)
            {
                AddGameLog("決鬥結束，你贏了");
                if (_combatLevel.WinResult != null)
                {
                    Debug.Log($"win result count: {_combatLevel.WinResult.Length}");
                    foreach (var r in _combatLevel.WinResult)
                    {
                        r.Apply();
                    }
                }

                yield return wait0_5Second;
                yield return LoadNextScene();
            }
            else
            {
                AddGameLog("決鬥結束，你死了");
                if (_combatLevel.LoseResult != null)
                {
                    Debug.Log($"lose result count: {_combatLevel.LoseResult.Length}");
                    foreach (var r in _combatLevel.LoseResult)
                    {
                        r.Apply();
                    }
                }

                yield return wait0_5Second;
                // A lost duel on a dead-end level goes to the game-over scene. Any other loss
                // moves on to the next scene, like a win.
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
    }
}

/*
 * Holds one player run as a ScriptableObject asset: story and scene pointers, temporary scripts,
 * game time, stats, relationships, talents, battle skill slots, upgrade development items and
 * enemy teams, most of them held as references to other data assets. Other code reaches it through
 * the static Instance lookup. ResetData returns the referenced collections and local fields to
 * their defaults, and Load calls it first and then writes the values from a GameSave over them.
 * Save writes the same state back out by appending entries to the GameSave's lists. UpdateGameTime
 * spends rounds, and the swap and restore methods let an upgrade item be replaced for a while,
 * with the displaced item's progress kept in a backup list.
 */
using NaughtyAttributes;
using OBB.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using OBB.Framework.Extensions;
using OBB.Framework.Utils;

namespace Mortal.Core
{
    /// <summary>
    /// Creates the asset from the editor's create menu, and Instance looks up the loaded copy at
    /// runtime.
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/系統/角色數值系統")]
    public class PlayerStatManagerData : ScriptableObject
    {
        /// <summary>
        /// Written by SetStartScript and by Save, but never read back into this field by Load.
        /// </summary>
        [SerializeField, Label("紀錄故事腳本")] private string _startStoryScript = "";
        /// <summary> 目前故事腳本 </summary>
        [SerializeField, Label("目前故事腳本")] private string _currentStoryScript = "";
        /// <summary> 目前場景名稱 </summary>
        [SerializeField, Label("目前場景名稱")] private string _currentScene = string.Empty;
        /// <summary> 目前場景指定KEY </summary>
        [SerializeField, Label("目前場景指定KEY")] private string _currentSceneKey = string.Empty;
        /// <summary> 下一個場景名稱 </summary>
        [SerializeField, Label("下一個場景名稱")] private string _currentNextScene = string.Empty;
        /// <summary> 目前外出節點腳本 </summary>
        [SerializeField, Label("目前外出節點腳本")] private string _currentTravelScript = "";
        /// <summary> 暫存腳本1 </summary>
        [SerializeField, Label("暫存腳本1")] private string _tempScript_1 = "";
        /// <summary> 暫存腳本2 </summary>
        [SerializeField, Label("暫存腳本2")] private string _tempScript_2 = "";
        /// <summary> 暫存腳本3 </summary>
        [SerializeField, Label("暫存腳本3")] private string _tempScript_3 = "";
        /// <summary> 每回合預設行動次數 </summary>
        [SerializeField, Label("每回合預設行動次數")] private int _defaultActionCount = 3;

        /// <summary>
        /// Owns the live GameTime. The GameTime property, the stage-based action limits and the
        /// round advancing all read through this reference, so it must be assigned in the asset.
        /// </summary>
        [SerializeField, Label("遊戲時間")]
        private GameTimeData _gameTimeData = null;
        /// <summary>
        /// Named time entries that SetMissionTime fills in relative to the current time, and that
        /// Save and Load carry as TimeSave records keyed by asset name.
        /// </summary>
        [SerializeField, Label("時間集合")]
        private GameTimeDataCollection _timeCollection = null;

        /// <summary>
        /// Stat container holding the remaining action count, the per-stage extra actions, 門派資產 and
        /// 向心力, among others. ResetActionCount and the round logic read and write it by
        /// GameStatType.
        /// </summary>
        [SerializeField, Label("數值")]
        private PlayerStatData _stats = null;
        [SerializeField, Label("好感度資料")]
        private RelationshipData _relationships = null;
        [SerializeField, Label("天賦")]
        private PlayerTalentDataCollection _talents = null;
        [SerializeField, Label("戰役技能")]
        private BattleSkillDataCollection _battleSkills = null;
        /// <summary>
        /// Iterated by ExecuteFacilityModify at each round advance. It is not reset by ResetData
        /// and is not saved here.
        /// </summary>
        [SerializeField, Label("唐門設施")]
        private FacilityConfigData _facility = null;

        /// <summary>
        /// The full set of poison items. GetUpgradeItem searches it for the 毒術 and 煉丹 types, and
        /// GetUpgradeItemByKey searches it only after the weapon collection.
        /// </summary>
        [Header("毒藥開發")]
        [SerializeField, Label("所有毒藥開發")]
        private UpgradeItemCollectionData _poisonUpgradeItems = null;
        [SerializeField, Label("預設毒術")]
        private UpgradeItemData _defaultUpgradePoison1 = null;
        [SerializeField, Label("預設煉丹")]
        private UpgradeItemData _defaultUpgradePoison2 = null;
        /// <summary> 毒術 </summary>
        [SerializeField, Label("毒術")] private string _currentUpdradePoison1 = "";
        /// <summary> 煉丹 </summary>
        [SerializeField, Label("煉丹")] private string _currentUpdradePoison2 = "";

        /// <summary>
        /// The full set of weapon items, used for the 平射, 拋射, 陷阱, 武器 and 防具 types. The default and
        /// current key fields below follow the same slot order: 1 平射, 2 拋射, 3 陷阱, 4 武器, 5 防具.
        /// </summary>
        [Header("暗器開發")]
        [SerializeField, Label("所有暗器開發")]
        private UpgradeItemCollectionData _weaponUpgradeItems = null;
        [SerializeField, Label("預設平射")]
        private UpgradeItemData _defaultUpgradeWeapon1 = null;
        [SerializeField, Label("預設拋射")]
        private UpgradeItemData _defaultUpgradeWeapon2 = null;
        [SerializeField, Label("預設陷")]
        private UpgradeItemData _defaultUpgradeWeapon3 = null;
        [SerializeField, Label("預設近戰")]
        private UpgradeItemData _defaultUpgradeWeapon4 = null;
        [SerializeField, Label("預設防具")]
        private UpgradeItemData _defaultUpgradeWeapon5 = null;
        /// <summary> 平射 </summary>
        [SerializeField, Label("平射")] private string _currentUpgradeWeapon1 = "";
        /// <summary> 拋射 </summary>
        [SerializeField, Label("拋射")] private string _currentUpgradeWeapon2 = "";
        /// <summary> 陷阱 </summary>
        [SerializeField, Label("陷阱")] private string _currentUpgradeWeapon3 = "";
        /// <summary> 近戰 </summary>
        [SerializeField, Label("近戰")] private string _currentUpgradeWeapon4 = "";
        /// <summary> 防具 </summary>
        [SerializeField, Label("防具")] private string _currentUpgradeWeapon5 = "";

        /// <summary>
        /// Saved progress of items displaced by SwapUpgradeItem. SwapUpgradeItem adds at most one
        /// entry per UpgradeItemType, and RestoreUpgradeItem removes it again.
        /// </summary>
        [Header("暫時替換裝備")]
        /// <summary> 原裝備備份(暫時替換裝備) </summary>
        [SerializeField, Label("原裝備備份")]
        private List<UpgradeItemSave> _upgradeItemBackups = new();

        /// <summary>
        /// Enemy team state. Save stores the current team id and each team's level, people, team
        /// and health values, and Load writes them back by id.
        /// </summary>
        [Header("敵陣門派")]
        [SerializeField, Label("敵陣資料")]
        private BattleTeamData _enemyTeam = null;

        /// <summary>
        /// Four battle skill key slots, numbered from 1. An empty string marks a free slot for
        /// PushPlayerBattleSkill.
        /// </summary>
        [Header("戰役")]
        /// <summary> 技能1 </summary>
        [SerializeField, Label("技能1")] private string _battleSkill_1 = "";
        /// <summary> 技能2 </summary>
        [SerializeField, Label("技能2")] private string _battleSkill_2 = "";
        /// <summary> 技能3 </summary>
        [SerializeField, Label("技能3")] private string _battleSkill_3 = "";
        /// <summary> 技能4 </summary>
        [SerializeField, Label("技能4")] private string _battleSkill_4 = "";

        /// <summary>
        /// Replaced by a new UnityRandomState on reset and loaded from GameSave.FreeRandomState.
        /// Save writes the global UnityEngine.Random.state rather than this field.
        /// </summary>
        [Header("其他")]
        [SerializeField, Label("養成模式隨機狀態")] private UnityRandomState _freeRandomState;
        /// <summary> 新的回合判斷 </summary>
        [SerializeField, Label("新的回合判斷"), ReadOnly] private bool _isNewRound = false;
        /// <summary> 每旬向心力異動 </summary>
        [SerializeField, Label("每旬向心力異動")] private int _stageTeamModify = -2;
        /// <summary> 目前行動初始值 </summary>
        [SerializeField, Label("目前行動初始值"), ReadOnly] private int _currentInitActionCount = 0;

        //--------- 二週目
        /// <summary> 開啟二週目 </summary>
        [SerializeField, Label("開啟二週目")]
        private bool _newGamePlus;

        /// <summary>
        /// Only exposed through AlphaTest. Nothing here reads it.
        /// </summary>
        [SerializeField, Label("Alpha測試")]
        private bool _alphaTest;

        /// <summary>
        /// Inspector button that reseeds Unity's global random generator from the system tick
        /// count. This changes UnityEngine.Random.state, which Save later captures.
        /// </summary>
        [Button("重置 Unity 隨機種子", EButtonEnableMode.Always)]
        private void ResetUnityRandom()
        {
            UnityEngine.Random.InitState(Environment.TickCount);
        }
        
        /// <summary>
        /// Returns whatever GameTime the time data asset holds, so calls made on it act on the
        /// asset's time.
        /// </summary>
        public GameTime GameTime => _gameTimeData.GameTime;
        public PlayerStatData Stats => _stats;
        public RelationshipData Relationships => _relationships;
        public PlayerTalentDataCollection Talents => _talents;
        public BattleTeamData EnemyTeam => _enemyTeam;
        public string CurrentScene => _currentScene;
        /// <summary> 目前故事腳本 </summary>
        public string CurrentStoryScript => _currentStoryScript;
        /// <summary> 目前外出節點腳本 </summary>
        public string CurrentTravelScript => _currentTravelScript;
        public string CurrentSceneKey => _currentSceneKey;
        public string CurrentNextScene => _currentNextScene;
        /// <summary> 目前最大行動值 </summary>
        public int MaxActionCount => _stats.Get(GameStatType.額外行動次數_1).FinalValue + _defaultActionCount;
        /// <summary> 目前剩餘可行動次數 </summary>
        public int CurrentActionCount => _stats.Get(GameStatType.行動次數).FinalValue;
        /// <summary> 養成模式隨機狀態 </summary>
        public UnityRandomState FreeRandomState => _freeRandomState;
        /// <summary> 目前行動初始值 </summary>
        public int CurrentInitActionCount => _currentInitActionCount;
        /// <summary> 新的回合判斷 </summary>
        public bool IsNewRound => _isNewRound;

        /// <summary> 技能1 </summary>
        public string BattleSkill_1 => _battleSkill_1;
        /// <summary> 技能2 </summary>
        public string BattleSkill_2 => _battleSkill_2;
        /// <summary> 技能3 </summary>
        public string BattleSkill_3 => _battleSkill_3;
        /// <summary> 技能4 </summary>
        public string BattleSkill_4 => _battleSkill_4;

        /// <summary> 暫存腳本1 </summary>
        public string TempScript_1 => _tempScript_1;
        /// <summary> 暫存腳本2 </summary>
        public string TempScript_2 => _tempScript_2;
        /// <summary> 暫存腳本3 </summary>
        public string TempScript_3 => _tempScript_3;

        public bool NewGamePlus => _newGamePlus;

        public bool AlphaTest => _alphaTest;

        /// <summary>
        /// Has no initializer, so it stays null until ResetData assigns a new list. ResetData or
        /// Load must run before Save, StorySave or Load's story loop touch it.
        /// </summary>
        public List<string> StoryKeyList { get; private set; }

        /// <summary>
        /// Cached result of the asset lookup. Unity's overloaded bool test treats a destroyed
        /// object as missing, so the lookup runs again in that case.
        /// </summary>
        private static PlayerStatManagerData _instance;
        public static PlayerStatManagerData Instance
        {
            get
            {
                if (!_instance)
                {
                    // Searches every loaded object of this type, including assets not placed in a
                    // scene, and takes the first one. With duplicates loaded, which one wins
                    // depends on the search order.
                    _instance = Resources.FindObjectsOfTypeAll<PlayerStatManagerData>().FirstOrDefault();
                }

                // When no asset is loaded, logs an error and still returns null, so callers get a
                // null reference.
                if (!_instance)
                {
                    UnityEngine.Debug.LogError("PlayerGameStatData instance not exist.");
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns the run to a fresh start. The collection assets are reset first because
        /// ResetActionCount reads the freshly reset stats and ResetUpgradeData re-inits default
        /// items that those collections contain. _gameTimeData is not touched, so the stage used
        /// for the action count is whatever time is currently set.
        /// </summary>
        public void ResetData()
        {
            _stats.Reset();
            _relationships.Reset();
            _talents.Reset();
            _battleSkills.ResetData();
            _weaponUpgradeItems.Reset();
            _poisonUpgradeItems.Reset();
            _enemyTeam.Reset();
            // Also zeroes the mission flag whose value is deducted, as ResetActionCount does at
            // every refill.
            ResetActionCount();
            ResetFreeRandomState();
            ResetUpgradeData();
            ResetBattleSkills();
            // A new list replaces any previous story keys. Load depends on this list existing
            // before it adds saved keys.
            StoryKeyList = new List<string>();
            _timeCollection.ResetData();
            _newGamePlus = false;
        }

        /// <summary> 開發項目 重新初始化 </summary>
        private void ResetUpgradeData()
        {
            // Points each of the seven slots back at its default item's key, then Init resets
            // those default items' progress. Every default item field must be assigned, or the
            // .Key reads throw.
            _currentUpdradePoison1 = _defaultUpgradePoison1.Key;
            _currentUpdradePoison2 = _defaultUpgradePoison2.Key;
            _currentUpgradeWeapon1 = _defaultUpgradeWeapon1.Key;
            _currentUpgradeWeapon2 = _defaultUpgradeWeapon2.Key;
            _currentUpgradeWeapon3 = _defaultUpgradeWeapon3.Key;
            _currentUpgradeWeapon4 = _defaultUpgradeWeapon4.Key;
            _currentUpgradeWeapon5 = _defaultUpgradeWeapon5.Key;

            _defaultUpgradePoison1.Init();
            _defaultUpgradePoison2.Init();

            _defaultUpgradeWeapon1.Init();
            _defaultUpgradeWeapon2.Init();
            _defaultUpgradeWeapon3.Init();
            _defaultUpgradeWeapon4.Init();
            _defaultUpgradeWeapon5.Init();

            // Drops all pending swaps without restoring them, since the items were just
            // re-initialized anyway.
            _upgradeItemBackups.Clear();
        }

        /// <summary> 重置每天隨機數值 </summary>
        public void ResetFreeRandomState()
        {
            // A default-constructed state. No seed is derived here.
            _freeRandomState = new UnityRandomState();
        }

        /// <summary> 設定目前故事腳本 </summary>
        public void SetStoryScript(string script)
        {
            // Logs every script change to the Unity console.
            UnityEngine.Debug.Log("設定故事腳本：" + script);
            _currentStoryScript = script;
        }
        /// <summary> 設定目前外出節點腳本 </summary>
        public void SetTravelScript(string script)
        {
            UnityEngine.Debug.Log("設定外出節點腳本：" + script);
            _currentTravelScript = script;
        }

        /// <summary>
        /// Only this setter and Save use the start script. Load routes the saved start script into
        /// the current story script instead.
        /// </summary>
        public void SetStartScript(string script)
        {
            _startStoryScript = script;
        }

        public void SetCurrentScene(string scene)
        {
            _currentScene = scene;
        }

        public void SetSceneKey(string key)
        {
            _currentSceneKey = key;
        }

        public void SetNextScene(string name)
        {
            _currentNextScene = name;
        }

        //------------- 遊戲時間
        /// <summary>
        /// 設定遊戲時間
        /// </summary>
        public void SetGameTime(int year, int month, MonthStageType stage)
        {
            // Replaces the time object, so any caller holding the previous GameTime keeps the old
            // value.
            _gameTimeData.GameTime = new GameTime(year, month, stage);
        }
        /// <summary>
        /// 更新遊戲時間
        /// </summary>
        public void UpdateGameTime()
        {
            // 如果剩餘行動次數為 0 則更新時間
            if (CurrentActionCount == 0)
            {
                // Advancing must come before ResetActionCount, because GetMaxActionCount reads the
                // new stage to pick which extra action stat applies. The outer test requires
                // exactly zero, so a negative action count does not advance the time.
                GameTime.NextRound();
                ResetActionCount();
                // 進入新的一回合
                _isNewRound = true;

                // 如果是新的月份，刷新商店
                if (GameTime.Stage == MonthStageType.上旬)
                {
                    // The stage is read after advancing, so the shop is rebuilt whenever the round
                    // that begins is 上旬.
                    ShopDatabase.Instance.NewShop();
                }

                // Income is added first, then the 向心力 change. Both run only on the advancing path,
                // once per round.
                ExecuteFacilityModify();

                ExecuteSectionModify();
            }
            else
            {
                // Any call made while actions remain clears the flag. IsNewRound therefore reads
                // true from the advancing call until the next UpdateGameTime call that finds
                // actions left.
                if (IsNewRound)
                {
                    _isNewRound = false;
                }
            }

        }



        /// <summary> 強制進行月底更新(僅限故事腳本使用) </summary>
        public void UpdateGameTimeNextMonth()
        {
            // Advances a month regardless of remaining actions. Unlike UpdateGameTime, it applies
            // no facility income and no 向心力 change.
            GameTime.NextMonth();
            ResetActionCount();
            // 進入新的一回合
            _isNewRound = true;

            // 如果是新的月份，刷新商店
            if (GameTime.Stage == MonthStageType.上旬)
            {
                ShopDatabase.Instance.NewShop();
            }
        }

        /// <summary> 強制進行旬次更新(僅限故事腳本使用) </summary>
        public void UpdateGameTimeNextRound()
        {
            // Same as UpdateGameTime's advancing branch without the zero-action check and without
            // the facility and 向心力 steps.
            GameTime.NextRound();
            ResetActionCount();
            // 進入新的一回合
            _isNewRound = true;

            // 如果是新的月份，刷新商店
            if (GameTime.Stage == MonthStageType.上旬)
            {
                ShopDatabase.Instance.NewShop();
            }
        }

        /// <summary> 重置每日行動次數 </summary>
        public void ResetActionCount()
        {
            // 取得當前階段旬的最大行動次數
            int actionCount = GetMaxActionCount();
            // The flag's State is read as a count of actions to remove from this refill. Example:
            // stage 中旬, 額外行動次數_2 final value 1, default 3, flag State 2 gives 4 - 2 = 2 actions.
            // No clamp is applied, so the result can drop below zero.
            FlagData flag = MissionManagerData.Instance.GetFlag("T0002");
            int nowActionBan = flag.State;
            actionCount -= nowActionBan;
            // 數值設定
            Stats.Set(GameStatType.行動次數, actionCount);
            // Keeps the refill value so callers can compare it with the remaining count to see how
            // many actions were used.
            _currentInitActionCount = actionCount;
            // 重置旗標值
            flag.State = 0;
        }

        /// <summary>
        /// For each facility whose IsActive returns true, adds its total income to the 門派資產 stat
        /// and then runs that facility's ExecuteModify. Inactive facilities are skipped entirely.
        /// </summary>
        public void ExecuteFacilityModify()
        {
            var sectWealth = _stats.Get(GameStatType.門派資產);

            foreach (var item in _facility.Data)
            {
                if (item.IsActive())
                {
                    int value = item.GetTotalIncome();
                    sectWealth.AddValue(value, true);

                    // 設施相關修改後觸發
                    item.ExecuteModify();
                }
            }

        }

        /// <summary>
        /// Applies _stageTeamModify, -2 by default, to 向心力 once per round advance. Any nonzero flag
        /// State skips it.
        /// </summary>
        public void ExecuteSectionModify()
        {
            // 如果有啟用 E1-1-000 則關閉此項影響
            if(MissionManagerData.Instance.GetFlag("E11000").State == 0)
            {
                // Any change at all is added, so setting the field to 0 in the asset turns the
                // per-round change off.
                _stats.Get(GameStatType.向心力).AddValue(_stageTeamModify, true);
            }
        }

        //------------ 開發項目相關
        /// <summary> 取得目前開發項目 </summary>
        /// <param name="itemType"></param>
        /// <returns></returns>
        public UpgradeItemData GetUpgradeItem(UpgradeItemType itemType)
        {
            // Resolves the slot's key first. An empty current key falls back to the default item's
            // key, so a slot cleared with an empty key still yields its default. An itemType
            // outside the seven cases leaves the key empty and the method returns null.
            string key = "";
            switch (itemType)
            {
                case UpgradeItemType.毒術:
                    key = string.IsNullOrEmpty(_currentUpdradePoison1) ? _defaultUpgradePoison1.Key : _currentUpdradePoison1;
                    break;
                case UpgradeItemType.煉丹:
                    key = string.IsNullOrEmpty(_currentUpdradePoison2) ? _defaultUpgradePoison2.Key : _currentUpdradePoison2;
                    break;
                case UpgradeItemType.平射:
                    key = string.IsNullOrEmpty(_currentUpgradeWeapon1) ? _defaultUpgradeWeapon1.Key : _currentUpgradeWeapon1;
                    break;
                case UpgradeItemType.拋射:
                    key = string.IsNullOrEmpty(_currentUpgradeWeapon2) ? _defaultUpgradeWeapon2.Key : _currentUpgradeWeapon2;
                    break;
                case UpgradeItemType.陷阱:
                    key = string.IsNullOrEmpty(_currentUpgradeWeapon3) ? _defaultUpgradeWeapon3.Key : _currentUpgradeWeapon3;
                    break;
                case UpgradeItemType.武器:
                    key = string.IsNullOrEmpty(_currentUpgradeWeapon4) ? _defaultUpgradeWeapon4.Key : _currentUpgradeWeapon4;
                    break;
                case UpgradeItemType.防具:
                    key = string.IsNullOrEmpty(_currentUpgradeWeapon5) ? _defaultUpgradeWeapon5.Key : _currentUpgradeWeapon5;
                    break;
            }

            UpgradeItemData item = null;
            // Each type is looked up only in its own collection. Example: 平射 with an empty
            // _currentUpgradeWeapon1 uses _defaultUpgradeWeapon1.Key and searches
            // _weaponUpgradeItems.
            if (!string.IsNullOrEmpty(key))
            {
                switch (itemType)
                {
                    case UpgradeItemType.毒術:
                    case UpgradeItemType.煉丹:
                        item = _poisonUpgradeItems.Get(key);
                        break;
                    case UpgradeItemType.平射:
                    case UpgradeItemType.拋射:
                    case UpgradeItemType.陷阱:
                    case UpgradeItemType.武器:
                    case UpgradeItemType.防具:
                        item = _weaponUpgradeItems.Get(key);
                        break;
                }
            }

            return item;
        }

        /// <summary>
        /// Stores the key without checking that it exists. An empty key makes GetUpgradeItem fall
        /// back to the slot's default.
        /// </summary>
        public void SetCurrentUpgradeItem(UpgradeItemType itemType, string key)
        {
            switch (itemType)
            {
                case UpgradeItemType.毒術:
                    _currentUpdradePoison1 = key;
                    break;
                case UpgradeItemType.煉丹:
                    _currentUpdradePoison2 = key;
                    break;
                case UpgradeItemType.平射:
                    _currentUpgradeWeapon1 = key;
                    break;
                case UpgradeItemType.拋射:
                    _currentUpgradeWeapon2 = key;
                    break;
                case UpgradeItemType.陷阱:
                    _currentUpgradeWeapon3 = key;
                    break;
                case UpgradeItemType.武器:
                    _currentUpgradeWeapon4 = key;
                    break;
                case UpgradeItemType.防具:
                    _currentUpgradeWeapon5 = key;
                    break;
            }
        }

        /// <summary>
        /// Returns null for a null or empty key. Otherwise it searches the weapon collection first,
        /// so a key present in both collections resolves to the weapon item.
        /// </summary>
        public UpgradeItemData GetUpgradeItemByKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            UpgradeItemData item = _weaponUpgradeItems.Get(key);
            if (item == null)
            {
                item = _poisonUpgradeItems.Get(key);
            }

            return item;
        }

        /// <summary>
        /// Equips the item with the given key in whichever slot its own ItemType names, so the
        /// caller does not choose the slot. Returns false, with a warning, when the key resolves to
        /// no item.
        /// </summary>
        public bool SwapUpgradeItem(string key, int level = -1)
        {
            UpgradeItemData target = GetUpgradeItemByKey(key);
            if (target == null)
            {
                UnityEngine.Debug.LogWarning($"替換裝備失敗，找不到裝備 {key}");
                return false;
            }

            UpgradeItemType itemType = target.ItemType;
            UpgradeItemData previous = GetUpgradeItem(itemType);
            // Only the first swap on a type is backed up. Later swaps keep that entry, so
            // restoring always returns to the item that was equipped before any swap.
            if (previous != null && GetUpgradeItemBackup(itemType) == null)
            {
                _upgradeItemBackups.Add(new UpgradeItemSave()
                {
                    Key = previous.Key,
                    CurrentLevel = previous.CurrentLevel,
                    CurrentPoints = previous.CurrentPoints,
                    AlreadyDevelop = previous.AlreadyDevelop
                });
            }

            // The default of -1 keeps the target's current progress. Any level of 0 or more is
            // clamped to the range from 0 to LevelCounts, with points set to 0 and the third
            // argument true. For example, a level of 7 with LevelCounts 5 becomes 5.
            if (level >= 0)
            {
                target.Setup(Mathf.Clamp(level, 0, target.LevelCounts), 0, true);
            }

            // The backup stores a copy of the previous item's values, so later changes to that
            // item do not alter what restoring puts back.
            SetCurrentUpgradeItem(itemType, target.Key);
            return true;
        }

        /// <summary>
        /// Returns false when the type has no backup. Otherwise the temporary item is
        /// re-initialized unless it is the backed-up one, the backed-up item's progress and the
        /// slot key are restored, and the backup entry is removed.
        /// </summary>
        public bool RestoreUpgradeItem(UpgradeItemType itemType)
        {
            // GetUpgradeItemBackup only returns entries whose key resolves to an item, so the item
            // lookup by backup.Key further down finds one.
            UpgradeItemSave backup = GetUpgradeItemBackup(itemType);
            if (backup == null)
            {
                return false;
            }

            // 若目前裝備不是備份的那一把，先歸零
            UpgradeItemData current = GetUpgradeItem(itemType);
            // Re-initializing the temporary item means its progress is lost when the swap ends.
            // When the backed-up item is equipped again, it is simply overwritten from the backup.
            if (current != null && current.Key != backup.Key)
            {
                current.Init();
            }

            // 還原本來這類別的當前 key 與等級
            GetUpgradeItemByKey(backup.Key).Setup(backup.CurrentLevel, backup.CurrentPoints, backup.AlreadyDevelop);
            SetCurrentUpgradeItem(itemType, backup.Key);
            // Removes the exact entry instance that was found, leaving backups of other types in
            // place.
            _upgradeItemBackups.Remove(backup);
            return true;
        }

        public void RestoreAllUpgradeItems()
        {
            // Loops over a copy because RestoreUpgradeItem removes entries from the list while
            // this loop runs.
            foreach (UpgradeItemSave backup in _upgradeItemBackups.ToList())
            {
                UpgradeItemData data = GetUpgradeItemByKey(backup.Key);
                if (data != null)
                {
                    // Restores by the type of the backup's own item. With at most one backup per
                    // type, each pass handles one entry.
                    RestoreUpgradeItem(data.ItemType);
                }
            }

            // Entries whose key no longer resolves are skipped by the loop and dropped here
            // without being applied.
            _upgradeItemBackups.Clear();
        }

        /// <summary>
        /// True while a swap on this type is pending a restore.
        /// </summary>
        public bool HasSwappedUpgradeItem(UpgradeItemType itemType)
        {
            return GetUpgradeItemBackup(itemType) != null;
        }

        /// <summary>
        /// Linear scan that resolves each backup's key to learn its type and returns the first
        /// match. Backups whose key resolves to no item never match any type.
        /// </summary>
        private UpgradeItemSave GetUpgradeItemBackup(UpgradeItemType itemType)
        {
            foreach (var backup in _upgradeItemBackups)
            {
                UpgradeItemData data = GetUpgradeItemByKey(backup.Key);
                if (data != null && data.ItemType == itemType)
                {
                    return backup;
                }
            }

            return null;
        }

        //------------ 行動
        public void SetNewRound(bool value)
        {
            // Sets the flag directly, with none of UpdateGameTime's time logic.
            _isNewRound = value;
        }
        //------------ 戰役技能
        public void ResetBattleSkills()
        {
            // Empties the four slot keys only. Each skill's active flag and level stay as they are
            // in _battleSkills.
            _battleSkill_1 = "";
            _battleSkill_2 = "";
            _battleSkill_3 = "";
            _battleSkill_4 = "";
        }

        /// <summary>
        /// Slots are numbered 1 to 4, and any other index is ignored without error.
        /// </summary>
        public void SetPlayerBattleSkill(int index, string key)
        {
            switch (index)
            {
                case 1:
                    _battleSkill_1 = key;
                    break;
                case 2:
                    _battleSkill_2 = key;
                    break;
                case 3:
                    _battleSkill_3 = key;
                    break;
                case 4:
                    _battleSkill_4 = key;
                    break;
                default:
                    break;
            }
        }

        /// <summary> 判斷玩家身上空的技能槽，依序將技能加入，隨技能解鎖依順序決定順序 </summary>
        public void PushPlayerBattleSkill(string key)
        {
            // Fills the lowest empty slot. When all four are filled the key is dropped silently,
            // and duplicates are not checked here.
            if (string.IsNullOrEmpty(_battleSkill_1))
            {
                _battleSkill_1 = key;
                return;
            }

            if (string.IsNullOrEmpty(_battleSkill_2))
            {
                _battleSkill_2 = key;
                return;
            }

            if (string.IsNullOrEmpty(_battleSkill_3))
            {
                _battleSkill_3 = key;
                return;
            }

            if (string.IsNullOrEmpty(_battleSkill_4))
            {
                _battleSkill_4 = key;
                return;
            }
        }

        /// <summary>
        /// Applies the flag to every skill in the collection, with no condition checked.
        /// </summary>
        public void SetAllBattleSkillActive(bool active)
        {
            foreach (var data in _battleSkills.List)
            {
                data.SetActive(active);
            }
        }

        /// <summary> 檢查是否符合條件解鎖主角技能欄 </summary>
        public void UpdateBattleSkillActive()
        {
            // Clears every skill first, so the loop's result depends only on which conditions pass
            // now. Skills that fail stay in their slots but are left inactive.
            SetAllBattleSkillActive(false);

            foreach (var data in _battleSkills.List)
            {
                // Short-circuits, so Check is not called when Condition is false or missing.
                if (data.Condition && data.Check())
                {
                    data.SetActive(true);
                    // Pushes only keys that are in no slot yet, so newly unlocked skills fill free
                    // slots in collection order.
                    if (data.Key != _battleSkill_1 && data.Key != _battleSkill_2 && data.Key != _battleSkill_3 && data.Key != _battleSkill_4)
                    {
                        PushPlayerBattleSkill(data.Key);
                    }
                }
            }
        }

        /// <summary>
        /// An unknown key is ignored. The same holds for SetBattleSkillLevel.
        /// </summary>
        public void SetBattleSkillActive(string key, bool active)
        {
            BattleSkillData data = _battleSkills.GetByKey(key);
            if (data != null)
            {
                data.SetActive(active);
            }
        }

        /// <summary> 強制套用戰役等級 </summary>
        public void SetBattleSkillLevel(string key, int level)
        {
            BattleSkillData data = _battleSkills.GetByKey(key);
            if (data != null)
            {
                data.SetLevel(level);
            }
        }

        /// <summary>
        /// Same 1-based mapping as the battle skill slots. GetTempScript returns an empty string
        /// for an index outside 1 to 3.
        /// </summary>
        public void SetTempScript(int index, string name)
        {
            switch (index)
            {
                case 1:
                    _tempScript_1 = name;
                    break;
                case 2:
                    _tempScript_2 = name;
                    break;
                case 3:
                    _tempScript_3 = name;
                    break;
                default:
                    break;
            }
        }

        public string GetTempScript(int index)
        {
            switch (index)
            {
                case 1:
                    return _tempScript_1;
                case 2:
                    return _tempScript_2;
                case 3:
                    return _tempScript_3;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Sets the named time entry to the current time plus an offset. An unknown name does
        /// nothing, and zero or negative offsets leave that part unchanged.
        /// </summary>
        public void SetMissionTime(string name, int year, int month, int stage)
        {
            var nowTime = GameTime;
            var timeData = _timeCollection.Get(name);

            if (timeData != null)
            {
                // Starts from a new GameTime built from the current values, so advancing the entry
                // does not move the game's own time.
                timeData.GameTime = new Core.GameTime(nowTime.Year, nowTime.Month, nowTime.Stage);

                // Runs NextMonth once per requested month, then puts Stage back to the current
                // stage. Example: month 2 calls NextMonth twice, then restores the starting stage
                // before any round offset is applied.
                if (month > 0)
                {
                    for (int i = 0; i < month; i++)
                    {
                        timeData.GameTime.NextMonth();
                    }

                    timeData.GameTime.Stage = nowTime.Stage;
                }

                // Runs NextRound once per requested round, counting from the stage restored above.
                if (stage > 0)
                {
                    for (int i = 0; i < stage; i++)
                    {
                        timeData.GameTime.NextRound();
                    }
                }
           
            }
        }

        /// <summary> 回傳目前階段最大行動次數 </summary>
        public int GetMaxActionCount()
        {
            // Adds one of three extra action stats to the default count, depending on the current
            // stage. For 下旬 with 額外行動次數_3 at 2 and a default of 3, the result is 5. Any other
            // stage value returns 0.
            GameTime gameTime = GameTime;

            int actionCount = 0;
            switch (gameTime.Stage)
            {
                case MonthStageType.上旬:
                    actionCount = Stats.Get( GameStatType.額外行動次數_1).FinalValue + _defaultActionCount;
                    break;
                case MonthStageType.中旬:
                    actionCount = Stats.Get(GameStatType.額外行動次數_2).FinalValue + _defaultActionCount;
                    break;
                case MonthStageType.下旬:
                    actionCount = Stats.Get(GameStatType.額外行動次數_3).FinalValue + _defaultActionCount;
                    break;
            }

            return actionCount;
        }

        //===============================================================================================
        /// <summary> 將資料儲存在 gameSave 中 </summary>
        public void Save(GameSave gameSave)
        {
            // Every block below appends to the GameSave's lists, so the caller must pass a
            // GameSave whose lists are non-null and, normally, empty.
            gameSave.StartStoryScript = _startStoryScript;
            gameSave.CurrentScene = _currentScene;
            gameSave.CurrentSceneKey = _currentSceneKey;
            gameSave.CurrentNextScene = _currentNextScene;
            gameSave.CurrentTravelScript = _currentTravelScript;

            gameSave.TempScript1 = _tempScript_1;
            gameSave.TempScript2 = _tempScript_2;
            gameSave.TempScript3 = _tempScript_3;

            //--------- GameTime
            gameSave.CurrentYear = _gameTimeData.GameTime.Year;
            gameSave.CurrentMonth = _gameTimeData.GameTime.Month;
            gameSave.CurrentStage = _gameTimeData.GameTime.Stage;
            gameSave.CurrentDayEnvironment = _gameTimeData.GameTime.DayEnvironment;

            // Captures the global Unity random state, not _freeRandomState. JsonUtility converts
            // it to UnityRandomState by matching serialized field names.
            gameSave.FreeRandomState = JsonUtility.FromJson<UnityRandomState>(JsonUtility.ToJson(UnityEngine.Random.state));

            gameSave.NewGamePlus = _newGamePlus;
            //---------
            //------- 技能
            gameSave.BattleSkill_1 = _battleSkill_1;
            gameSave.BattleSkill_2 = _battleSkill_2;
            gameSave.BattleSkill_3 = _battleSkill_3;
            gameSave.BattleSkill_4 = _battleSkill_4;

            // Stores the stat's Value, not its FinalValue, keyed by the enum's string value. Load
            // parses the key back and skips any key that no longer parses.
            foreach (var stat in _stats.List)
            {
                string key = stat.StatType.GetStringValue();
                gameSave.Stats.Add(new StatSave()
                {
                    Key = key,
                    Value = stat.Value
                });
            }

            foreach (var item in _relationships.List)
            {
                string key = item.Type.GetStringValue();
                gameSave.Relationships.Add(new RelationshipSave()
                {
                    Key = key,
                    Value = item.Value,
                    Active = item.Active
                });
            }

            // Only talents above level 0 are written. Load relies on ResetData to bring every
            // talent left out back to its default.
            foreach (var item in _talents.List)
            {
                // 有投過點的天賦才會被記錄
                if (item.Level > 0)
                {
                    gameSave.Talents.Add(new TalentSave()
                    {
                        Id = item.Id,
                        Level = item.Level
                    });
                }
            }

            // All skills are written, with key, level and active flag, whatever their state.
            foreach (var item in _battleSkills.List)
            {
                gameSave.BattleSkills.Add(new BattleSkillSave()
                {
                    Key = item.Key,
                    Level = item.Level,
                    Active = item.Active
                });
            }

            //------------- 開發項目相關
            // CurrentUpgrade
            gameSave.CurrentUpgradePoison1 = _currentUpdradePoison1;
            gameSave.CurrentUpgradePoison2 = _currentUpdradePoison2;

            // Every poison item's progress is written, not only the equipped ones. Each item's
            // level therefore survives swaps and reloads.
            foreach (var item in _poisonUpgradeItems.List)
            {
                gameSave.PoisonUpgradeItem.Add(new UpgradeItemSave()
                {
                    Key = item.Key,
                    CurrentLevel = item.CurrentLevel,
                    CurrentPoints = item.CurrentPoints,
                    AlreadyDevelop = item.AlreadyDevelop
                });
            }

            gameSave.CurrentUpgradeWeapon1 = _currentUpgradeWeapon1;
            gameSave.CurrentUpgradeWeapon2 = _currentUpgradeWeapon2;
            gameSave.CurrentUpgradeWeapon3 = _currentUpgradeWeapon3;
            gameSave.CurrentUpgradeWeapon4 = _currentUpgradeWeapon4;
            gameSave.CurrentUpgradeWeapon5 = _currentUpgradeWeapon5;
            foreach (var item in _weaponUpgradeItems.List)
            {
                gameSave.WeaponUpgradeItem.Add(new UpgradeItemSave()
                {
                    Key = item.Key,
                    CurrentLevel = item.CurrentLevel,
                    CurrentPoints = item.CurrentPoints,
                    AlreadyDevelop = item.AlreadyDevelop
                });
            }

            // 暫時替換裝備備份
            foreach (var backup in _upgradeItemBackups)
            {
                // Writes copies of the pending swap backups, so a game saved mid-swap can still be
                // restored after loading.
                gameSave.UpgradeItemBackups.Add(new UpgradeItemSave()
                {
                    Key = backup.Key,
                    CurrentLevel = backup.CurrentLevel,
                    CurrentPoints = backup.CurrentPoints,
                    AlreadyDevelop = backup.AlreadyDevelop
                });
            }

            //-------------敵陣門派
            gameSave.CurrentEnemyTeamId = _enemyTeam.CurrentTeam;
            // The current team id is written first, then each team's four values keyed by Id.
            foreach (var item in _enemyTeam.List)
            {
                gameSave.EnemyTeams.Add(new EnemyTeamSave()
                {
                    Id = item.Id,
                    Level = item.Level.Value,
                    People = item.People.Value,
                    Team = item.Team.Value,
                    DefaultBattleHP = item.DefaultPeopleHealth.Value
                });
            }

            //-------------
            foreach (var item in StoryKeyList)
            {
                // Each story key becomes one StorySave entry.
                gameSave.StorySave.Add(new StorySave()
                {
                    Key = item
                });
            }

            //------------時間
            foreach (var item in _timeCollection.List)
            {
                // Keyed by the asset's name, the same name SetMissionTime uses for lookup.
                gameSave.TimeSave.Add(new TimeSave()
                {
                    Name = item.name,
                    Year = item.GameTime.Year,
                    Month = item.GameTime.Month,
                    Stage = item.GameTime.Stage
                });
            }

        }

        /// <summary>
        /// Appends only the story keys, into a LegendSave rather than a GameSave. StoryKeyList must
        /// already exist.
        /// </summary>
        public void StorySave(LegendSave gameSave)
        {
            foreach (var item in StoryKeyList)
            {
                gameSave.Story.Add(new StorySave()
                {
                    Key = item
                });
            }
        }

        /// <summary>
        /// Direct setter. ResetData clears it and Load sets it from the save.
        /// </summary>
        public void SetNewGamePlus(bool value)
        {
            _newGamePlus = value;
        }

        /// <summary> 從 gameSave 中讀取資料 </summary>
        public void Load(GameSave gameSave)
        {
            // Resets everything first, so any data missing from the save stays at its defaults. It
            // also creates the StoryKeyList that the loop near the end adds to.
            ResetData();

            // Writes the saved start script into the current story script through the logging
            // setter. _startStoryScript itself keeps the value ResetData left.
            SetStoryScript(gameSave.StartStoryScript);
            _currentScene = gameSave.CurrentScene;
            _currentSceneKey = gameSave.CurrentSceneKey;
            _currentNextScene = gameSave.CurrentNextScene;
            _currentTravelScript = gameSave.CurrentTravelScript;

            _tempScript_1 = gameSave.TempScript1;
            _tempScript_2 = gameSave.TempScript2;
            _tempScript_3 = gameSave.TempScript3;

            // Builds a new GameTime from the saved year, month and stage, and then sets the day
            // environment on it separately.
            _gameTimeData.GameTime = new GameTime(gameSave.CurrentYear, gameSave.CurrentMonth, gameSave.CurrentStage);
            _gameTimeData.GameTime.DayEnvironment = gameSave.CurrentDayEnvironment;

            // Takes the saved random state into this field. The global UnityEngine.Random.state is
            // not set here.
            _freeRandomState = gameSave.FreeRandomState;

            _newGamePlus = gameSave.NewGamePlus;
            //---------
            //------- 技能
            _battleSkill_1 = gameSave.BattleSkill_1;
            _battleSkill_2 = gameSave.BattleSkill_2;
            _battleSkill_3 = gameSave.BattleSkill_3;
            _battleSkill_4 = gameSave.BattleSkill_4;

            // Keys that do not parse to a GameStatType are skipped without error.
            foreach (var item in gameSave.Stats)
            {
                GameStatType type = default;
                if (EnumUtils.TryParseByStringValue(item.Key, out type))
                {
                    _stats.Set(type, item.Value);
                }
            }

            // The parsed type is passed straight to _relationships.Get, so every saved
            // relationship type needs an entry in that asset.
            foreach (var item in gameSave.Relationships)
            {
                RelationshipStatType type = default;
                if (EnumUtils.TryParseByStringValue(item.Key, out type))
                {
                    var data = _relationships.Get(type);
                    data.SetValue(item.Value);
                    data.SetActive(item.Active);
                }
            }

            // Older saves without talent or skill lists keep the ResetData defaults.
            if (gameSave.Talents != null)
            {
                foreach (var item in gameSave.Talents)
                {
                    var id = item.Id;
                    _talents.Set(id, item.Level);
                }
            }

            if (gameSave.BattleSkills != null)
            {
                foreach (var item in gameSave.BattleSkills)
                {
                    _battleSkills.Set(item.Key, item.Active, item.Level);
                }
            }

            // CurrentUpgrade
            _currentUpdradePoison1 = gameSave.CurrentUpgradePoison1;
            // The current keys are restored as saved. An empty key falls back to the default item
            // when read through GetUpgradeItem.
            _currentUpdradePoison2 = gameSave.CurrentUpgradePoison2;
            // Writes each saved item's level, points and develop flag into the collection by key.
            foreach (var item in gameSave.PoisonUpgradeItem)
            {
                _poisonUpgradeItems.Set(item.Key, item.CurrentLevel, item.CurrentPoints, item.AlreadyDevelop);
            }

            _currentUpgradeWeapon1 = gameSave.CurrentUpgradeWeapon1;
            _currentUpgradeWeapon2 = gameSave.CurrentUpgradeWeapon2;
            _currentUpgradeWeapon3 = gameSave.CurrentUpgradeWeapon3;
            _currentUpgradeWeapon4 = gameSave.CurrentUpgradeWeapon4;
            _currentUpgradeWeapon5 = gameSave.CurrentUpgradeWeapon5;
            // Same as the poison loop, applied to the weapon collection.
            foreach (var item in gameSave.WeaponUpgradeItem)
            {
                _weaponUpgradeItems.Set(item.Key, item.CurrentLevel, item.CurrentPoints, item.AlreadyDevelop);
            }

            // Copies into a new list, so adding or removing backups later does not change the save
            // object's list. The entries themselves are shared.
            _upgradeItemBackups = gameSave.UpgradeItemBackups != null
                ? new List<UpgradeItemSave>(gameSave.UpgradeItemBackups)
                : new List<UpgradeItemSave>();

            // 敵陣門派
            _enemyTeam.SetCurrentTeam(gameSave.CurrentEnemyTeamId);
            // Teams whose id is unknown to _enemyTeam are skipped.
            foreach (var item in gameSave.EnemyTeams)
            {
                var teamData = _enemyTeam.Get(item.Id);
                if (teamData != null)
                {
                    teamData.Level.SetValue(item.Level);
                    teamData.People.SetValue(item.People);
                    teamData.Team.SetValue(item.Team);
                    teamData.DefaultPeopleHealth.SetValue(item.DefaultBattleHP);
                }
            }

            // Appends to the new list created by ResetData.
            if (gameSave.StorySave != null)
            {
                foreach (var item in gameSave.StorySave)
                {
                    StoryKeyList.Add(item.Key);
                }
            }

            // Each TimeSave is handed to the collection, which matches it to an entry.
            if(gameSave.TimeSave != null)
            {
                foreach(var item in gameSave.TimeSave)
                {
                    _timeCollection.Load(item);
                }
            }
        }
    }
}

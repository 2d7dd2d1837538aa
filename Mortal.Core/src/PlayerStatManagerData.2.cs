/*
 * Holds the player's run state as one Unity asset, reached through a lazily found static Instance:
 * story, travel and temporary script names, current and next scene, the game clock, stats,
 * relationships, talents, battle skills, upgrade picks, enemy teams and mission timers. ResetData
 * returns the sub-collections to their defaults and rebuilds the action count, and Load calls it
 * first and then overlays a GameSave, while Save writes the same pieces back out. UpdateGameTime
 * drives the round loop: when the 行動次數 stat reaches zero it advances the clock, refills actions,
 * restocks the shop at 上旬 and applies facility income and the per-stage 向心力 change.
 */
using OBB.Framework;
using OBB.Framework.Extensions;
using OBB.Framework.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 玩家數值管理
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/系統/角色數值系統")]
    public class PlayerStatManagerData : ScriptableObject
    {
        #region Inspector欄位

        /// <summary>
        /// 紀錄故事腳本
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("紀錄故事腳本")]
        private string _startStoryScript = "";
        /// <summary>
        /// 目前故事腳本 (有存讀檔)
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("目前故事腳本")]
        private string _currentStoryScript = "";

        /// <summary>
        /// 目前場景
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("目前場景名稱")]
        private string _currentScene = string.Empty;
        /// <summary>
        /// 目前場景key
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("目前場景指定KEY")]
        private string _currentSceneKey = string.Empty;

        /// <summary>
        /// 下一個場景
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("下一個場景名稱")]
        private string _currentNextScene = string.Empty;

        /// <summary>
        /// 目前外出節點腳本 (設定為該腳本後，會啟用傳送功能)
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("目前外出節點腳本")]
        private string _currentTravelScript = "";

        /// <summary>
        /// 暫存腳本
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("暫存腳本1")]
        private string _tempScript_1 = "";
        /// <summary>
        /// Second and third temporary script slots; SetTempScript and GetTempScript address them as
        /// indexes 2 and 3, and Save and Load carry them with the other script names.
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("暫存腳本2")]
        private string _tempScript_2 = "";
        [SerializeField, NaughtyAttributes.Label("暫存腳本3")]
        private string _tempScript_3 = "";

        /// <summary>
        /// 遊戲時間
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("遊戲時間")]
        private GameTimeData _gameTimeData;

        /// <summary>
        /// 時間集合
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("時間集合")]
        private GameTimeDataCollection _timeCollection;

        /// <summary>
        /// 數值
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("數值")]
        private PlayerStatData _stats;

        /// <summary>
        /// 好感度資料
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("好感度資料")]
        private RelationshipData _relationships;

        /// <summary>
        /// 天賦
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("天賦")]
        private PlayerTalentDataCollection _talents;

        /// <summary>
        /// 戰役技能
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("戰役技能")]
        private BattleSkillDataCollection _battleSkills;

        /// <summary>
        /// 唐門設施
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("唐門設施")]
        private FacilityConfigData _facility;

        /// <summary>
        /// 每回合預設行動次數
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("每回合預設行動次數")]
        private int _defaultActionCount = 3;

        /// <summary>
        /// 每旬向心力異動
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("每旬向心力異動")]
        private int _stageTeamModify = -2;

#region 已開發物品

        /// <summary>
        /// 已開發毒藥物品
        /// </summary>
        [Header("毒藥開發")]

        [SerializeField, NaughtyAttributes.Label("所有毒藥開發")]
        private UpgradeItemCollectionData _poisonUpgradeItems;

        /// <summary>
        /// Default items per upgrade slot: ResetUpgradeData copies each Key into the matching
        /// current-key field below and calls Init on it, and GetUpgradeItem falls back to this Key
        /// whenever the current key is empty. Every one of them must be assigned, since ResetData
        /// dereferences each.
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("預設毒術")]
        private UpgradeItemData _defaultUpgradePoison1;
        [SerializeField, NaughtyAttributes.Label("預設煉丹")]
        private UpgradeItemData _defaultUpgradePoison2;


        /// <summary>
        /// Currently selected upgrade keys; an empty string means the matching default item is
        /// used. The 毒術 and 煉丹 keys are looked up in _poisonUpgradeItems.
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("毒術")]
        private string _currentUpdradePoison1 = "";
        [SerializeField, NaughtyAttributes.Label("煉丹")]
        private string _currentUpdradePoison2 = "";

        /// <summary>
        /// 已開發暗器物品
        /// </summary>
        [Header("暗器開發")]

        [SerializeField, NaughtyAttributes.Label("所有暗器開發")]
        private UpgradeItemCollectionData _weaponUpgradeItems;

        [SerializeField, NaughtyAttributes.Label("預設平射")]
        private UpgradeItemData _defaultUpgradeWeapon1;
        [SerializeField, NaughtyAttributes.Label("預設拋射")]
        private UpgradeItemData _defaultUpgradeWeapon2;
        [SerializeField, NaughtyAttributes.Label("預設陷")]
        private UpgradeItemData _defaultUpgradeWeapon3;
        [SerializeField, NaughtyAttributes.Label("預設近戰")]
        private UpgradeItemData _defaultUpgradeWeapon4;
        [SerializeField, NaughtyAttributes.Label("預設防具")]
        private UpgradeItemData _defaultUpgradeWeapon5;

        /// <summary>
        /// Current keys for the five weapon-side slots, looked up in _weaponUpgradeItems;
        /// UpgradeItemType.武器 maps to slot 4 here. An empty string means the matching default item.
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("平射")]
        private string _currentUpgradeWeapon1 = "";
        [SerializeField, NaughtyAttributes.Label("拋射")]
        private string _currentUpgradeWeapon2 = "";
        [SerializeField, NaughtyAttributes.Label("陷阱")]
        private string _currentUpgradeWeapon3 = "";
        [SerializeField, NaughtyAttributes.Label("近戰")]
        private string _currentUpgradeWeapon4 = "";
        [SerializeField, NaughtyAttributes.Label("防具")]
        private string _currentUpgradeWeapon5 = "";

#endregion

        /// <summary>
        /// Editor button that reseeds UnityEngine.Random from Environment.TickCount, the
        /// milliseconds since system start, so repeated presses give different seeds.
        /// </summary>
        [NaughtyAttributes.Button("重置 Unity 隨機種子", NaughtyAttributes.EButtonEnableMode.Always)]
        void ResetUnityRandom()
        {
            UnityEngine.Random.InitState(Environment.TickCount);
        }

        [Header("敵陣門派")]

        /// <summary>
        /// 敵陣資料
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("敵陣資料")]
        private BattleTeamData _enemyTeam;

        /// <summary>
        /// Four equipped battle skill keys; an empty string marks a free slot, which
        /// PushPlayerBattleSkill fills in order from 1 to 4.
        /// </summary>
        [Header("戰役")]
        [SerializeField, NaughtyAttributes.Label("技能1")]
        private string _battleSkill_1 = "";
        [SerializeField, NaughtyAttributes.Label("技能2")]
        private string _battleSkill_2 = "";
        [SerializeField, NaughtyAttributes.Label("技能3")]
        private string _battleSkill_3 = "";
        [SerializeField, NaughtyAttributes.Label("技能4")]
        private string _battleSkill_4 = "";

        /// <summary>
        /// _freeRandomState below is only stored and handed back through FreeRandomState:
        /// ResetFreeRandomState replaces it with a new UnityRandomState and Load copies it from the
        /// save, while Save writes the live UnityEngine.Random.state instead of this field.
        /// </summary>
        [Header("其他")]
        /// <summary>
        /// 養成模式隨機狀態
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("養成模式隨機狀態")]
        private UnityRandomState _freeRandomState;

        /// <summary>
        /// 開啟二週目
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("開啟二週目")]
        private bool _newGamePlus;

        /// <summary>
        /// 是否為新回合
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("新的回合判斷"), NaughtyAttributes.ReadOnly]
        private bool _isNewRound;

        /// <summary>
        /// 目前行動初始值
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("目前行動初始值"), NaughtyAttributes.ReadOnly]
        private int _currentInitActionCount;

        /// <summary>
        /// Alpha測試
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("Alpha測試")]
        private bool _alphaTest = false;

        #endregion

        #region Runtime欄位

        /// <summary>
        /// 故事關鍵字清單.
        /// </summary>
        public List<string> StoryKeyList { get; private set; }

        #endregion

        #region 屬性

        /// <summary>
        /// 遊戲時間
        /// </summary>
        public GameTime GameTime => _gameTimeData.GameTime;

        /// <summary>
        /// 數值
        /// </summary>
        public PlayerStatData Stats => _stats;

        /// <summary>
        /// 角色關係
        /// </summary>
        public RelationshipData Relationships => _relationships;

        /// <summary>
        /// 角色天賦資料
        /// </summary>
        public PlayerTalentDataCollection Talents => _talents;

        /// <summary>
        /// 敵陣數值
        /// </summary>
        public BattleTeamData EnemyTeam => _enemyTeam;

        /// <summary>
        /// 目前場景
        /// </summary>
        public string CurrentScene => _currentScene;

        /// <summary>
        /// 目前故事腳本
        /// </summary>
        public string CurrentStoryScript => _currentStoryScript;

        /// <summary>
        /// 目前外出節點腳本
        /// </summary>
        public string CurrentTravelScript => _currentTravelScript;

        /// <summary>
        /// 目前場景key
        /// </summary>
        public string CurrentSceneKey => _currentSceneKey;

        /// <summary>
        /// 下一個場景
        /// </summary>
        public string CurrentNextScene => _currentNextScene;

        /// <summary>
        /// 最大行動次數
        /// </summary>
        public int MaxActionCount => _stats.Get(GameStatType.額外行動次數_1).FinalValue + _defaultActionCount;

        /// <summary>
        /// 目前行動次數
        /// </summary>
        public int CurrentActionCount => _stats.Get(GameStatType.行動次數).FinalValue;

        /// <summary>
        /// 自由隨機
        /// </summary>
        public UnityRandomState FreeRandomState => _freeRandomState;

        /// <summary>
        /// 目前行動初始值
        /// </summary>
        public int CurrentInitActionCount => _currentInitActionCount;

        /// <summary>
        /// 是否為新回合
        /// </summary>
        public bool IsNewRound => _isNewRound;

        /// <summary>
        /// 戰鬥技能
        /// </summary>
        public string BattleSkill_1 => _battleSkill_1;
        public string BattleSkill_2 => _battleSkill_2;
        public string BattleSkill_3 => _battleSkill_3;
        public string BattleSkill_4 => _battleSkill_4;

        /// <summary>
        /// 暫存 部分場景會跳轉至非背景場景使用
        /// </summary>
        public string TempScript_1 => _tempScript_1;
        public string TempScript_2 => _tempScript_2;
        public string TempScript_3 => _tempScript_3;

        /// <summary>
        /// 二週目開啟
        /// </summary>
        public bool NewGamePlus => _newGamePlus;

        #region 測試用
        /// <summary>
        /// Inspector-set flag exposed read-only; it is neither saved, loaded nor reset.
        /// </summary>
        public bool AlphaTest => _alphaTest;
        #endregion

        #endregion

        #region 單例模式

        /// <summary>
        /// Lazy singleton: on first use, or after the cached asset has been destroyed (Unity's bool
        /// check treats a destroyed object as false), it takes the first loaded
        /// PlayerStatManagerData that Resources.FindObjectsOfTypeAll returns. The asset must
        /// already be loaded, for example referenced from a scene; otherwise the getter logs an
        /// error and returns null on every call.
        /// </summary>
        public static PlayerStatManagerData Instance
        {
            get
            {
                if (!_instance)
                {
                    _instance = Resources.FindObjectsOfTypeAll<PlayerStatManagerData>().FirstOrDefault();
                }
                if (!_instance)
                {
                    Debug.LogError("PlayerGameStatData instance not exist.");
                }
                return _instance;
            }
        }

        /// <summary>
        /// Cache for Instance, shared by every caller.
        /// </summary>
        private static PlayerStatManagerData _instance;

        #endregion

        #region 公開方法

        /// <summary>
        /// 重置資料
        /// </summary>
        public void ResetData() {
            // Sub-collections are reset before ResetActionCount, so the refill reads the reset
            // 額外行動次數 stats rather than leftovers from the previous run. ResetActionCount also
            // reads the game clock and the T0002 mission flag; ResetData leaves the clock, the
            // scene names, the script names and _isNewRound as they are.
            _stats.Reset();
            _relationships.Reset();
            _talents.Reset();
            _battleSkills.ResetData();
            _weaponUpgradeItems.Reset();
            _poisonUpgradeItems.Reset();
            _enemyTeam.Reset();
            ResetActionCount();
            ResetFreeRandomState();
            ResetUpgradeData();
            ResetBattleSkills();
            // StoryKeyList is created only here, so Save, StorySave and Load's story restore need
            // ResetData (or Load, which calls it) to have run first; iterating a null list would
            // throw.
            StoryKeyList = new List<string>();
            _timeCollection.ResetData();
            _newGamePlus = false;
        }

        /// <summary>
        /// 重置升級資訊
        /// </summary>
        private void ResetUpgradeData()
        {
            // Each current key is set to its default item's Key and each default item is then
            // re-initialised; afterwards GetUpgradeItem resolves all seven slots to their
            // defaults.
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
        }

        /// <summary>
        /// 重置隨機亂數
        /// </summary>
        public void ResetFreeRandomState()
        {
            // Replaces the stored state with a fresh UnityRandomState; UnityEngine.Random itself
            // is not touched.
            _freeRandomState = new UnityRandomState();
        }

        /// <summary>
        /// 設置故事腳本 (有存讀檔)
        /// </summary>
        /// <param name="script">目前故事腳本</param>
        public void SetStoryScript(string script) {
            Debug.Log("設定故事腳本：" + script);
            _currentStoryScript = script;
        }

        /// <summary>
        /// 設置外出節點腳本 
        /// <para>設定為該腳本後，就會啟用傳送功能</para>
        /// </summary>
        public void SetTravelScript(string script) {
            Debug.Log("設定外出節點腳本：" + script);
            _currentTravelScript = script;
        }

        /// <summary>
        /// 設定首部故事腳本
        /// </summary>
        public void SetStartScript(string script) {
            _startStoryScript = script;
        }

        /// <summary>
        /// 設置目前場景
        /// </summary>
        /// <param name="scene">場景名稱</param>
        public void SetCurrentScene(string scene) {
            _currentScene = scene;
        }

        /// <summary>
        /// 設置場景key 
        /// <para>用於存檔切換指定場景</para>
        /// </summary>
        public void SetSceneKey(string key) {
            _currentSceneKey = key;
        }

        /// <summary>
        /// 設定下一個場景(用於切換場景優先使用場景編號)
        /// </summary>
        public void SetNextScene(string name)
        {
            _currentNextScene = name;
        }

        /// <summary>
        /// 設定遊戲時間
        /// </summary>
        public void SetGameTime(int year, int month, MonthStageType stage)
        {
            // Replaces the clock with a new GameTime built from year, month and stage only;
            // DayEnvironment is left to the constructor, so set it afterwards if it matters, as
            // Load does.
            _gameTimeData.GameTime = new GameTime(year, month, stage);
        }

        /// <summary>
        /// 更新遊戲時間
        /// </summary>
        public void UpdateGameTime()
        {

            // A round ends only when 行動次數 is exactly zero, so a count below zero does not advance
            // the clock. NextRound runs before ResetActionCount so the refill uses the new stage's
            // extra-action stat, and the 上旬 check also sees the advanced stage, restocking the
            // shop when the new round lands on 上旬.
            if(this.CurrentActionCount == 0) //若行動結束
            {
                this.GameTime.NextRound();
                ResetActionCount();
                // _isNewRound stays true until the next call that still finds actions left, which
                // clears it in the else branch below.
                _isNewRound = true;
                if (this.GameTime.Stage == MonthStageType.上旬)
                    ShopDatabase.Instance.NewShop();

                // Facility income and the 向心力 change run only on this action-driven path;
                // UpdateGameTimeNextMonth and UpdateGameTimeNextRound skip both.
                ExecuteFacilityModify();
                ExecuteSectionModify();
            }
            else if(this.IsNewRound)
            {
                _isNewRound = false;
            }
        }

        /// <summary>
        /// 移動到下個月
        /// </summary>
        public void UpdateGameTimeNextMonth()
        {
            // Jumps a whole month without facility income or 向心力 change; the action count is
            // refilled for whatever stage NextMonth leaves, and the shop restocks only if that
            // stage is 上旬.
            this.GameTime.NextMonth();
            ResetActionCount();
            _isNewRound = true;
            if (this.GameTime.Stage == MonthStageType.上旬)
                ShopDatabase.Instance.NewShop();
        }

        /// <summary>
        /// 移動到下個回合
        /// </summary>
        public void UpdateGameTimeNextRound()
        {
            // Forces a round change regardless of remaining actions, with the same refill and shop
            // rule as UpdateGameTime but without the facility or 向心力 updates.
            this.GameTime.NextRound();
            ResetActionCount();
            _isNewRound = true;
            if (this.GameTime.Stage == MonthStageType.上旬)
                ShopDatabase.Instance.NewShop();
        }

        /// <summary>
        /// Refills 行動次數 to the current stage's maximum minus the pending deduction stored in
        /// mission flag T0002, records that value as _currentInitActionCount and clears the flag so
        /// each deduction applies once. Example: at 中旬 with 額外行動次數_2 at 1 and the default 3, the
        /// maximum is 4; a flag state of 2 leaves 2 actions. A flag state larger than the maximum
        /// yields a negative count.
        /// </summary>
        public void ResetActionCount()
        {
            //1.每回合額外行動次數
            int actionCount = GetMaxActionCount();
            //2.任務要求扣除行動次數
            FlagData flag = MissionManagerData.Instance.GetFlag("T0002"); //任務扣除行動次數對應Flag
            int missionActionCount = flag.State;
            //3.合計：Value
            actionCount -= missionActionCount;

            //設定屬性初始值
            _stats.Set(GameStatType.行動次數, actionCount);
            _currentInitActionCount = actionCount;
            flag.State = 0;
        }

        /// <summary>
        /// 執行門派設施異動
        /// </summary>
        public void ExecuteFacilityModify()
        {
            // Adds each active facility's total income to the 門派資產 stat, then lets the item apply
            // its own change through ExecuteModify; inactive facilities contribute nothing.
            GameStat playerAssets = _stats.Get(GameStatType.門派資產);
            //部屬設施
            foreach (FacilityItemData item in _facility.Data)
            {
                if (item.IsActive())
                {
                    int income = item.GetTotalIncome();
                    playerAssets.AddValue(income, true);
                    item.ExecuteModify();
                }
            }
        }

        /// <summary>
        /// 執行部屬異動
        /// </summary>
        public void ExecuteSectionModify()
        {
            //看管(開山後向心力-2/旬)
            FlagData flagData = MissionManagerData.Instance.GetFlag("E11000");
            // With flag E11000 at state 0, _stageTeamModify (inspector default -2) is added to 向心力
            // each round; any other state suspends the change.
            if(flagData.State == 0)
                _stats.Get(GameStatType.向心力).AddValue(_stageTeamModify, true);
        }

        /// <summary>
        /// 取得目前已開發物品
        /// </summary>
        public UpgradeItemData GetUpgradeItem(UpgradeItemType itemType)
        {
            // Works in two passes: first resolve the key, taking the saved current key or, when it
            // is empty, the default item's Key; then look it up in the poison collection for 毒術
            // and 煉丹 or the weapon collection for the other five. Example: with
            // _currentUpgradeWeapon2 empty and the default 拋射 item's key K, the result is
            // _weaponUpgradeItems.Get(K). A type not listed leaves the key empty and returns null.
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
                // 武器 reads the fourth weapon slot, the one labelled 近戰 in the inspector.
                case UpgradeItemType.武器:
                    key = string.IsNullOrEmpty(_currentUpgradeWeapon4) ? _defaultUpgradeWeapon4.Key : _currentUpgradeWeapon4;
                    break;
                case UpgradeItemType.防具:
                    key = string.IsNullOrEmpty(_currentUpgradeWeapon5) ? _defaultUpgradeWeapon5.Key : _currentUpgradeWeapon5;
                    break;
            }

            UpgradeItemData item = null;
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
        /// 設定目前已開發物品
        /// </summary>
        public void SetCurrentUpgradeItem(UpgradeItemType itemType, string key)
        {
            // Stores the key without checking that it exists; an empty string reverts the slot to
            // its default in GetUpgradeItem. Types outside the seven cases are ignored.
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
        /// 重設新回合判斷
        /// </summary>
        public void SetNewRound(bool value)
        {
            _isNewRound = value;
        }

#region 戰鬥技能
        /// <summary>
        /// 重置戰鬥技能
        /// </summary>
        public void ResetBattleSkills()
        {
            // Empties all four slots so PushPlayerBattleSkill refills them from slot 1.
            _battleSkill_1 = "";
            _battleSkill_2 = "";
            _battleSkill_3 = "";
            _battleSkill_4 = "";
        }

        /// <summary>
        /// 設定玩家戰鬥技能
        /// </summary>
        public void SetPlayerBattleSkill(int index,string key)
        {
            // Indexes are 1-based; any other value is ignored.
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
            }
        }

        /// <summary>
        /// 推入玩家戰鬥技能
        /// </summary>
        public void PushPlayerBattleSkill(string key)
        {
            // Fills the first empty slot, 1 through 4; if all four are taken the key is dropped.
            // Duplicates are not checked here; UpdateBattleSkillActive checks before calling.
            if (String.IsNullOrEmpty(_battleSkill_1))
            {
                _battleSkill_1 = key;
            }
            else if (String.IsNullOrEmpty(_battleSkill_2))
            {
                _battleSkill_2 = key;
            }
            else if (String.IsNullOrEmpty(_battleSkill_3))
            {
                _battleSkill_3 = key;
            }
            else if (String.IsNullOrEmpty(_battleSkill_4))
            {
                _battleSkill_4 = key;
            }
        }

        /// <summary>
        /// 設定所有技能可用(大戰武功)
        /// </summary>
        public void SetAllBattleSkillActive(bool active)
        {
            foreach (BattleSkillData i in _battleSkills.List)
            {
                i.SetActive(active);
            }
        }

        /// <summary>
        /// 更新戰鬥技能可用
        /// </summary>
        public void UpdateBattleSkillActive()
        {
            // Rebuilds activation from scratch: every skill is switched off, then each whose
            // Condition holds and whose Check passes is switched back on and pushed into a free
            // slot unless one of the four slots already holds its key. Slots are not cleared, so
            // an equipped skill stays in its slot even if it is now inactive. Example: slots A,
            // empty, empty, empty with A and B passing keeps A and puts B in slot 2.
            SetAllBattleSkillActive(false); //重置所有狀態
            //依條件啟用技能
            foreach (BattleSkillData skill in _battleSkills.List)
            {
                if (skill.Condition && skill.Check())
                {
                    skill.SetActive(true);
                    if (skill.Key != _battleSkill_1 && skill.Key != _battleSkill_2 && skill.Key != _battleSkill_3 && skill.Key != _battleSkill_4)
                    {
                        PushPlayerBattleSkill(skill.Key);
                    }
                }
            }
        }

        /// <summary>
        /// 設定戰鬥技能開關
        /// </summary>
        public void SetBattleSkillActive(string key, bool active)
        {
            // Unknown keys are ignored; SetBattleSkillLevel uses the same null check.
            BattleSkillData skillData = _battleSkills.GetByKey(key);
            if (skillData!=null)
            {
                skillData.SetActive(active);
            }
        }

        public void SetBattleSkillLevel(string key, int level)
        {
            BattleSkillData skillData = _battleSkills.GetByKey(key);
            if (skillData != null)
            {
                skillData.SetLevel(level);
            }
        }
#endregion

        /// <summary>
        /// 設定暫存腳本
        /// </summary>
        public void SetTempScript(int index,string name)
        {
            // 1-based like the battle slots; other indexes change nothing, and GetTempScript
            // returns an empty string for them.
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
            }
        }

        /// <summary>
        /// 取得暫存腳本
        /// </summary>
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
        /// 設定任務倒數計時器的時間
        /// </summary>
        /// <param name="month">月份，設定為0為不更改該項目</param>
        /// <param name="stage">回合，設定為0為不更改該項目</param>
        public void SetMissionTime(string name, int year, int month, int stage)
        {
            // Starts the named timer from a copy of the current clock, adds month months with
            // NextMonth and then restores the original stage, then adds stage rounds with
            // NextRound. Zero or negative counts skip their step, and an unknown name changes
            // nothing. Example: month 1 and stage 2 at stage S give stage S of the next month,
            // then two rounds after that.
            GameTime basisTime = this.GameTime;
            GameTimeData timeData = _timeCollection.Get(name);
            if (timeData != null)
            {
                // A new GameTime is built, so later steps on the timer leave the live clock alone;
                // DayEnvironment is not passed along.
                timeData.GameTime = new GameTime(basisTime.Year, basisTime.Month, basisTime.Stage);
                if (month > 0)
                {
                    //增加月份
                    for(int index = 0; index < month; index++)
                    {
                        timeData.GameTime.NextMonth();
                    }

                    //確保回合相同
                    timeData.GameTime.Stage = basisTime.Stage;

                }
                if (stage > 0)
                {
                    //增加回合數
                    for (int index = 0; index < stage; index++)
                    {
                        timeData.GameTime.NextRound();
                    }
                }
            }
        }

        /// <summary>
        /// 取得最大可行動次數
        /// </summary>
        public int GetMaxActionCount()
        {
            // 上旬, 中旬 and 下旬 use 額外行動次數_1, _2 and _3 respectively, each plus _defaultActionCount.
            // Example: 下旬 with 額外行動次數_3 at 2 and the default 3 returns 5. Any other stage value
            // returns 0. The MaxActionCount property always uses 額外行動次數_1 instead.
            GameTime time = this.GameTime;
            int actionCount = 0;
            switch (time.Stage) {
                case MonthStageType.上旬:
                    actionCount = Stats.Get(GameStatType.額外行動次數_1).FinalValue + _defaultActionCount;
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

        /// <summary>
        /// Appends the whole run state to gameSave; its lists must exist and are added to, not
        /// cleared, so a fresh GameSave is expected. Stats and relationships are keyed by the
        /// enum's string value rather than its number, which Load parses back. StartStoryScript is
        /// written, but the current story script field is not.
        /// </summary>
        public void Save(GameSave gameSave)
        {
            gameSave.StartStoryScript = _startStoryScript;
            gameSave.CurrentScene = _currentScene;
            gameSave.CurrentSceneKey = _currentSceneKey;
            gameSave.CurrentNextScene = _currentNextScene;
            gameSave.CurrentTravelScript = _currentTravelScript;
            gameSave.TempScript1 = _tempScript_1;
            gameSave.TempScript2 = _tempScript_2;
            gameSave.TempScript3 = _tempScript_3;
            gameSave.CurrentYear = _gameTimeData.GameTime.Year;
            gameSave.CurrentMonth = _gameTimeData.GameTime.Month;
            gameSave.CurrentStage = _gameTimeData.GameTime.Stage;
            gameSave.CurrentDayEnvironment = _gameTimeData.GameTime.DayEnvironment;
            // Takes the live UnityEngine.Random.state, not _freeRandomState, and converts it
            // through JsonUtility so its serialized fields land in a UnityRandomState.
            gameSave.FreeRandomState = JsonUtility.FromJson<UnityRandomState>(JsonUtility.ToJson(UnityEngine.Random.state));
            gameSave.NewGamePlus = _newGamePlus;
            gameSave.BattleSkill_1 = _battleSkill_1;
            gameSave.BattleSkill_2 = _battleSkill_2;
            gameSave.BattleSkill_3 = _battleSkill_3;
            gameSave.BattleSkill_4 = _battleSkill_4;

            foreach (GameStat i in _stats.List)
            {
                string key = i.StatType.GetStringValue();
                // Saves the stored Value, not FinalValue, so Load restores the stat's own value.
                gameSave.Stats.Add(new StatSave() { Key = key, Value = i.Value });
            }

            foreach (RelationshipStat i in _relationships.List)
            {
                string key = i.Type.GetStringValue();
                gameSave.Relationships.Add(new RelationshipSave() { Key = key, Value = i.Value, Active = i.Active });
            }

            foreach (PlayerTalentData i in _talents.List)
            {
                // Only talents above level zero are written; Load starts from reset talents, so
                // absent ones stay at their reset level.
                if (i.Level > 0)
                {
                    gameSave.Talents.Add(new TalentSave()
                    {
                        Id = i.Id,
                        Level = i.Level
                    });
                }
            }

            foreach (BattleSkillData j in _battleSkills.List)
            {
                gameSave.BattleSkills.Add(new BattleSkillSave() { Key = j.Key, Level = j.Level, Active = j.Active });
            }

            #region 已開發物品
            gameSave.CurrentUpgradePoison1 = _currentUpdradePoison1;
            gameSave.CurrentUpgradePoison2 = _currentUpdradePoison2;
            foreach (UpgradeItemData i in _poisonUpgradeItems.List)
            {
                gameSave.PoisonUpgradeItem.Add(new UpgradeItemSave() {
                    Key = i.Key, 
                    CurrentLevel = i.CurrentLevel, 
                    CurrentPoints = i.CurrentPoints,
                    AlreadyDevelop = i.AlreadyDevelop });
            }

            gameSave.CurrentUpgradeWeapon1 = _currentUpgradeWeapon1;
            gameSave.CurrentUpgradeWeapon2 = _currentUpgradeWeapon2;
            gameSave.CurrentUpgradeWeapon3 = _currentUpgradeWeapon3;
            gameSave.CurrentUpgradeWeapon4 = _currentUpgradeWeapon4;
            gameSave.CurrentUpgradeWeapon5 = _currentUpgradeWeapon5;
            foreach (UpgradeItemData i in _weaponUpgradeItems.List)
            {
                gameSave.WeaponUpgradeItem.Add(new UpgradeItemSave() {
                    Key = i.Key,
                    CurrentLevel = i.CurrentLevel,
                    CurrentPoints = i.CurrentPoints,
                    AlreadyDevelop = i.AlreadyDevelop
                });
            }
            #endregion

            #region 敵陣資訊
            gameSave.CurrentEnemyTeamId = _enemyTeam.CurrentTeam;
            foreach (BattleTeamStat i in _enemyTeam.List)
            {
                EnemyTeamSave team = new EnemyTeamSave();
                team.Id = i.Id;
                team.Level = i.Level.Value;
                team.People = i.People.Value;
                team.Team = i.Team.Value;
                team.DefaultBattleHP = i.DefaultPeopleHealth.Value;
                gameSave.EnemyTeams.Add(team);
            }
            #endregion

            // StoryKeyList must be non-null here, which ResetData or Load ensures.
            foreach (string i in StoryKeyList)
            {
                StorySave save = new StorySave();
                save.Key = i;
                gameSave.StorySave.Add(save);
            }

            #region 時間
            foreach(GameTimeData timeData in _timeCollection.List)
            {
                TimeSave save = new TimeSave();
                // Timers are keyed by their asset name, which _timeCollection.Load receives back
                // through the TimeSave.
                save.Name = timeData.name;
                save.Year = timeData.GameTime.Year;
                save.Month = timeData.GameTime.Month;
                save.Stage = timeData.GameTime.Stage;
                gameSave.TimeSave.Add(save);
            }
            #endregion
        }


        /// <summary>
        /// Writes only the story keys, to a LegendSave rather than a run save; like Save, it
        /// appends and needs StoryKeyList created.
        /// </summary>
        public void StorySave(LegendSave gameSave)
        {
            foreach (string i in StoryKeyList)
            {
                StorySave save = new StorySave();
                save.Key = i;
                gameSave.Story.Add(save);
            }
        }


        /// <summary>
        /// 設定重複遊玩
        /// </summary>
        public void SetNewGamePlus(bool value)
        {
            _newGamePlus = value;
        }

        /// <summary>
        /// Rebuilds the run from gameSave on top of ResetData, so anything the save lacks falls
        /// back to defaults and StoryKeyList starts empty. Talents, BattleSkills, StorySave and
        /// TimeSave are null-checked, while Stats, Relationships, both upgrade lists and EnemyTeams
        /// are iterated directly and must be present.
        /// </summary>
        public void Load(GameSave gameSave)
        {
            ResetData();
            // The current story script is set from the saved StartStoryScript through
            // SetStoryScript, which also logs it; _startStoryScript itself is not assigned here.
            SetStoryScript(gameSave.StartStoryScript);
            _currentScene = gameSave.CurrentScene;
            _currentSceneKey = gameSave.CurrentSceneKey;
            _currentNextScene = gameSave.CurrentNextScene;
            _currentTravelScript = gameSave.CurrentTravelScript;
            _tempScript_1 = gameSave.TempScript1;
            _tempScript_2 = gameSave.TempScript2;
            _tempScript_3 = gameSave.TempScript3;
            // The clock is rebuilt before DayEnvironment is applied, since the constructor takes
            // only year, month and stage.
            _gameTimeData.GameTime = new GameTime(
                gameSave.CurrentYear,
                gameSave.CurrentMonth,
                gameSave.CurrentStage
            );
            _gameTimeData.GameTime.DayEnvironment = gameSave.CurrentDayEnvironment;
            // Only the stored copy is restored; UnityEngine.Random is not reseeded here.
            _freeRandomState = gameSave.FreeRandomState;
            _newGamePlus = gameSave.NewGamePlus;
            _battleSkill_1 = gameSave.BattleSkill_1;
            _battleSkill_2 = gameSave.BattleSkill_2;
            _battleSkill_3 = gameSave.BattleSkill_3;
            _battleSkill_4 = gameSave.BattleSkill_4;

            // Keys whose string value matches no GameStatType are skipped, so stats missing from
            // the enum are dropped; stype is reused as the ref target for every parse.
            GameStatType stype = default;
            foreach (StatSave i in gameSave.Stats)
            {
                if (EnumUtils.TryParseByStringValue<GameStatType>(i.Key, ref stype))
                    _stats.Set(stype, i.Value);
            }

            RelationshipStatType rtype = default;
            foreach (RelationshipSave i in gameSave.Relationships)
            {
                if (EnumUtils.TryParseByStringValue<RelationshipStatType>(i.Key, ref rtype))
                {
                    // Relies on _relationships holding an entry for every parsed type.
                    RelationshipStat stat = _relationships.Get(rtype);
                    stat.SetValue(i.Value);
                    stat.SetActive(i.Active);
                }
            }

            // Only saved talents are set; the rest keep their reset level.
            if(gameSave.Talents!=null)
            {
                foreach (TalentSave i in gameSave.Talents)
                {
                    string key = i.Id;
                    _talents.Set(key, i.Level);
                }
            }
            
            if(gameSave.BattleSkills!=null)
            {
                foreach(BattleSkillSave i in gameSave.BattleSkills)
                {
                    _battleSkills.Set(i.Key, i.Active, i.Level);
                }
            }

            #region 已開發物品
            // Keys are copied as saved; an empty one makes GetUpgradeItem use the default item.
            _currentUpdradePoison1 = gameSave.CurrentUpgradePoison1;
            _currentUpdradePoison2 = gameSave.CurrentUpgradePoison2;
            foreach (UpgradeItemSave i in gameSave.PoisonUpgradeItem)
            {
                _poisonUpgradeItems.Set(i.Key, i.CurrentLevel, i.CurrentPoints,i.AlreadyDevelop);
            }

            _currentUpgradeWeapon1 = gameSave.CurrentUpgradeWeapon1;
            _currentUpgradeWeapon2 = gameSave.CurrentUpgradeWeapon2;
            _currentUpgradeWeapon3 = gameSave.CurrentUpgradeWeapon3;
            _currentUpgradeWeapon4 = gameSave.CurrentUpgradeWeapon4;
            _currentUpgradeWeapon5 = gameSave.CurrentUpgradeWeapon5;
            foreach (UpgradeItemSave i in gameSave.WeaponUpgradeItem)
            {
                _weaponUpgradeItems.Set(i.Key, i.CurrentLevel, i.CurrentPoints, i.AlreadyDevelop);
            }
            #endregion

            #region 敵陣資訊
            _enemyTeam.SetCurrentTeam(gameSave.CurrentEnemyTeamId);
            foreach (EnemyTeamSave i in gameSave.EnemyTeams)
            {
                BattleTeamStat battleTeam = _enemyTeam.Get(i.Id);
                if (battleTeam != null)
                {
                    battleTeam.Level.SetValue(i.Level);
                    battleTeam.People.SetValue(i.People);
                    battleTeam.Team.SetValue(i.Team);
                    battleTeam.DefaultPeopleHealth.SetValue(i.DefaultBattleHP);
                }
            }
            #endregion

            if (gameSave.StorySave != null)
            {
                foreach (StorySave i in gameSave.StorySave)
                {
                    // Appends to the fresh list that ResetData created at the start of Load.
                    StoryKeyList.Add(i.Key);
                }
            }

            if (gameSave.TimeSave != null)
            {
                foreach (TimeSave i in gameSave.TimeSave)
                {
                    // Each saved timer is handed to _timeCollection.Load one at a time.
                    _timeCollection.Load(i);
                }
            }
            
        }

        #endregion
    }
}

/*
 * Central mission state: the main mission, side missions, flag collections and the results of the
 * latest check. UpdateCheckMissions fills MainMissionStart, MainCheckData and ActiveSubMissions,
 * which HasAnyMissionTrigger and HasSubMissionTrigger then read. A trigger passes the checkpoint's
 * start script to PlayerStatManagerData and, when a next state is set, moves that mission on
 * through SetKey. Save and Load copy mission keys, the side-mission trigger pair and every flag
 * state to and from a GameSave.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 任務管理系統
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/系統/任務系統")]
    public class MissionManagerData : ScriptableObject
    {
        [SerializeField] private PlayerStatManagerData _playerStat = default;
        [SerializeField] private MissionData _main;
        [SerializeField] private SubMissionsData _subMissions;
        [SerializeField] private FlagCollectionData[] _flagsCollection;
        /// <summary>
        /// Set through SetIsTriggerSubMission. While it is true, UpdateCheckMissions does not start
        /// the main mission script.
        /// </summary>
        [SerializeField] private bool _isTriggerSubMission;
        [SerializeField] private string _triggerSubMissionKey = "";

        /// <summary>
        /// 主任務
        /// </summary>
        public MissionData Main => _main;

        /// <summary>
        /// 主任務啟動
        /// </summary>
        public bool MainMissionStart { get; private set; }

        /// <summary>
        /// 主任務指定地點
        /// </summary>
        public PositionType MainMissionPosition { get; private set; }

        /// <summary>
        /// 主任務對應 Key
        /// </summary>
        public string MainMissionKey { get; private set; }

        /// <summary>
        /// 主架務檢查點
        /// </summary>
        public MissionCheckData MainCheckData { get; private set; }

        /// <summary>
        /// 檢查後的支線任務
        /// </summary>
        public Dictionary<string, MissionCheckData> ActiveSubMissions { get; private set; }

        public FlagCollectionData[] FlagsCollection => _flagsCollection;

        // ===========================================================
        // Instance
        private static MissionManagerData _instance;
        /// <summary>
        /// Uses the same lookup as LibrarySystem.Instance: the first loaded asset is cached, and if
        /// none exists an error is logged and null is returned.
        /// </summary>
        public static MissionManagerData Instance
        {
            get
            {
                if (!_instance)
                    _instance = Resources.FindObjectsOfTypeAll<MissionManagerData>().FirstOrDefault();

                if (!_instance)
                    Debug.LogError("MissionManagerData instance not exist.");

                return _instance;
            }
        }

        // ===========================================================
        // Methods
        public void ResetData()
        {
            // Puts both mission sets back to their init keys, clears the trigger pair and restores
            // every flag to its default.
            _main.Reset();
            _subMissions.Reset();
            _isTriggerSubMission = false;
            _triggerSubMissionKey = "";

            foreach (var item in _flagsCollection)
            {
                item.ResetData();
            }
        }

        public void Save(GameSave save)
        {
            save.MainMission.Name = _main.Name;
            save.MainMission.Key = _main.CurrentKey;
            save.IsTriggerSubMission = _isTriggerSubMission;
            save.TriggerSubMissionKey = _triggerSubMissionKey;

            // Runs before the flag loop, so the saved Alpha_001 reflects the current AlphaTest
            // value. This step expects that flag to exist.
            UpdateFlag_Alpha();

            // Every side mission is written, including ones still at their initial key. Entries
            // are appended to the save's lists.
            foreach (var item in _subMissions.List)
            {
                save.SubMissions.Add(new MissionSave()
                {
                    Name = item.Name,
                    Key = item.CurrentKey
                });
            }

            foreach (var collection in _flagsCollection)
            {
                foreach (var flag in collection.List)
                {
                    save.EventFlags.Add(new EventFlagSave()
                    {
                        Name = flag.name,
                        State = flag.State
                    });
                }
            }
        }

        public void Load(GameSave save)
        {
            // Resetting first returns anything not in the save to its default before the saved
            // values are applied.
            ResetData();

            _main.SetCurrentKey(save.MainMission.Key);
            _isTriggerSubMission = save.IsTriggerSubMission;
            _triggerSubMissionKey = save.TriggerSubMissionKey;

            foreach (var item in save.SubMissions)
            {
                _subMissions.SetKey(item.Name, item.Key);
            }

            // Flags are applied by name. A name that no collection defines logs a warning and is
            // skipped.
            foreach (var item in save.EventFlags)
            {
                SetFlag(item.Name, item.State);
            }
        }

        /// <summary>
        /// 設定指定任務狀態
        /// </summary>
        /// <param name="name">任務名</param>
        /// <param name="key">key</param>
        public void SetKey(string name, string key)
        {
            // The name match ignores case, so "Main" and "MAIN" both go to the main mission. Any
            // other name goes to the side-mission lookup.
            if (name.ToLower() == "main")
            {
                _main.SetCurrentKey(key);
            }
            else
            {
                _subMissions.SetKey(name, key);
            }
        }

        public void UpdateCheckMissions()
        {
            // 如果是新的一天，要更新相關旗標
            UpdateFlagWhenNewRound();

            // Game time is refreshed after the new-day flag step and before any checkpoint
            // compares against it.
            _playerStat.UpdateGameTime();
            // Replaced up front, so no result from an earlier call survives.
            // UpdateActiveSubMissions below refills it.
            ActiveSubMissions = new Dictionary<string, MissionCheckData>();

            // A blank or unknown current key gives null. That falls to the else branch, with start
            // false, position 無 and an empty key.
            MainCheckData = GetMainCheckData();
            if (MainCheckData != null)
            {
                MainMissionStart = MainCheckData.Check(_playerStat);
                MainMissionPosition = MainCheckData.Position;
                MainMissionKey = MainCheckData.Key;
            }
            else
            {
                MainMissionStart = false;
                MainMissionPosition = PositionType.無;
                MainMissionKey = "";
            }

            // Side checks run after the main check. Through GetActiveMissions, each checked
            // checkpoint applies its pass or fail flag changes on every call.
            UpdateActiveSubMissions();

            // The main start script fires here at any position unless a dialog has triggered a
            // side mission. The main key then moves to the checkpoint's next state when one is
            // set.
            if (MainMissionStart && !_isTriggerSubMission)
            {
                PlayerStatManagerData.Instance.SetStoryScript(MainCheckData.StartScript);
                if (MainCheckData.HasNextState)
                {
                    SetKey("main", MainCheckData.NextState);
                }
            }
        }

        public void UpdateActiveSubMissions()
        {
            // Builds a new dictionary keyed by side-mission Name. Each call runs the flag side
            // effects of every checkpoint check again.
            ActiveSubMissions = _subMissions.GetActiveMissions(_playerStat);
        }

        /// <summary>
        /// 若對談後觸發任務，要設定此值以判斷
        /// </summary>
        public void SetIsTriggerSubMission(string key, bool value)
        {
            _triggerSubMissionKey = key;
            _isTriggerSubMission = value;
        }

        /// <summary>
        /// 是否有指定地點任務觸發
        /// </summary>
        /// <returns>是否有觸發任務</returns>
        public bool HasAnyMissionTrigger()
        {
            // 如果有對話中的支線任務觸發，則回傳 true
            if (HasSubMissionTrigger(true))
                return true;

            // 如果主任務有在地觸發
            if (MainMissionStart && MainMissionPosition == PositionType.無 && !string.IsNullOrEmpty(MainCheckData.StartScript))
            {
                // Reached only when no BeforeMainMission side mission fired. It sets the main
                // script and advances the key the same way UpdateCheckMissions does, and returning
                // here skips the later side-mission pass.
                PlayerStatManagerData.Instance.SetStoryScript(MainCheckData.StartScript);
                if (MainCheckData.HasNextState)
                {
                    SetKey("main", MainCheckData.NextState);
                }
                return true;
            }

            // 如果有相關支線任務有在地觸發
            if (HasSubMissionTrigger(false))
                return true;

            return false;
        }

        /// <summary>
        /// 是否有指定地點任務觸發
        /// </summary>
        /// <param name="beforeMainMission">是否要在主任務之前檢查。若不啟用，就不會在主任務之前檢查</param>
        /// <returns>是否有觸發任務</returns>
        public bool HasSubMissionTrigger(bool beforeMainMission)
        {
            // Stays null until UpdateCheckMissions or UpdateActiveSubMissions runs, and this then
            // returns false.
            if (ActiveSubMissions != null)
            {
                foreach (var item in ActiveSubMissions)
                {
                    var checkData = item.Value;

                    // Only checkpoints at position 無 with a start script qualify. The first one in
                    // dictionary enumeration order fires, and its mission is advanced by its Name.
                    // Only one mission fires per call.
                    if (checkData.BeforeMainMission == beforeMainMission && checkData.Position == PositionType.無 && !string.IsNullOrEmpty(checkData.StartScript))
                    {
                        PlayerStatManagerData.Instance.SetStoryScript(checkData.StartScript);

                        if (checkData.HasNextState)
                        {
                            SetKey(item.Key, checkData.NextState);
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        public FlagData GetFlag(string name)
        {
            foreach (var flagCollection in _flagsCollection)
            {
                // Collections are searched in array order, and the first flag with that asset name
                // wins. A duplicate name in a later collection is never reached.
                var result = flagCollection.List.FirstOrDefault(x => x.name == name);
                if (result != null)
                {
                    return result;
                }
            }

            Debug.LogWarning("Flag [" + name + "] 未定義");

            return null;
        }

        public void SetFlag(string name, int value)
        {
            var flag = GetFlag(name);
            if (flag != null)
            {
                flag.State = value;
            }
        }

        public void AddFlag(string name, int value)
        {
            var flag = GetFlag(name);
            if (flag != null)
            {
                // No clamping: state 1 with value -2 becomes -1.
                flag.State += value;
            }
        }

        private void UpdateFlagWhenNewRound()
        {
            // 當回合數從 0 開始，表示進入新的一天
            if (_playerStat.CurrentActionCount == 0)
            {
                UpdateFlag_S9001();
            }
        }

        private void UpdateFlag_S9001()
        {
            const string KEY = "S9001";
            var flag = GetFlag(KEY);
            // Counts down once per new day and stops at zero. A State of 3 goes to 2, 1, 0 and
            // then stays at 0.
            if (flag.State > 0)
                flag.State--;
        }

        private void UpdateFlag_Alpha()
        {
            const string KEY = "Alpha_001";
            var flag = GetFlag(KEY);
            // Overwritten from the player's AlphaTest setting on every save: 1 when it is set, 0
            // otherwise.
            flag.State = _playerStat.AlphaTest ? 1 : 0;
        }

        /// <summary>
        /// 取得主任務檢查資料
        /// </summary>
        private MissionCheckData GetMainCheckData()
        {
            // Gives the checkpoint for the main mission's current key, or null when that key is
            // blank or undefined.
            return Main.GetByKey(Main.CurrentKey);
        }
    }
}

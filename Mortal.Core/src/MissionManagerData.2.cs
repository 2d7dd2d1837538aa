/*
 * Holds the main mission, the side missions and the flag collections, and drives how they move
 * forward. UpdateCheckMissions is the per-update entry point: it ticks S9001 at the start of a
 * round, refreshes game time, and evaluates the main mission's current checkpoint. It then
 * collects the active side missions. If the main mission started and no side-mission trigger is
 * set, it queues the main script and advances the main key. HasAnyMissionTrigger later picks a
 * single script by priority. Save and Load copy mission keys and flag states to and from a
 * GameSave, and Load resets everything first.
 */
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/系統/任務系統")]
    public class MissionManagerData : ScriptableObject
    {
        [SerializeField] private PlayerStatManagerData _playerStat = default;
        [SerializeField] private MissionData _main = default;
        [SerializeField] private SubMissionsData _subMissions = default;
        [SerializeField] private FlagCollectionData[] _flagsCollection = default;

        /// <summary>
        /// This is set through SetIsTriggerSubMission and stored in saves. While it is true,
        /// UpdateCheckMissions does not auto-start the main mission.
        /// </summary>
        [SerializeField] private bool _isTriggerSubMission = default;
        [SerializeField] private string _triggerSubMissionKey = "";

        private static MissionManagerData _instance;

        public MissionData Main => _main;
        public bool MainMissionStart { get; private set; }
        public PositionType MainMissionPosition { get; private set; }
        public string MainMissionKey { get; private set; }
        public MissionCheckData MainCheckData { get; private set; }
        public Dictionary<string, MissionCheckData> ActiveSubMissions { get; private set; }
        public FlagCollectionData[] FlagsCollection => _flagsCollection;

        public static MissionManagerData Instance
        {
            get
            {
                // The result is cached after the first lookup among loaded objects. If several
                // instances exist, the first one returned is used.
                if (!_instance) _instance = Resources.FindObjectsOfTypeAll<MissionManagerData>().FirstOrDefault();
                if (!_instance) Debug.LogError($"MissionManagerData instance not exist.");
                return _instance;
            }
        }

        public void ResetData()
        {
            _main.Reset();
            _subMissions.Reset();
            _isTriggerSubMission = false;
            _triggerSubMissionKey = "";
            foreach (var collection in _flagsCollection) collection.ResetData();
        }

        public void Save(GameSave save)
        {
            // Only the key is used again on load; the saved name is written here but Load never
            // reads it.
            save.MainMission.Name = _main.Name;
            save.MainMission.Key = _main.CurrentKey;
            save.IsTriggerSubMission = _isTriggerSubMission;
            save.TriggerSubMissionKey = _triggerSubMissionKey;

            // 每次存檔都會更新「是否開啟測試模式」的旗標
            UpdateFlag_Alpha();

            // Entries are appended to the save's lists rather than replacing them.
            foreach (var item in _subMissions.List)
            {
                save.SubMissions.Add(new MissionSave()
                {
                    Name = item.Name,
                    Key = item.CurrentKey,
                });
            }

            foreach (var collection in _flagsCollection)
            {
                foreach (var item in collection.List)
                {
                    save.EventFlags.Add(new EventFlagSave()
                    {
                        Name = item.name,
                        State = item.State,
                    });
                }
            }
        }

        public void Load(GameSave save)
        {
            // Resetting first means any mission or flag missing from the save keeps its initial
            // value instead of leftover state.
            ResetData();

            _main.SetCurrentKey(save.MainMission.Key);
            _isTriggerSubMission = save.IsTriggerSubMission;
            _triggerSubMissionKey = save.TriggerSubMissionKey;

            foreach (var item in save.SubMissions)
            {
                _subMissions.SetKey(item.Name, item.Key);
            }

            foreach (var item in save.EventFlags)
            {
                SetFlag(item.Name, item.State);
            }
        }

        public void SetKey(string name, string key)
        {
            // The name "main", in any case, goes to the main mission. Every other name is looked
            // up among the side missions by Name.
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
            // 判斷要進入新的一輪時，若有 S9001 限時任務，需檢查是否要減 1
            UpdateFlagWhenNewRound();

            // Game time must be refreshed before any Check call below reads it.
            _playerStat.UpdateGameTime();

            ActiveSubMissions = new Dictionary<string, MissionCheckData>();

            MainCheckData = GetMainCheckData();
            if (MainCheckData != null)
            {
                // This evaluates the main checkpoint, but unlike side missions, none of its flag
                // edits are applied here.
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

            UpdateActiveSubMissions();

            // Example: the main check passes and no side-mission trigger is set. The start script
            // is queued and the key moves to NextState, so the next update evaluates the new
            // checkpoint.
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
            ActiveSubMissions = _subMissions.GetActiveMissions(_playerStat);
        }

        public void SetIsTriggerSubMission(string key, bool value)
        {
            _triggerSubMissionKey = key;
            _isTriggerSubMission = value;
        }

        /// <summary>
        /// Only the first match wins, in this order: side missions marked before-main, then the
        /// main mission, then the remaining side missions. A match needs no position and a
        /// non-empty start script, and it queues that script and advances the mission's key.
        /// </summary>
        public bool HasAnyMissionTrigger()
        {
            // 支線任務：在主任務之前的
            if (HasSubMissionTrigger(true)) return true;

            // 主任務
            if (MainMissionStart && MainMissionPosition == PositionType.無 && !System.String.IsNullOrEmpty(MainCheckData.StartScript))
            {
                PlayerStatManagerData.Instance.SetStoryScript(MainCheckData.StartScript);
                if (MainCheckData.HasNextState)
                {
                    SetKey("main", MainCheckData.NextState);
                }
                return true;
            }

            // 支線任務：在主任務之後的
            if (HasSubMissionTrigger(false)) return true;

            return false;
        }

        public bool HasSubMissionTrigger(bool beforeMainMission)
        {
            if (ActiveSubMissions != null)
            {
                // If several entries qualify, the dictionary's enumeration order decides which one
                // fires.
                foreach (var item in ActiveSubMissions)
                {
                    var checkData = item.Value;
                    if (checkData.BeforeMainMission == beforeMainMission && checkData.Position == PositionType.無 && !System.String.IsNullOrEmpty(checkData.StartScript))
                    {
                        PlayerStatManagerData.Instance.SetStoryScript(checkData.StartScript);
                        if (checkData.HasNextState)
                        {
                            // item.Key is the side mission's name, so SetKey routes it to
                            // _subMissions.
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
            foreach (var collection in _flagsCollection)
            {
                // The first collection holding the name wins, so a matching name in a later
                // collection is never reached.
                var data = collection.List.FirstOrDefault(x => x.name == name);
                if (data != null) return data;
            }
            Debug.LogWarning($"Flag [{name}] 未定義");
            return null;
        }

        public void SetFlag(string name, int value)
        {
            FlagData data = GetFlag(name);
            // An undefined flag only produces the warning from GetFlag, and the value is dropped.
            if (data != null) data.State = value;
        }

        public void AddFlag(string name, int value)
        {
            FlagData data = GetFlag(name);
            if (data != null) data.State += value;
        }

        private void UpdateFlagWhenNewRound()
        {
            // An action count of zero is treated as the start of a new round.
            if (_playerStat.CurrentActionCount == 0)
            {
                UpdateFlag_S9001();
            }
        }

        // 限時任務旗標，在輪數初始化時自動扣除一個值
        private void UpdateFlag_S9001()
        {
            var flag = GetFlag("S9001");
            // The value counts down and stops at zero. For example, 2 becomes 1, then 0, and then
            // stays at 0.
            if (flag.State > 0) flag.State--;
        }

        // 存檔時是否為測試模式的旗標
        private void UpdateFlag_Alpha()
        {
            var flag = GetFlag("Alpha_001");
            // This writes 1 when AlphaTest is on and 0 otherwise, so the save records the mode
            // that was in effect.
            flag.State = _playerStat.AlphaTest ? 1 : 0;
        }

        private MissionCheckData GetMainCheckData()
        {
            // Returns null when the main mission's current key is blank or undefined;
            // UpdateCheckMissions then treats the main mission as not started.
            return Main.GetByKey(Main.CurrentKey);
        }
    }
}

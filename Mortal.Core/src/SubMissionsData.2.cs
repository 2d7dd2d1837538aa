/*
 * A collection of side missions. GetActiveMissions evaluates each mission's current checkpoint
 * against the player's stats and applies that checkpoint's success or failure flag edits. It
 * returns the passing checkpoints keyed by mission name. SetKey and Reset pass their work on to
 * the matching MissionData assets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/任務/支線任務集合")]
    public class SubMissionsData : CollectionData<MissionData>
    {
        [Button("排序")]
        private void Sort()
        {
            Resort();
        }

        public MissionData Get(string name)
        {
            var data = _list.FirstOrDefault(x => x.Name == name);
            if (data == null) Debug.LogWarning($"未定義任務 {name}");
            return data;
        }

        public void SetKey(string name, string key)
        {
            MissionData data = Get(name);
            if (data != null) data.SetCurrentKey(key);
        }

        public Dictionary<string, MissionCheckData> GetActiveMissions(PlayerStatManagerData playerStat)
        {
            var dict = new Dictionary<string, MissionCheckData>();

            foreach (var mission in _list)
            {
                string currentKey = mission.CurrentKey;
                // A finished mission is skipped before any lookup, so it logs nothing and edits no
                // flags.
                if (currentKey == "clear") continue; // 支線任務用「clear」表示任務單元已結束

                // This looks the mission up again by Name and takes the first match, so when two
                // missions share a name, the first one's checkpoint is used for both.
                MissionData source = _list.FirstOrDefault(m => m.Name == mission.Name);
                if (source == null) continue;

                string missionName = source.Name;
                MissionCheckData checkData = source.GetByKey(currentKey);
                // A blank key skips quietly. An undefined key has already logged an error in
                // GetByKey before being skipped.
                if (checkData == null) continue;

                if (checkData.Check(playerStat))
                {
                    // Flag edits run on every evaluation, so each call to this method applies them
                    // again.
                    checkData.ExecuteModifyFlagsWhenTrue();

                    // If two missions share a name, only the first passing checkpoint is kept.
                    if (!dict.ContainsKey(missionName))
                    {
                        dict.Add(missionName, checkData);
                    }
                }
                else
                {
                    checkData.ExecuteModifyFlagsWhenFalse();
                }
            }

            return dict;
        }

        public void Reset()
        {
            foreach (var item in _list) item.Reset();
        }
    }
}

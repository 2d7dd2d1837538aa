/*
 * A collection of side missions addressed by their Name field. GetActiveMissions walks every
 * mission whose key is not "clear" and runs its current checkpoint's Check against the player
 * stats. It collects the passing checkpoints, and each checked checkpoint applies its pass or fail
 * flag changes along the way.
 */
using System.Linq;
using System.Collections.Generic;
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
            // Matches the mission's Name field, not the asset name. On a miss it logs a warning
            // and returns null.
            var result = _list.FirstOrDefault(x => x.Name == name);
            if (result == null)
            {
                Debug.LogWarning("未定義任務 " + name);
            }

            return result;
        }

        /// <summary>
        /// 設定指定任務狀態
        /// </summary>
        /// <param name="name">任務名</param>
        /// <param name="key">key</param>
        public void SetKey(string name, string key)
        {
            var result = Get(name);
            if (result != null)
            {
                result.SetCurrentKey(key);
            }
        }

        public Dictionary<string, MissionCheckData> GetActiveMissions(PlayerStatManagerData playerStat)
        {
            var dict = new Dictionary<string, MissionCheckData>();

            foreach (var mission in _list)
            {
                var key = mission.CurrentKey;

                // 抵達結局代表任務已經完成，略過
                if (key == "clear")
                    continue;

                // 取得目前任務內容
                var missionData = _list.FirstOrDefault(m => m.Name == mission.Name);

                // The lookup returns the first mission with the same Name, which is this mission
                // unless an earlier one shares that Name.
                if (missionData != null)
                {
                    var missionName = missionData.Name;

                    // 從目前任務編號找到任務檢查點
                    var checkPoint = missionData.GetByKey(key);
                    // A blank current key skips the mission silently. For an unknown key, GetByKey
                    // has already logged an error.
                    if (checkPoint != null)
                    {
                        // 如果檢查點中任務開啟，就優先作為回傳
                        if (checkPoint.Check(playerStat))
                        {
                            // Flags change during the check itself, so each call applies them
                            // again. A later mission's check sees flags already changed by earlier
                            // ones in list order.
                            checkPoint.ExecuteModifyFlagsWhenTrue();

                            // 理論上不應該重複
                            // 因為任務調整時，同一個任務之間的檢查點應該是互斥的
                            if (!dict.ContainsKey(missionName))
                            {
                                // If two missions share a Name, only the first passing checkpoint
                                // is kept.
                                dict.Add(missionName, checkPoint);
                            }
                        }
                        else
                        {
                            checkPoint.ExecuteModifyFlagsWhenFalse();
                        }
                    }
                }
            }

            return dict;
        }

        public void Reset()
        {
            foreach (var item in _list)
            {
                item.Reset();
            }
        }
    }
}

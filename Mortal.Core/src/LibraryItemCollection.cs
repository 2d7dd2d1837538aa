/*
 * Holds library items looked up by asset name and counts how many have a positive count. Only
 * those achieved items contribute their award stats, either as a summed fate point total or by
 * executing each stat.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 講經堂項目集合
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/講經堂/集合")]
    public class LibraryItemCollection : CollectionData<LibraryItemData>
    {
        [NaughtyAttributes.Button("排序")]
        private void Sort()
        {
            Resort();
        }

        public void Reset()
        {
            foreach (var item in _list)
            {
                item.Reset();
            }
        }

        public LibraryItemData Get(string name)
        {
            // Matches the Unity asset name; a miss logs a warning and returns null.
            var target = _list.FirstOrDefault(x => x.name == name);
            if (target == null)
            {
                Debug.LogWarning("找不到講經堂項目 " + name);
            }
            return target;
        }

        public void Add(string name)
        {
            var target = Get(name);
            // The name must exist, since a null result is used directly; Set, by contrast, skips a
            // missing name.
            target.Add();
        }

        public void Set(string name, int count)
        {
            var target = Get(name);
            if (target != null)
                target.Set(count);
        }

        /// <summary>
        /// 取得存在的數量
        /// </summary>
        public int GetAchieveCount()
        {
            int count = 0;
            foreach (var item in List)
            {
                // Counts distinct achieved items, not their counts; e.g. counts of 3, 0 and 1 give
                // 2.
                if (item.Count > 0)
                {
                    count++;
                }
            }
            return count;
        }

        public int GetFatePoint()
        {
            int point = 0;
            foreach (var item in _list)
            {
                if (item.Count > 0)
                {
                    foreach (var stat in item.AwardStatItems)
                    {
                        // Sums only award stats whose type is 命運.
                        if (stat.Stat.StatType == GameStatType.命運)
                        {
                            point += stat.Value;
                        }
                    }
                }
            }
            return point;
        }

        /// <summary>
        /// 執行數值獎勵
        /// </summary>
        public void ExecuteAwardStat()
        {
            foreach (var item in List)
            {
                if (item.Count > 0)
                {
                    foreach (var stat in item.AwardStatItems)
                    {
                        // Every award stat of each achieved item runs on each call.
                        stat.Execute();
                    }
                }
            }
        }
    }
}

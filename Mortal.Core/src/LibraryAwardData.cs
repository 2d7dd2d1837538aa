/*
 * Grants tiered rewards based on how many library entries have been achieved. Each award item has
 * a Count threshold, and awards whose threshold is at or below the achieved count are executed or
 * have their fate-stat values summed.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 講經堂獎勵加成
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/講經堂/獎勵加成")]
    public class LibraryAwardData : ScriptableObject
    {
        [SerializeField]
        [LabelAttribute("開發備註")]
        private string _devNote = "";

        [SerializeField]
        [LabelAttribute("最大值")]
        [Min(1)]
        private int _max;

        [SerializeField]
        private LibraryItemCollection _data;

        [SerializeField]
        private LibraryAwardItem[] _awardList;

        [NaughtyAttributes.Button("計算點數")]
        private void TestPoint()
        {
            // Editor helper that logs the achieved count and the resulting fate points.
            int total = _data.GetAchieveCount();
            int point = GetFataPoint();
            Debug.Log($"{name}: 獲得成就數{total}, 命運點數{point}");
        }

        public int Max => _max; 

        public LibraryItemCollection Data => _data;

        public LibraryAwardItem[] AwardList => _awardList;

        /// <summary>
        /// 執行獎勵效果
        /// </summary>
        public void Execute()
        {
            int total = _data.GetAchieveCount();
            foreach (var item in _awardList)
            {
                // Example: with 3 entries achieved, awards with thresholds 1 and 3 run and one
                // with threshold 5 does not.
                if (item.Count <= total)
                {
                    item.Execute();
                }
            }
        }

        /// <summary>
        /// 獲得命運點數
        /// </summary>
        public int GetFataPoint()
        {
            int value = 0;

            int total = _data.GetAchieveCount();
            foreach (var item in _awardList)
            {
                if (item.Count <= total)
                {
                    foreach (var effect in item.Items)
                    {
                        // Only effects whose stat type is 命運 add to the total.
                        if (effect.Stat.StatType == GameStatType.命運)
                        {
                            value += effect.Value;
                        }
                    }
                }
            }

            return value;
        }
    }
}

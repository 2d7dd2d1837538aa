/*
 * Computes income and applies stat changes for one facility. A FlagData holds its level: state 0
 * means inactive, and state n selects _levelData[n - 1]. That level entry is combined with every
 * FacilityAdditionData whose own flag is set. GetTotalIncome adds the flat incomes and folds the
 * rates into one multiplier, and ExecuteModify runs the matching modify items.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/設施/設施資料", fileName = "FacilityItemData")]
    public class FacilityItemData : ScriptableObject
    {
        [SerializeField] private string _id = "";

        [SerializeField] [Label("等級旗標")] private FlagData _level;

        /// <summary>
        /// Ordered by level: entry 0 serves flag state 1, entry 1 serves state 2, and so on. It
        /// needs as many entries as the highest state used.
        /// </summary>
        [SerializeField] [Label("等級資料")] private FacilityLevelData[] _levelData;

        [SerializeField] [Label("追加")] private FacilityAdditionData[] _additionData;

        public bool IsActive()
        {
            return _level.State > 0;
        }

        public int GetLevel()
        {
            return _level.State;
        }

        public int GetTotalIncome()
        {
            // An inactive facility earns nothing, and its additions are not consulted.
            if (!IsActive())
            {
                return 0;
            }

            int current_level = _level.State - 1;
            int total_value = 0;
            float total_rate = 0;

            FacilityLevelData level_data = _levelData[current_level];

            total_value += level_data.BaseIncome;

            // Additions stack additively: flat incomes add to the base, and rates add together
            // rather than compound.
            foreach (var addition in _additionData)
            {
                if (addition.IsActive())
                {
                    total_value += addition.Income;
                    total_rate += addition.RateIncome;
                }
            }

            // Example: state 2 with base 100 and two active additions (income 20, rate 0.1; income
            // 0, rate 0.15) gives 120 * 1.25 = 150.
            return Mathf.RoundToInt(total_value * (1 + total_rate));
        }

        /// <summary>
        /// Expects a level state of at least 1, because it indexes _levelData[state - 1] directly.
        /// It runs the current level's modify items first, then those of each active addition, in
        /// array order.
        /// </summary>
        public void ExecuteModify()
        {
            int current_level = _level.State - 1;

            var items = _levelData[current_level].ModifyData;
            foreach (var item in items)
            {
                item.Execute();
            }

            foreach (var addition in _additionData)
            {
                if (addition.IsActive())
                {
                    var modify = addition.ModifyItem;
                    foreach (var item in modify)
                    {
                        item.Execute();
                    }
                }
            }
        }

        /// <summary>
        /// Repeats the GetTotalIncome calculation without the inactive check and logs the income.
        /// It then logs the stat, relationship and flag changes each modify item carries, without
        /// executing them.
        /// </summary>
        [Button("測試收益結果")]
        private void Test()
        {
            int current_level = _level.State - 1;
            int total_value = 0;
            float total_rate = 0;

            FacilityLevelData level_data = _levelData[current_level];

            total_value += level_data.BaseIncome;

            foreach (var addition in _additionData)
            {
                if (addition.IsActive())
                {
                    total_value += addition.Income;
                    total_rate += addition.RateIncome;
                }
            }

            int total_income = Mathf.RoundToInt(total_value * (1 + total_rate));

            Debug.Log($"總收益={total_income}");

            Debug.Log("數值調整");
            var items = level_data.ModifyData;
            foreach (var item in items)
            {
                foreach (var stat_item in item.Stat)
                {
                    Debug.Log($"{stat_item.Data.StatType}, {stat_item.Value}");
                }

                foreach (var relationship_data in item.Relationship)
                {
                    Debug.Log($"{relationship_data.Data.Type}, {relationship_data.Value}");
                }

                foreach (var flag_data in item.Flag)
                {
                    Debug.Log($"{flag_data.Data.name}, {flag_data.Value}");
                }
            }

            foreach (var addition in _additionData)
            {
                if (addition.IsActive())
                {
                    var modify = addition.ModifyItem;
                    foreach (var item in modify)
                    {
                        foreach (var stat_item in item.Stat)
                        {
                            Debug.Log($"{stat_item.Data.StatType}, {stat_item.Value}");
                        }

                        foreach (var relationship_data in item.Relationship)
                        {
                            Debug.Log($"{relationship_data.Data.Type}, {relationship_data.Value}");
                        }

                        foreach (var flag_data in item.Flag)
                        {
                            Debug.Log($"{flag_data.Data.name}, {flag_data.Value}");
                        }
                    }
                }
            }
        }

        public string GetNameKey()
        {
            return $"Facility/Name/{_id}";
        }

        public string GetEffectKey()
        {
            // The key includes the level. For example, _id "Mill" at state 3 gives
            // "Facility/Effect/Mill_3", so each level has its own key.
            return $"Facility/Effect/{_id}_{_level.State}";
        }
    }
}

/*
 * Describes one facility whose level is stored in a FlagData state: zero means not built, and a
 * state of N selects _levelData[N-1]. GetTotalIncome adds the level's base income to the flat
 * income of every active addition, then multiplies by one plus the sum of their rates.
 * ExecuteModify applies the level's modify items and then those of active additions. The Test
 * button logs the same arithmetic and modifications in the editor.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/設施/設施資料", fileName = "FacilityItemData")]
    public class FacilityItemData : ScriptableObject
    {
        [SerializeField] private string _id = "";
        /// <summary>
        /// Its State serves as both the level number and the index source, so _levelData needs at
        /// least as many entries as the highest state used.
        /// </summary>
        [SerializeField, Label("等級旗標")] private FlagData _level;
        [SerializeField, Label("等級資料")] private FacilityLevelData[] _levelData;
        [SerializeField, Label("追加")] private FacilityAdditionData[] _additionData;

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
            if (IsActive() == false)
            {
                return 0;
            }

            // State is one-based, so level 1 reads element 0.
            var index = _level.State - 1;
            int totalValue = 0;
            float rateValue = 0f;

            {
                var item = _levelData[index];
                totalValue += item.BaseIncome;
            }

            foreach (var add in _additionData)
            {
                if (add.IsActive())
                {
                    totalValue += add.Income;
                    // Rates are added together before being applied, not compounded.
                    rateValue += add.RateIncome;
                }
            }

            // The rate scales the addition income as well as the base; e.g. base 100, one active
            // addition with income 20 and rate 0.1, and another with income 0 and rate 0.15 give
            // 120 times 1.25, which is 150.
            var result = Mathf.RoundToInt(totalValue * (1f + rateValue));

            return result;
        }

        /// <summary>
        /// Requires a level state of at least 1, because the state minus one indexes _levelData
        /// directly.
        /// </summary>
        public void ExecuteModify()
        {
            var index = _level.State - 1;
            {
                var item = _levelData[index];
                foreach (var node in item.ModifyData)
                {
                    // Level modifications run before those of active additions.
                    node.Execute();
                }
            }

            foreach (var add in _additionData)
            {
                if (add.IsActive())
                {
                    foreach (var node in add.ModifyItem)
                    {
                        node.Execute();
                    }
                }
            }
        }
        
        public string GetNameKey()
        {
            return "Facility/Name/" + _id;
        }

        public string GetEffectKey()
        {
            // Includes the current level, so a facility with id A at level 2 yields
            // Facility/Effect/A_2.
            return $"Facility/Effect/{_id}_{_level.State}";
        }
        
        /// <summary>
        /// Editor-only check that repeats GetTotalIncome's arithmetic and lists each stat,
        /// relationship and flag change without applying any of them.
        /// </summary>
        [Button("測試收益結果")]
        private void Test()
        {
            var index = _level.State - 1;
            int totalValue = 0;
            float rateValue = 0f;

            {
                var item = _levelData[index];
                totalValue += item.BaseIncome;
            }

            foreach (var add in _additionData)
            {
                if (add.IsActive())
                {
                    totalValue += add.Income;
                    rateValue += add.RateIncome;
                }
            }

            var result = Mathf.RoundToInt(totalValue * (1f + rateValue));
            Debug.Log($"總收益={result}");
            Debug.Log($"數值調整");

            {
                var item = _levelData[index];
                foreach (var node in item.ModifyData)
                {
                    foreach (var stat in node.Stat)
                    {
                        Debug.Log($"{stat.Data.StatType}, {stat.Value}");
                    }

                    foreach (var rs in node.Relationship)
                    {
                        Debug.Log($"{rs.Data.Type}, {rs.Value}");
                    }

                    foreach (var item1 in node.Flag)
                    {
                        Debug.Log($"{item1.Data.name}, {item1.Value}");
                    }
                }
            }

            foreach (var add in _additionData)
            {
                if (add.IsActive())
                {
                    foreach (var node in add.ModifyItem)
                    {
                        foreach (var stat in node.Stat)
                        {
                            Debug.Log($"{stat.Data.StatType}, {stat.Value}");
                        }

                        foreach (var rs in node.Relationship)
                        {
                            Debug.Log($"{rs.Data.Type}, {rs.Value}");
                        }

                        foreach (var item1 in node.Flag)
                        {
                            Debug.Log($"{item1.Data.name}, {item1.Value}");
                        }
                    }
                }
            }
        }
    }
}

/*
 * Defines a book item that, when flagged as martial, tracks a training level and a point count
 * through an ordered list of level entries. Learn and DirectLevelUp both take the entry at the
 * current level through GetCurrentMartialData, raise the level, and pass that entry to
 * MartialLevelUpStatModify. That method raises the stat event and applies each non-zero stat
 * change, and CanModifyMartialStat gates martial-stat changes against the book's tier. Reset
 * clears level and points, SetMartial restores them from a save, and the Button methods are editor
 * helpers for trying out training.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace Mortal.Core
{
    /// <summary>
    /// 書籍
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/道具/書籍", fileName = "New Book")]
    public class Book : ItemData, IBookItem, IGameStat
    {
        [SerializeField]
        [LabelAttribute("是否為武功秘笈")]
        private bool _martial;

        [SerializeField]
        [LabelAttribute("是否為完整秘笈")]
        [NaughtyAttributes.ShowIf("IsMartial")]
        private bool _complete;

        /// <summary>
        /// Shown only for martial books that are not complete; the validator rejects null or empty
        /// text.
        /// </summary>
        [SerializeField]
        [LabelAttribute("對應的完整秘笈編號")]
        [NaughtyAttributes.ShowIf(EConditionOperator.And, "NotComplete", "Martial")]
        [NaughtyAttributes.ValidateInput(nameof(RequiredCompleteId), "請輸入完整秘笈編號")]
        private string _completeId = string.Empty;

        /// <summary>
        /// Shown only for complete martial books.
        /// </summary>
        [SerializeField]
        [LabelAttribute("秘笈殘篇的編號")]
        [NaughtyAttributes.ShowIf(EConditionOperator.And, "Complete", "Martial")]
        [NaughtyAttributes.ReorderableList]
        private string[] _partId;

        [SerializeField]
        [LabelAttribute("升級數值變化事件")]
        [NaughtyAttributes.ShowIf("IsMartial")]
        private MartialModifyStatEvent _martialStataModifyEvent;

        [SerializeField]
        [LabelAttribute("類型")]
        [NaughtyAttributes.ShowIf("IsMartial")]
        private MartialType _martialType;

        [SerializeField]
        [LabelAttribute("門派")]
        [NaughtyAttributes.ShowIf("IsMartial")]
        private MartialFactionType[] _martialFaction;

        /// <summary>
        /// The book's tier from 1 to 5; CanModifyMartialStat compares stats against this value, not
        /// against the training level.
        /// </summary>
        [SerializeField]
        [LabelAttribute("武功階級")]
        [NaughtyAttributes.ShowIf("IsMartial")]
        [Min(1)]
        [NaughtyAttributes.MaxValue(5)]
        private int _martialLevel;

        /// <summary>
        /// Used as a 0-based index into _martialLevelData, so 0 means the first entry is still
        /// being trained; it equals the array length at max level.
        /// </summary>
        [SerializeField]
        [LabelAttribute("目前等級")]
        [NaughtyAttributes.ShowIf("IsMartial")]
        private int _currentMartialLevel;

        /// <summary>
        /// Points gathered toward the current entry's Points; Learn sets it back to 0 on every
        /// level gain.
        /// </summary>
        [SerializeField]
        [LabelAttribute("目前修練點數")]
        [NaughtyAttributes.ReadOnly]
        private int _currentLevelPoint;

        [SerializeField]
        [LabelAttribute("等級清單")]
        [NaughtyAttributes.ShowIf("IsMartial")]
        private MartialLevelData[] _martialLevelData;

        [SerializeField]
        [LabelAttribute("關聯數值加成")]
        [NaughtyAttributes.ShowIf("IsMartial")]
        private BookLevelStatConvertData[] _relationStatConvert;

        [Button("測試修練")]
        private void TestMartialLearn()
        {
            // Learn returns true only when this point completes a level, so any other outcome
            // takes the second branch.
            if (Learn(1))
            {
                Debug.Log("秘笈升級!");
            }
            else
            {
                Debug.Log("無法修練!");
            }
        }

        [Button("重置修練")]
        private void ResetLearn()
        {
            _currentMartialLevel = 0;
            _currentLevelPoint = 0;
        }

        /// <summary>
        /// 計算修練點數
        /// </summary>
        [Button("修練點數計算")]
        private void PrintLearnPoints()
        {
            // Sums Points across all entries, e.g. entries of 3, 5 and 8 give 16, the number of
            // Learn(1) calls needed to reach max level.
            int total = 0;
            foreach (var item in _martialLevelData)
            {
                total += item.Points;
            }
            Debug.Log($"{Id} 修練點數總和：{total}");
        }

        private bool RequiredCompleteId(string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        public bool IsMartial => _martial;

        public bool Complete => _complete;

        public bool NotComplete => !_complete;

        public string[] PartId => _partId;

        public string CompleteId => _completeId;

        public override GameItemType ItemType => GameItemType.書籍;

        public int CurrentMartialLevel => _currentMartialLevel;

        public int MaxLevel => _martialLevelData.Length;

        public MartialType MartialType => _martialType;

        public MartialFactionType[] MartialFaction => _martialFaction;

        /// <summary>
        /// Compares against the entry count, e.g. 5 entries means max level is reached at 5.
        /// </summary>
        public bool IsMaxLevel => _currentMartialLevel == _martialLevelData.Length;

        public int CurrentLevelPoints => _currentLevelPoint;

        public BookLevelStatConvertData[] RelationStatConvert => _relationStatConvert;

        public MartialLevelData[] LevelData => _martialLevelData;

        /// <summary>
        /// 目前修練等級的數值
        /// </summary>
        public float MartialLevelAmount => (float)CurrentMartialLevel / (float)MaxLevel;

        /// <summary>
        /// 目前修練階段數值
        /// </summary>
        public float CurrentMartialPointAmount
        {
            get
            {
                // At max level there is no entry to divide by, so the value is fixed at 1.
                if (IsMaxLevel)
                {
                    return 1;
                }
                int levelPoint = GetCurrentMartialLevelPoints();
                // Example: 2 points toward an entry needing 4 gives 0.5.
                return (float)CurrentLevelPoints / (float)levelPoint;
            }
        }

        public override void Reset()
        {
            // Also clears training progress, on top of the count the base Reset clears.
            base.Reset();
            _currentMartialLevel = 0;
            _currentLevelPoint = 0;
        }

        /// <summary>
        /// 設定修練等級與點數
        /// </summary>
        /// <param name="level"></param>
        /// <param name="currentPoints"></param>
        public void SetMartial(int level, int currentPoints)
        {
            // Stores the values with no range check and without reapplying level-up stats, so
            // loading a save leaves stats untouched.
            _currentMartialLevel = level;
            _currentLevelPoint = currentPoints;
        }

        /// <summary>
        /// 取得目前等級資料的需求點數
        /// </summary>
        public int GetCurrentMartialLevelPoints()
        {
            var target = GetCurrentMartialData();
            if (target != null)
            {
                return target.Points;
            }
            // Returned at max level, where GetCurrentMartialData gives null.
            return 0;
        }

        public bool Learn(int point)
        {
            var target = GetCurrentMartialData();
            if (target != null)
            {
                // Points are added only when the entry's Check passes, and Consumable is called on
                // the entry before they are added.
                if (target.Check())
                {
                    target.Consumable();
                    _currentLevelPoint += point;

                    var needPoint = target.Points;

                    // Example: need 3, have 2, Learn(1) gives 3 and the level rises; extra points
                    // are not carried over, since Learn(5) with need 3 also ends at 0.
                    if (_currentLevelPoint >= needPoint)
                    {
                        _currentMartialLevel++;
                        _currentLevelPoint = 0;

                        MartialLevelUpStatModify(target);

                        return true;
                    }
                }
            }
            // Reached when there is no entry, the check fails, or points were added without
            // meeting the need.
            return false;
        }

        /// <summary>
        /// 不需要修練次數，直接修練等級提升
        /// </summary>
        public bool DirectLevelUp()
        {
            // Skips Check, Consumable and the point requirement entirely.
            MartialLevelData target = GetCurrentMartialData();
            if (target != null)
            {
                // 提升等級
                _currentMartialLevel++;

                // 異動能力值
                MartialLevelUpStatModify(target);
                
                // Below max level, the gathered points carry over to the next entry; at max level
                // they are cleared.
                if (_currentMartialLevel == _martialLevelData.Length)
                {
                    _currentLevelPoint = 0;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public MartialLevelData GetCurrentMartialData()
        {
            if (_currentMartialLevel < _martialLevelData.Length)
            {
                return _martialLevelData[_currentMartialLevel];
            }
            // Logs the 1-based level number, e.g. level index 5 in a 5-entry list logs 6.
            Debug.Log($"找不到秘笈等級 {_currentMartialLevel + 1} 的設定");
            return null;
        }

        public int GetNextLevelRequirePoints()
        {
            var target = GetCurrentMartialData();
            if (target != null)
            {
                // Example: need 5 with 2 gathered returns 3; at max level it returns 0.
                return target.Points - _currentLevelPoint;
            }
            return 0;
        }

        public override string GetTitleKey()
        {
            return "Book/Title/" + Id;
        }

        public override string GetNameKey()
        {
            return "Book/Name/" + Id;
        }

        public override string GetDescKey()
        {
            return "Book/Desc/" + Id;
        }

        private void MartialLevelUpStatModify(MartialLevelData data)
        {
            foreach (var item in data.LevelUpStat)
            {
                // Entries with a value of 0 are skipped entirely and raise no event.
                if (item.Value != 0)
                {
                    if (item.IsMartialStat())
                    {
                        // Passes the book's tier, not its current training level.
                        if (CanModifyMartialStat(_martialLevel, item))
                        {
                            // Listeners are notified before the change is applied.
                            _martialStataModifyEvent.Raise(item);
                            item.Apply();
                        }
                    }
                    else
                    {
                        _martialStataModifyEvent.Raise(item);
                        item.Apply();
                    }
                }
            }
        }

        private bool CanModifyMartialStat(int martialLevel, MartialModifyStat stat)
        {
            // Example: value 60 gives 60/25 = 2, plus 1 = 3, so it passes for tiers 1 to 3 and
            // fails for tier 4; integer division drops the remainder.
            int targetScore = stat.GetValue();
            int level = targetScore / 25;
            level++;

            if (level >= martialLevel)
            {
                return true;
            }
            return false;
        }
    }
}

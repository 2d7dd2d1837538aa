/*
 * A ScriptableObject describing one upgradable item and its progress: current level, points toward
 * the next level, and whether it has been developed. Upgrade adds points and moves up one level
 * when the current level's threshold is reached. UpdateStatus recomputes the display ratios and
 * can wrap a maxed item back to level 0. The refund helpers total what has been spent and return
 * 90% of it. A level equal to LevelCounts means maxed, while Reset and ResetDevelop use -1.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/開發項目/單一項目", fileName = "UpgradeItem")]
    public class UpgradeItemData : ScriptableObject
    {
        [SerializeField, Label("ID")] private string _key = "";
        [SerializeField] private string _note = "";
        [SerializeField, Label("類型")] private UpgradeItemType _itemType = UpgradeItemType.毒術;
        [SerializeField, Label("花費金錢"), MinValue(0)] private int _costMoney = 1;

        /// <summary>
        /// In the editor, runtime changes to these serialized fields modify the asset itself.
        /// </summary>
        [SerializeField, MinValue(0), Label("目前花費點數")] private int _currentPoints = 0;
        [SerializeField, Label("已開發")] private bool _alreadyDevelop = false;
        [SerializeField, Label("目前等級")] private int _currentLevel = 0;
        [SerializeField, Label("滿級自動歸零")] private bool _resetWhenMaxLevel;
        [SerializeField, Label("等級經驗")] private UpgradeItemLevel[] _upgradeLevels;
        [SerializeField, Label("決鬥關聯數值")] private UpgradeRelationItem[] _combatRelationItem;
        [SerializeField, Label("戰役關聯數值")] private UpgradeRelationItem[] _battleRelationItem;
        [SerializeField, MinValue(1), MaxValue(5), Label("門派規模要求")] private int _requiredSectlevel = 1;
        [SerializeField, Label("可進化項目")] private UpgradeDevelopItem[] _evolutionItems;
        [SerializeField, Label("滿級獲得道具")] private UpgradeItemModify[] _itemModify;
        [SerializeField, Label("圖片"), ShowAssetPreview(64, 64)] private Sprite _icon;

        /// <summary>
        /// This list is rebuilt each time GetCurrentEvolutionItems is called.
        /// </summary>
        private List<UpgradeDevelopItem> _currentEvoItems;

        public string Key => _key;
        public string Note => _note;
        public int CostMoney => _costMoney;
        public bool AlreadyDevelop => _alreadyDevelop;
        public UpgradeItemType ItemType => _itemType;
        public UpgradeItemLevel[] UpgradeLevels => _upgradeLevels;
        public int RequiredSectLevel => _requiredSectlevel;
        public int LevelCounts => _upgradeLevels.Length;
        public int CurrentPoints => _currentPoints;
        public int CurrentLevel => _currentLevel;
        public float CurrentLevelProgress { get; private set; }
        public float CurrentPointProgress { get; private set; }
        public Sprite Icon => _icon;
        public UpgradeRelationItem[] CombatRelationItem => _combatRelationItem;
        public UpgradeRelationItem[] BattleRelationItem => _battleRelationItem;
        public UpgradeItemModify[] ItemModify => _itemModify;

        /// <summary>
        /// The item is maxed when its level equals the number of level entries, which is one past
        /// the last valid index.
        /// </summary>
        public bool IsMaxLevel => (_currentLevel == LevelCounts);

        /// <summary>
        /// Upgrade, GetCurrentItemLevel and UpdateStatus index _upgradeLevels with the level, so
        /// after this they need Setup or Init to bring it to 0 or above.
        /// </summary>
        public void Reset()
        {
            _currentPoints = 0;
            _currentLevel = -1;
            _alreadyDevelop = false;
        }

        /// <summary>
        /// Restarts progress at level 0 but leaves the developed flag unchanged.
        /// </summary>
        public void Init()
        {
            _currentPoints = 0;
            _currentLevel = 0;
        }

        /// <summary>
        /// Same as Reset except that the developed flag is kept.
        /// </summary>
        public void ResetDevelop()
        {
            _currentPoints = 0;
            _currentLevel = -1;
        }

        public int GetLevelPoints(int index) => _upgradeLevels[index].LevelPoints;

        public UpgradeItemLevel GetCurrentItemLevel() => _upgradeLevels[_currentLevel];

        public void Setup(int level, int points, bool alreadyDevelop)
        {
            _currentLevel = level;
            _currentPoints = points;
            _alreadyDevelop = alreadyDevelop;
        }

        public void SetAlreadyDevelop(bool status) => _alreadyDevelop = status;

        /// <summary>
        /// Excess points do not carry over: going from 8 to 13 against a threshold of 10 moves up
        /// one level and the extra 3 are dropped. The level must be below LevelCounts, or the index
        /// throws.
        /// </summary>
        public bool Upgrade(int points)
        {
            UpgradeItemLevel itemLevel = _upgradeLevels[_currentLevel];
            _currentPoints += points;
            if (_currentPoints >= itemLevel.LevelPoints)
            {
                _currentLevel++;
                _currentPoints = 0;
                itemLevel.ModifyFlag();
                return true;
            }
            return false;
        }

        public void UpdateStatus()
        {
            if (_upgradeLevels.Length == 0)
            {
                return;
            }

            // With auto-reset on, a maxed item wraps back to level 0 with no points before
            // progress is computed.
            if (_resetWhenMaxLevel && _currentLevel == _upgradeLevels.Length)
            {
                Init();
            }

            // For example, level 2 of 5 gives 0.4.
            CurrentLevelProgress = _currentLevel * 1f / _upgradeLevels.Length;

            if (_currentLevel == _upgradeLevels.Length)
            {
                CurrentPointProgress = 1;
            }
            else
            {
                int points = _upgradeLevels[_currentLevel].LevelPoints;
                // For example, 3 of 12 points gives 0.25; a LevelPoints of 0 would give infinity,
                // or NaN when no points have been spent.
                CurrentPointProgress = _currentPoints * 1f / points;
            }
        }

        public List<UpgradeDevelopItem> GetCurrentEvolutionItems()
        {
            // Each call builds a new list, so callers can change it without touching the asset's
            // array.
            _currentEvoItems = new List<UpgradeDevelopItem>();
            foreach (var item in _evolutionItems)
            {
                _currentEvoItems.Add(item);
            }
            return _currentEvoItems;
        }

        /// <summary>
        /// Sums the money for every completed level plus the partial points, then returns 90%
        /// rounded. With levels of 10 and 20 points, level 2, 5 extra points and a cost of 2, that
        /// is (10 + 20 + 5) × 2 = 70, so 63 is returned.
        /// </summary>
        public int GetTotalReturnCostMoney()
        {
            int total = 0;
            for (int i = 0; i < _currentLevel; i++)
            {
                int cost = _upgradeLevels[i].LevelPoints * _costMoney;
                total += cost;
            }
            total += _currentPoints * _costMoney;
            total = Mathf.RoundToInt(total * 0.9f);
            return total;
        }

        /// <summary>
        /// Same walk as the money refund, counting points only: 30 points spent give 27 back.
        /// </summary>
        public int GetTotalReturnCostPoints()
        {
            int total = 0;

            for (int i = 0; i < _currentLevel; i++)
            {
                var level = _upgradeLevels[i].LevelPoints;
                total += level;
            }

            total += _currentPoints;
            total = Mathf.RoundToInt(total * 0.9f);
            return total;
        }

        /// <summary>
        /// Localization keys are built from the item ID; an ID of X gives Equip/Title/X.
        /// </summary>
        public string GetTitleKey() => $"Equip/Title/{_key}";

        public string GetNameKey() => $"Equip/Name/{_key}";

        public string GetDescKey() => $"Equip/Desc/{_key}";

        /// <summary>
        /// Editor button: adds one point, logs a level-up if one happened, then refreshes the
        /// progress values.
        /// </summary>
        [Button("測試升級", EButtonEnableMode.Always)]
        private void TestUpgrade()
        {
            var result = Upgrade(1);
            if (result)
            {
                Debug.Log("升級!");
            }
            UpdateStatus();
            Debug.Log($"目前等級：{_currentLevel}");
        }

        /// <summary>
        /// Unlike Init, this also refreshes the progress values.
        /// </summary>
        [Button("重置", EButtonEnableMode.Always)]
        private void ResetUpgrade()
        {
            _currentPoints = 0;
            _currentLevel = 0;
            UpdateStatus();
        }
    }
}

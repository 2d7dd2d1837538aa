/*
 * ScriptableObject for one developable upgrade item. It holds authored data (level thresholds,
 * money cost, relation items, evolution items, icon) alongside mutable progress: current level,
 * points and the developed flag. Setup, Init, Reset and ResetDevelop write the progress fields.
 * Upgrade adds points and advances at most one level. UpdateStatus must run afterward to refresh
 * the two progress fractions. The refund methods total the spent points or money and return 90
 * percent.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/開發項目/單一項目", fileName = "UpgradeItem")]
    public class UpgradeItemData : ScriptableObject
    {
        [SerializeField, Label("ID")]
        private string _key = "";
    
        [SerializeField]
        private string _note = "";
    
        [SerializeField, Label("類型")]
        private UpgradeItemType _itemType = UpgradeItemType.毒術;
    
        [SerializeField, Label("目前花費點數"), MinValue(0)]
        private int _currentPoints;
    
        [SerializeField, Label("已開發")]
        private bool _alreadyDevelop;
    
        [SerializeField, Label("目前等級")]
        private int _currentLevel;
    
        [SerializeField, Label("滿級自動歸零")]
        private bool _resetWhenMaxLevel;
    
        [SerializeField, Label("花費金錢"), MinValue(0)]
        private int _costMoney = 1;
    
        [SerializeField, Label("等級經驗")]
        private UpgradeItemLevel[] _upgradeLevels;
    
        [SerializeField, MinValue(1), MaxValue(5), Label("門派規模要求")]
        private int _requiredSectlevel = 1;
        
        [SerializeField, Label("決鬥關聯數值")]
        private UpgradeRelationItem[] _combatRelationItem;
    
        [SerializeField, Label("戰役關聯數值")]
        private UpgradeRelationItem[] _battleRelationItem;
    
        [SerializeField, Label("可進化項目")]
        private UpgradeDevelopItem[] _evolutionItems;
    
        [SerializeField, Label("滿級獲得道具")]
        private UpgradeItemModify[] _itemModify;
    
        [SerializeField, Label("圖片"), ShowAssetPreview(64, 64)]
        private Sprite _icon;

        /// <summary>
        /// Rebuilt on each GetCurrentEvolutionItems call.
        /// </summary>
        private List<UpgradeDevelopItem> _currentEvoItems;
        
        public string Key => _key;
        public string Note => _note;
        public int CostMoney => _costMoney;
        public bool AlreadyDevelop => _alreadyDevelop;
        public UpgradeItemType ItemType => _itemType;
        public UpgradeItemLevel[] UpgradeLevels => _upgradeLevels;
        public int RequiredSectLevel => _requiredSectlevel;
        /// <summary>
        /// Valid level indexes are 0 to LevelCounts - 1. A level equal to LevelCounts means every
        /// level is complete.
        /// </summary>
        public int LevelCounts => _upgradeLevels.Length;
        public int CurrentPoints => _currentPoints;
        public int CurrentLevel => _currentLevel;
        //0~1
        public float CurrentLevelProgress { get; private set; }

        //0~1
        public float CurrentPointProgress { get; private set; }

        public Sprite Icon => _icon;

        public UpgradeRelationItem[] CombatRelationItem => _combatRelationItem;
        public UpgradeRelationItem[] BattleRelationItem => _battleRelationItem;
        public UpgradeItemModify[] ItemModify => _itemModify;
        public bool IsMaxLevel => _currentLevel == LevelCounts;
        
        [Button("測試升級")]
        private void TestUpgrade()
        {
            if (Upgrade(1))
            {
                Debug.Log("升級!");
            }

            UpdateStatus();
            Debug.Log($"目前等級：{_currentLevel}");

        }

        [Button("重置")]
        private void ResetUpgrade()
        {
            _currentPoints = 0;
            _currentLevel = 0;
            UpdateStatus();
        }
        
        public void Reset()
        {
            _currentPoints = 0;
            _currentLevel = -1;
            _alreadyDevelop = false;
        }

        public void Init()
        {
            _currentPoints = 0;
            _currentLevel = 0;
        }

        public void ResetDevelop()
        {
            _currentPoints = 0;
            _currentLevel = -1;
        }

        /// <summary>
        /// Threshold points for the given level index.
        /// </summary>
        public int GetLevelPoints(int index) { return _upgradeLevels[index].LevelPoints; }

        /// <summary>
        /// Valid only while _currentLevel is 0 to LevelCounts - 1.
        /// </summary>
        public UpgradeItemLevel GetCurrentItemLevel()
        {
            return _upgradeLevels[_currentLevel];
        }
        
        /// <summary>
        /// Nothing is validated here, and the progress fractions stay stale until UpdateStatus is
        /// called.
        /// </summary>
        public void Setup(int level, int points, bool alreadyDevelop)
        {
            _currentLevel = level;
            _currentPoints = points;
            _alreadyDevelop = alreadyDevelop;
        }

        public void SetAlreadyDevelop(bool status)
        {
            _alreadyDevelop = status;
        }
        
        //是否升級
        public bool Upgrade(int points)
        {
            //目前等級
            UpgradeItemLevel itemLevel = _upgradeLevels[_currentLevel];

            //增加經驗
            _currentPoints += points;

            //是否大於等於等級經驗
            if (_currentPoints >= itemLevel.LevelPoints)
            {
                // Points over the threshold are discarded. If the level needs 10, the item has 8
                // and 5 more are added, it levels up with 0 points, and 3 are lost.
                _currentLevel += 1;
                _currentPoints = 0;

                // The flag is modified on the level just completed, not on the new one.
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

            // With wrap-around enabled, a finished item goes back to level 0 with 0 points before
            // the fractions are computed.
            if (_resetWhenMaxLevel 
                && _currentLevel == _upgradeLevels.Length)
            {
                Init();
            }

            // Example: level 2 of 5 gives 0.4.
            CurrentLevelProgress = _currentLevel * 1.0f / _upgradeLevels.Length;

            //是否為最高等級
            if (_currentLevel == _upgradeLevels.Length)
            {
                CurrentPointProgress = 1f;
                return;
            }

            int levelPoints = _upgradeLevels[_currentLevel].LevelPoints;

            // Example: 3 of 10 points gives 0.3.
            CurrentPointProgress = _currentPoints * 1.0f / levelPoints;
        }
        
        public List<UpgradeDevelopItem> GetCurrentEvolutionItems()
        {
            // Returns a new list copied from the authored array, so callers can change it without
            // touching the asset data.
            _currentEvoItems = new List<UpgradeDevelopItem>();
            foreach (var item in _evolutionItems)
            {
                _currentEvoItems.Add(item);
            }
            return _currentEvoItems;
        }
        
        //取得返還的金錢
        public int GetTotalReturnCostMoney()
        {
            // Example: costMoney 2, level points [10, 20], current level 2 and 5 points give 30×2
            // + 5×2 = 70, and 90 percent of that rounds to 63.
            int costTotal = 0;
            for (int i = 0; i < _currentLevel; i++)
            {
                int point = _upgradeLevels[i].LevelPoints * _costMoney;
                costTotal += point;
            }

            costTotal += _currentPoints * _costMoney;

            //9成
            costTotal = Mathf.RoundToInt(costTotal * 0.9f);

            return costTotal;
        }
        
        //取得返還的點數
        public int GetTotalReturnCostPoints()
        {
            // The same sum as the money refund, without the cost factor. The same example gives
            // 35, which rounds to 32.
            int pointTotal = 0;
            for (int i = 0; i < _currentLevel; i++)
            {
                int point = _upgradeLevels[i].LevelPoints;
                pointTotal += point;
            }

            pointTotal += _currentPoints;

            //9成
            pointTotal = Mathf.RoundToInt(pointTotal * 0.9f);

            return pointTotal;
        }
        
        public int GetNextLevelRequirePoints()
        {
            // Returns 0 when the level is -1 or at the maximum, because there is no current
            // threshold then.
            var current = _currentLevel >= 0 && _currentLevel < LevelCounts ? GetCurrentItemLevel() : null;

            return current != null 
                ? current.LevelPoints - _currentPoints 
                : 0;
        }
        
        /// <summary>
        /// Localization keys built from the item ID under fixed prefixes.
        /// </summary>
        public string GetTitleKey() { return "Equip/Title/" + _key; }
        public string GetNameKey() { return "Equip/Name/" + _key; }
        public string GetDescKey() { return "Equip/Desc/" + _key; }
    }
}

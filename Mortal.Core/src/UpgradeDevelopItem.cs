/*
 * Describes one unlock step toward a next upgrade item: the level it needs, a point refund ratio
 * and extra conditions that must all pass.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [Serializable]
    public class UpgradeDevelopItem
    {
        [SerializeField]
        [AllowNesting]
        [Label("進化項目")]
        private UpgradeItemData _nextItem;
        
        /// <summary>
        /// 升級項目的升級等級
        /// </summary>
        public UpgradeItemData NextItem => _nextItem;
        
        [SerializeField]
        [AllowNesting]
        [Label("需要等級")]
        private int _requiredLevel;

        /// <summary>
        /// 解鎖需要等級
        /// </summary>
        public int RequiredLevel
        {
            get
            {
                // Once the next item is developed, the reported required level is 0 regardless of
                // _requiredLevel.
                if (_nextItem.AlreadyDevelop == true)
                {
                    return 0;
                }
                return _requiredLevel;
            }
        }
        
        [SerializeField]
        [AllowNesting]
        [MinValue(0)]
        [MaxValue(1)]
        [Label("歸還點數比例")]
        private float _restorePointsRatio;
        
        /// <summary>
        /// 解鎖等級時返還點數比例
        /// </summary>
        public float RestorePointsRatio => _restorePointsRatio;
        
        [SerializeField]
        [Label("其他條件")]
        private ConditionResultItem[] _conditions;

        /// <summary>
        /// 解鎖條件
        /// </summary>
        public ConditionResultItem[] Conditions => _conditions;

        /// <summary>
        /// 檢查解鎖條件結果
        /// </summary>
        /// <returns>結果</returns>
        public bool CheckConditions()
        {
            // 如果條件陣列為空白表示可以解鎖
            if (_conditions.Length == 0)
            {
                return true;
            }
            
            // Stops at the first failing condition, so later checks are not evaluated; with three
            // conditions where the second fails, the third never runs.
            foreach (var item in _conditions)
            {
                if (item.Check() == false)
                {
                    return false;
                }
            }
            return true;
        }
    }
}

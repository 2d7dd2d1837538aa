/*
 * Describes one time-limited shop set: the game year and month it is released in, optional mission
 * conditions, the items it sells and a trigger flag that ShopDatabase sets once the set has been
 * added.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/商店/特定時間商品", fileName = "ShopItemTime")]
    public class ShopItemTimeData : ScriptableObject
    {
        [SerializeField, Label("年"), MinValue(1), MaxValue(9)]
        int _year = 1;

        [SerializeField, Label("月"), MinValue(1), MaxValue(12)]
        int _month = 1;

        /// <summary>
        /// ShopDatabase changes this flag at runtime, and its state is carried in the game save,
        /// matched by asset name.
        /// </summary>
        [SerializeField, Label("是否觸發")]
        bool _isTrigger;

        [SerializeField, Label("檢查任務狀態")] bool _checkMissionStat;

        /// <summary>
        /// ShowIf only hides this array in the inspector; ShopDatabase reads it only while
        /// _checkMissionStat is set.
        /// </summary>
        [SerializeField, Label("任務狀態設定"), ReorderableList, ShowIf("_checkMissionStat")] PlayerMissionStat[] _missionStat;

        [SerializeField, Label("販售商品")]
        ShopItemsData _itemData;

        public int Year => _year;
        public int Month => _month;
        public bool IsTrigger => _isTrigger;
        public ShopItemsData ItemData => _itemData;
        public bool CheckMissionStat => _checkMissionStat;
        public PlayerMissionStat[] MissionStat => _missionStat;

        public void SetTrigger(bool value)
        {
            _isTrigger = value;
        }
    }
}

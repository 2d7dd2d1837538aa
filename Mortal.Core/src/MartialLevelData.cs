/*
 * Settings for one martial level: points required, stat changes on level-up, consumables paid and
 * a learn condition. Check defers to the condition asset, and Consumable applies each consumable
 * in list order.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 武功每一等級數值與消耗點數設定
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/武功/等級資料", fileName = "MartialLevel")]
    public class MartialLevelData : ScriptableObject
    {
        [SerializeField, Label("所需點數"), Min(1)] private int _points = 1;
        [SerializeField, Label("調整數值")] private List<MartialModifyStat> _levelupStats = new List<MartialModifyStat>();
        [SerializeField, Label("消耗數值")] private List<MartialLearnConsumable> _consumable = new List<MartialLearnConsumable>();
        [SerializeField, Label("修練條件")] private MartialLearnCondition _condition = default;

        public int Points => _points;
        public MartialLearnCondition Condition => _condition;
        public List<MartialModifyStat> LevelUpStat => _levelupStats;
        public List<MartialLearnConsumable> ConsumableList => _consumable;

        /// <summary>
        /// Requires _condition to be assigned. The result is whatever MartialLearnCondition.Check
        /// returns.
        /// </summary>
        public bool Check()
        {
            return _condition.Check();
        }

        public void Consumable()
        {
            foreach (var item in _consumable)
            {
                item.Apply();
            }
        }

        private bool CanModifyMartialStat(int martialLevel, MartialModifyStat stat)
        {
            // Uses integer division. A stat value of 49 gives 49/25+1 = 2, so levels up to 2 pass
            // and level 3 fails. A value of 50 raises the limit to 3.
            if ((stat.GetValue() / 25) + 1 >= martialLevel)
                return true;

            return false;
        }
    }
}

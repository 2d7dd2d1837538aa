/*
 * Applies a list of martial stat changes as a cost, with the logic type choosing between applying
 * every entry or just one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 武學習得伏筆消耗組別
    /// </summary>
    [System.Serializable]
    public class MartialLearnConsumable
    {
        [SerializeField]
        private List<MartialModifyStat> _consumable = new List<MartialModifyStat>();
        [SerializeField]
        [Label("邏輯")]
        private LogicOperatorType _logicType;



        /// <summary>
        /// 邏輯類型
        /// </summary>
        public LogicOperatorType LogicType => _logicType;

        /// <summary>
        /// 消耗清單
        /// </summary>
        public List<MartialModifyStat> ConsumableList => _consumable;



        /// <summary>
        /// 觸發消耗
        /// </summary>
        public void Apply()
        {
            // Logic types other than AND and OR match no case and apply nothing.
            switch (_logicType)
            {
                // Applies every entry in list order, whatever the stats currently hold.
                case LogicOperatorType.AND:
                    foreach (var data in _consumable)
                        data.Apply();
                    break;
                // Applies only the first entry whose stat currently reads above zero, then
                // returns; if none is positive nothing is applied. Values 0, 3, 5 apply only the
                // second entry.
                case LogicOperatorType.OR:
                    foreach (var data in _consumable)
                    {
                        if (data.GetValue() > 0)
                        {
                            data.Apply();
                            return;
                        }
                    }
                    break;
            }
        }
    }
}

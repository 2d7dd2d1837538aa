/*
 * Compares the results of two stat group variables with an operator picked in the Inspector.
 */
using System;
using NaughtyAttributes;
using OBB.Framework.ScriptableEvent;
using UnityEngine;

namespace Mortal.Core
{
    [Serializable]
    public class StatCompareItem
    {
        [SerializeField]
        [Label("比較")]
        [AllowNesting]
        private StatCompareType _compareOp;
        
        [SerializeField]
        [Label("變數1")]
        [Required("ddd")]
        private StatGroupVariable _value1;

        [SerializeField]
        [Label("變數2")]
        private StatGroupVariable _value2;

        /// <summary>
        /// Each call evaluates _value1 and then _value2 through GetResult, so the outcome follows
        /// their current state on every call; the operator is applied as value1 op value2 by
        /// GameStatUtils.StatCompare.
        /// </summary>
        public bool Check()
        {
            if (_value1 == null)
            {
                Debug.LogError("未定義變數1");
            }

            if (_value2 == null)
            {
                Debug.LogError("未定義變數2");
            }
            
            int value1 = _value1.GetResult();
            int value2 = _value2.GetResult();
            return GameStatUtils.StatCompare(value1, value2, _compareOp);
        }
    }
}

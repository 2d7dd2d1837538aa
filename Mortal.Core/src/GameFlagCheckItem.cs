/*
 * Tests a flag's current State against a fixed value with the chosen comparison, reading the flag
 * afresh on every Check call.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 遊戲旗標判斷結構
    /// </summary>
    [System.Serializable]
    public class GameFlagCheckItem
    {
        [SerializeField]
        [Label("旗標名稱")]
        private FlagData _flag;
        [SerializeField]
        [Label("比較方式")]
        [AllowNesting]
        private StatCompareType _compare;
        [SerializeField]
        [Label("比較數值")]
        [AllowNesting]
        private int _value;



        /// <summary>
        /// 檢查
        /// </summary>
        public bool Check()
        {
            // The flag's State is the left operand and _value the right one, passed to the
            // StatCompare extension.
            return _flag.State.StatCompare(_value, _compare);
        }
    }
}

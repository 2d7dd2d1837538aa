/*
 * Single condition for martial learning: reads a MartialStatReference's current value and compares
 * it with a fixed number using the chosen operator.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 武學習得對比項目
    /// </summary>
    [System.Serializable]
    public class MartialLearnCompareItem
    {
        [SerializeField]
        private StatCompareType _compareOp;
        [SerializeField]
        private MartialStatReference _stat;
        [SerializeField]
        private int _value;

        /// <summary>
        /// 比較類型
        /// </summary>
        public StatCompareType CompareOp => _compareOp;

        /// <summary>
        /// 比較數值
        /// </summary>
        public int Value => _value;

        /// <summary>
        /// 數值資料
        /// </summary>
        public MartialStatReference Stat => _stat;



        /// <summary>
        /// 判定
        /// </summary>
        public bool Check()
        {
            // The current stat value is the left operand and _value the right, so a stat at 12
            // with _value 10 is compared as 12 against 10; the value is read anew on each call.
            return _stat.GetValue().StatCompare(_value, _compareOp);
        }
    }
}

/*
 * Helpers for stat checks. They turn a number into Chinese numeral text, bucket a stat value into
 * levels, pick a comparison from an enum, and fold a bool array with AND or OR.
 */
using UnityEngine;

namespace Mortal.Core
{
    public static class GameStatUtils
    {
        /// <summary>
        /// This table covers 0 through 12 only; ChineseNumber indexes it directly, so other values
        /// throw IndexOutOfRangeException.
        /// </summary>
        private static readonly string[] _chineseNumberText = { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九", "十", "十一", "十二" };

        public static string ChineseNumber(int number) => _chineseNumberText[number];

        /// <summary>
        /// Splits 0..max into levelLength equal steps and returns the step that value falls in. For
        /// example, value 75, max 100 and levelLength 4 give step 25 and level 3.
        /// </summary>
        public static int GetGameStatLevel(int value, int max, int levelLength)
        {
            if (levelLength == 0)
            {
                return 0;
            }
            // This uses integer division, so max must be at least levelLength for step to be
            // non-zero.
            int step = max / levelLength;
            int level = value / step;
            // A value equal to max would land one past the top level (100 / 25 = 4), so it is
            // pulled back into the last level, 3.
            if (level == levelLength)
            {
                level--;
            }
            return level;
        }

        public static bool StatCompare(int a, int b, StatCompareType op)
        {
            switch (op)
            {
                case StatCompareType.Equal:
                    return a == b;

                case StatCompareType.NotEqual:
                    return a != b;

                case StatCompareType.Less:
                    return a < b;

                case StatCompareType.LessEqual:
                    return a <= b;

                case StatCompareType.Greater:
                    return a > b;

                case StatCompareType.GreaterEqual:
                    return a >= b;

                // An unrecognised operator yields false rather than throwing.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Folds left to right. An empty array returns false, a single element is returned as it
        /// is, and any type other than AND or OR leaves the first element as the result.
        /// </summary>
        public static bool LogicOp(bool[] list, LogicOperatorType type)
        {
            if (list.Length == 0)
            {
                return false;
            }

            bool value = list[0];

            for (int i = 1; i < list.Length; i++)
            {
                bool nextValue = list[i];
                if (type == LogicOperatorType.AND)
                {
                    value = value && nextValue;
                }
                else if (type == LogicOperatorType.OR)
                {
                    value = value || nextValue;
                }
            }

            return value;
        }
    }
}

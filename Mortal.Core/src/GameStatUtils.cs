/*
 * Small stat helpers. They turn small integers into Chinese numeral text, divide a value range
 * into equal level buckets, and compare ints by a StatCompareType. They also fold a bool array
 * with AND or OR.
 */
namespace Mortal.Core
{
    public static class GameStatUtils
    {
        /// <summary>
        /// Numeral text for 0 through 12. The array position is the number.
        /// </summary>
        private static readonly string[] _chineseNumberText = new string[]
        {
            "零",
            "一",
            "二",
            "三",
            "四",
            "五",
            "六",
            "七",
            "八",
            "九",
            "十",
            "十一",
            "十二"
        };

        /// <summary>
        /// Indexes the table directly, so only 0 to 12 are covered.
        /// </summary>
        public static string ChineseNumber(int number)
        {
            return _chineseNumberText[number];
        }
        
        public static int GetGameStatLevel(int value, int max, int levelLength)
        {
            // A level count of 0 returns 0 before any division.
            if (levelLength == 0)
            {
                return 0;
            }

            // Example: value 95, max 100, levelLength 5 gives range 20 and index 4. Value 100
            // gives index 5, which the check below turns into 4.
            var range = max / levelLength;

            var index = value / range;

            //大於最大值時，自減 1（避免溢出）
            if (index == levelLength)
            {
                index -= 1;
            }

            return index;
        }
        
        /// <summary>
        /// Extension on int that compares a with b. Any op not listed returns false.
        /// </summary>
        public static bool StatCompare(this int a, int b, StatCompareType op)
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

                default:
                    return false;
            }
        }

        /// <summary>
        /// Starts from the first element and folds the rest with the chosen operator. {true, false}
        /// gives false under AND and true under OR. An empty array gives false. Any other operator
        /// type returns the first element unchanged.
        /// </summary>
        public static bool LogicOp(this bool[] list, LogicOperatorType type)
        {
            if (list.Length == 0)
            {
                return false;
            }

            bool rc = list[0];

            for (int i = 1; i < list.Length; i++)
            {
                bool b = list[i];
                if (type == LogicOperatorType.AND)
                {
                    rc &= b;
                }
                else if (type == LogicOperatorType.OR)
                {
                    rc |= b;
                }
            }

            return rc;
        }
    }
}

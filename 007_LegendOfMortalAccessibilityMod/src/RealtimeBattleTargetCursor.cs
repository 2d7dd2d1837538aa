/*
 * Moves the battle target cursor, both across five fixed category labels and within a target list.
 * Moves wrap around at both ends. Each method is a pure calculation over the values it is given,
 * with no shared state beyond the fixed Types array.
 */
using System.Collections.Generic;

namespace LegendOfMortalAccessibilityMod
{
    internal static class RealtimeBattleTargetCursor
    {
        /// <summary>
        /// The category order sets the cycle order for MoveType. The labels are matched exactly
        /// after cleaning.
        /// </summary>
        private static readonly string[] Types = { "全部", "己方", "敌方", "中立", "其他" };

        public static string MoveType(string currentType, int delta)
        {
            // An unknown or empty type is treated as the first entry before delta is applied.
            int index = IndexOf(currentType);
            if (index < 0)
            {
                index = 0;
            }
            index += delta;
            // Adding the length until the index is non-negative is needed because C# % keeps the
            // sign of a negative operand. Example: from "己方" (index 1) with delta -3, the index
            // goes to -2, then 3, giving "中立".
            while (index < 0)
            {
                index += Types.Length;
            }
            index %= Types.Length;
            return Types[index];
        }

        /// <summary>
        /// Returns -1 for an empty list. A current index outside the list resets to 0 without
        /// applying delta. Otherwise the move wraps: with count 4, index 0 and delta -1 the result
        /// is 3.
        /// </summary>
        public static int MoveIndex(int currentIndex, int delta, int count)
        {
            if (count <= 0)
            {
                return -1;
            }
            if (currentIndex < 0 || currentIndex >= count)
            {
                return 0;
            }
            int index = currentIndex + delta;
            while (index < 0)
            {
                index += count;
            }
            return index % count;
        }

        /// <summary>
        /// Unlike MoveIndex this clamps instead of wrapping, for example after a list shrinks:
        /// index 7 with count 3 gives 2.
        /// </summary>
        public static int ClampIndex(int currentIndex, int count)
        {
            if (count <= 0)
            {
                return -1;
            }
            if (currentIndex < 0)
            {
                return 0;
            }
            if (currentIndex >= count)
            {
                return count - 1;
            }
            return currentIndex;
        }

        /// <summary>
        /// The button is used only when the submit path did not already handle the action, so one
        /// press does not act twice.
        /// </summary>
        public static bool ShouldInvokeButtonFallback(bool submitHandled, bool hasButton)
        {
            return !submitHandled && hasButton;
        }

        /// <summary>
        /// Index of the target id in the rebuilt list, or -1 when it is gone or none was chosen.
        /// </summary>
        public static int FindIdentity(int id, List<int> ids)
        {
            return id == 0 || ids == null ? -1 : ids.IndexOf(id);
        }

        public static bool IsKnownType(string type)
        {
            return IndexOf(type) >= 0;
        }

        private static int IndexOf(string type)
        {
            string clean = AccessibleText.Clean(type);
            for (int i = 0; i < Types.Length; i++)
            {
                if (Types[i] == clean)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}

/*
 * Orders and navigates menu entries. Wrap keeps a selection index inside a list, and
 * CompareByPosition sorts entries by row, then column, then label.
 */
using System;

namespace LegendOfMortalAccessibilityMod
{
    internal static class MenuOrdering
    {
        public static int Wrap(int value, int count)
        {
            if (count <= 0)
            {
                // A negative result marks an empty list with no valid index.
                return -1;
            }

            if (value < 0)
            {
                return count - 1;
            }

            // Only overshoot wraps: Wrap(-1, 3) gives 2 and Wrap(3, 3) gives 0, and Wrap(5, 3)
            // also gives 0.
            return value >= count ? 0 : value;
        }

        public static int CompareByPosition(
            float leftX,
            float leftY,
            string leftLabel,
            float rightX,
            float rightY,
            string rightLabel)
        {
            // Entries within 5 units of Y share a row, and a larger Y sorts first: left Y 100
            // against right Y 50 gives -1.
            float verticalDelta = rightY - leftY;
            if (Math.Abs(verticalDelta) > 5.0f)
            {
                return verticalDelta > 0.0f ? 1 : -1;
            }

            // Within a row, the smaller X sorts first.
            float horizontalDelta = leftX - rightX;
            if (Math.Abs(horizontalDelta) > 5.0f)
            {
                return horizontalDelta > 0.0f ? 1 : -1;
            }

            return string.Compare(leftLabel, rightLabel, StringComparison.Ordinal);
        }
    }
}

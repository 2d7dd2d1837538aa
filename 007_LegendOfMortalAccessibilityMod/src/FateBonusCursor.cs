/*
 * Moves a cursor across three fixed regions, or within a list, by clamping the index at the ends
 * instead of wrapping.
 */
namespace LegendOfMortalAccessibilityMod
{
    internal static class FateBonusCursor
    {
        public const int RegionTypes = 0;
        public const int RegionItems = 1;
        public const int RegionActions = 2;

        public static int MoveRegion(int current, int direction)
        {
            return MoveIndex(current, direction, 3);
        }

        /// <summary>
        /// For example, current 2, direction +1 and count 3 gives 2. A count of zero or less
        /// returns -1.
        /// </summary>
        public static int MoveIndex(int current, int direction, int count)
        {
            if (count <= 0)
                return -1;

            int next = current + direction;
            if (next < 0)
                return 0;
            if (next >= count)
                return count - 1;
            return next;
        }
    }
}

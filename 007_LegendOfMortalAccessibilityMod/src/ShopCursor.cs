/*
 * Moves a shop cursor by clamping at both ends, not by wrapping, and MoveRegion applies this to
 * three regions numbered 0 to 2.
 */
namespace LegendOfMortalAccessibilityMod
{
    internal static class ShopCursor
    {
        public static int MoveIndex(int index, int direction, int count)
        {
            if (count <= 0)
            {
                // An empty list has no valid position, so -1 is returned.
                return -1;
            }

            // With no current selection (index below 0), the cursor lands on 0 whatever the
            // direction. Otherwise it moves by direction and stops at the ends: index 2, direction
            // +1 and count 3 stays at 2.
            int next = index < 0 ? 0 : index + direction;
            if (next < 0)
            {
                return 0;
            }
            if (next >= count)
            {
                return count - 1;
            }

            return next;
        }

        public static int MoveRegion(int region, int direction)
        {
            return MoveIndex(region, direction, 3);
        }
    }
}

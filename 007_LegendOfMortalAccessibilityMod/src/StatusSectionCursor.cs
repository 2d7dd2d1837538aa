/*
 * Picks the next available status section index for cursor moves, skipping unavailable entries and
 * falling back to the nearest available one. It returns -1 when the array is null or empty, or
 * when no entry is available.
 */
namespace LegendOfMortalAccessibilityMod;

internal static class StatusSectionCursor
{
    public static int Move(int current, int direction, bool[] available)
    {
        if (available == null || available.Length == 0)
        {
            return -1;
        }

        current = Clamp(current, 0, available.Length - 1);
        if (direction == 0)
        {
            return available[current] ? current : FindNearestAvailable(current, available);
        }

        // Steps by direction until an available slot is found; with [true,false,true], current 0
        // and direction 1, it checks index 1 and then returns 2.
        for (var next = current + direction; next >= 0 && next < available.Length; next += direction)
        {
            if (available[next])
            {
                return next;
            }
        }

        // Reaching the edge without a hit keeps the cursor where it is if that slot is usable.
        return available[current] ? current : FindNearestAvailable(current, available);
    }

    public static int FindNearestAvailable(int preferred, bool[] available)
    {
        if (available == null || available.Length == 0)
        {
            return -1;
        }

        preferred = Clamp(preferred, 0, available.Length - 1);
        if (available[preferred])
        {
            return preferred;
        }

        // Searches outward one step at a time and checks the lower index first, so ties go to the
        // earlier slot.
        for (var distance = 1; distance < available.Length; distance++)
        {
            var before = preferred - distance;
            if (before >= 0 && available[before])
            {
                return before;
            }

            var after = preferred + distance;
            if (after < available.Length && available[after])
            {
                return after;
            }
        }

        return -1;
    }

    private static int Clamp(int value, int min, int max)
    {
        if (value < min)
        {
            return min;
        }

        if (value > max)
        {
            return max;
        }

        return value;
    }
}

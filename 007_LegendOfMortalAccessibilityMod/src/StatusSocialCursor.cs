/*
 * Moves a cursor over relationship entries, visiting only unlocked indices. Unlike the section
 * cursor, an out-of-range or locked starting index is first snapped to the nearest unlocked one,
 * and the move then starts from there.
 */
namespace LegendOfMortalAccessibilityMod;

internal static class StatusSocialCursor
{
    public static int Move(int current, int direction, bool[] unlocked)
    {
        if (unlocked == null || unlocked.Length == 0)
        {
            return -1;
        }

        if (current < 0 || current >= unlocked.Length || !unlocked[current])
        {
            current = FindNearestUnlocked(current, unlocked);
        }

        if (current < 0)
        {
            return -1;
        }

        if (direction == 0)
        {
            return current;
        }

        for (var next = current + direction; next >= 0 && next < unlocked.Length; next += direction)
        {
            if (unlocked[next])
            {
                return next;
            }
        }

        // No unlocked entry lies further in that direction, so the index, snapped if it had to be,
        // is kept, and the cursor stops at the ends.
        return current;
    }

    private static int FindNearestUnlocked(int preferred, bool[] unlocked)
    {
        if (unlocked == null || unlocked.Length == 0)
        {
            return -1;
        }

        if (preferred < 0)
        {
            preferred = 0;
        }
        else if (preferred >= unlocked.Length)
        {
            preferred = unlocked.Length - 1;
        }

        if (unlocked[preferred])
        {
            return preferred;
        }

        // The lower index is checked before the higher at each distance; -1 means every entry is
        // locked.
        for (var distance = 1; distance < unlocked.Length; distance++)
        {
            var before = preferred - distance;
            if (before >= 0 && unlocked[before])
            {
                return before;
            }

            var after = preferred + distance;
            if (after < unlocked.Length && unlocked[after])
            {
                return after;
            }
        }

        return -1;
    }
}

/*
 * Steps a menu index by direction and clamps it to 0 through count-1. An empty menu gives -1, and
 * a negative index jumps to 0 whatever the direction.
 */
namespace LegendOfMortalAccessibilityMod;

internal static class GameMenuCursor
{
    public static int Move(int current, int direction, int count)
    {
        if (count <= 0) return -1;
        var next = current < 0 ? 0 : current + direction;
        if (next < 0) return 0;
        if (next >= count) return count - 1;
        return next;
    }

    public static bool CanSubmit(bool locked)
    {
        return !locked;
    }
}

/*
 * Steps a menu cursor and clamps it to 0 through count − 1, returning −1 for empty menus.
 * Submission is allowed only when unlocked.
 */
namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// 游戏OK菜单的纯状态规则；Unity侧只负责取当前值和应用返回值。
    /// </summary>
    internal static class GameMenuCursor
    {
        public static int Move(int current, int direction, int count)
        {
            if (count <= 0)
            {
                return -1;
            }

            // No selection (negative current) lands on 0, whatever the direction.
            var next = current < 0 ? 0 : current + direction;
            if (next < 0)
            {
                return 0;
            }

            return next >= count ? count - 1 : next;
        }

        public static bool CanSubmit(bool locked)
        {
            return !locked;
        }
    }
}

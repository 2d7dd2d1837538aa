/*
 * Builds comma-joined strings for an upgrade-development screen and works out cursor positions for
 * moving through its lists and regions. Each text builder cleans its parts and passes them to
 * JoinWithComma, which drops empty parts and repeated parts. The cursor helpers clamp every move
 * into range. Alchemy item types map to index 0 or 1 by keyword matching.
 */
using System;

namespace LegendOfMortalAccessibilityMod
{
    internal static class UpgradeDevelopText
    {
        public static string Item(
            string name,
            string requirement,
            bool locked,
            bool alreadyDeveloped)
        {
            // Developed takes priority over locked; when neither applies, the empty status is
            // dropped by the join.
            return JoinWithComma(
                AccessibleText.Clean(name),
                AccessibleText.Clean(requirement),
                alreadyDeveloped ? "已开发" : (locked ? "未解锁" : string.Empty));
        }

        public static string Detail(
            string itemName,
            string detailName,
            string description,
            string conditions,
            string refunds,
            bool canDevelop)
        {
            return JoinWithComma(
                AccessibleText.Clean(itemName),
                AccessibleText.Clean(detailName),
                AccessibleText.Clean(description),
                AccessibleText.Clean(conditions),
                AccessibleText.Clean(refunds),
                canDevelop ? "可开发" : "不可开发");
        }

        public static string Empty()
        {
            return "没有可浏览项目";
        }

        public static string Result(string detail)
        {
            string clean = AccessibleText.Clean(detail);
            // An empty detail gives an empty string instead of a bare prefix.
            return clean.Length > 0 ? "开发结果，" + clean : string.Empty;
        }

        private static string JoinWithComma(params string[] parts)
        {
            if (parts == null || parts.Length == 0)
                return string.Empty;

            string text = string.Empty;
            for (int i = 0; i < parts.Length; i++)
            {
                string clean = AccessibleText.Clean(parts[i]);
                // This is a substring check, not exact matching: after "Iron Sword", a later part
                // "Sword" is skipped because the text already contains it.
                if (clean.Length == 0 ||
                    text.IndexOf(clean, StringComparison.Ordinal) >= 0)
                    continue;
                if (text.Length > 0)
                    text += "，";
                text += clean;
            }

            return text;
        }
    }

    internal static class UpgradeForgeCursor
    {
        public static int Move(int index, int direction, int count)
        {
            if (count <= 0)
                return -1;

            // A negative index means nothing is selected, so any move lands on 0. Example: index
            // 4, direction 1, count 5 gives 5, which is clamped to 4.
            int next = index < 0 ? 0 : index + direction;
            if (next < 0)
                return 0;
            if (next >= count)
                return count - 1;
            return next;
        }

        public static int MoveRegion(int region, int direction)
        {
            // Regions are fixed at three, so the result stays within 0 to 2.
            return Move(region, direction, 3);
        }

        public static int GetUpgradeTypeCount(
            int toggleCount,
            int panelCount,
            bool isAlchemy)
        {
            int count = toggleCount > 0 ? toggleCount : 0;
            int panelOwned = panelCount > 0 ? panelCount : 0;

            if (isAlchemy)
            {
                // Alchemy always reports at least two types, matching the two indexes that
                // GetAlchemyItemTypeIndex returns. Example: 0 toggles and 1 panel gives 2.
                int largest = count > panelOwned ? count : panelOwned;
                return largest < 2 ? 2 : largest;
            }

            // Outside alchemy, a positive toggle count wins over the panel count.
            return count > 0 ? count : panelOwned;
        }

        public static int GetAlchemyItemTypeIndex(string itemType)
        {
            string clean = AccessibleText.Clean(itemType);
            if (clean.Length == 0)
                return -1;

            // Poison is checked first, so text that matches both keyword sets gets 0.
            if (ContainsAny(clean, "毒術", "毒术", "毒藥", "毒药", "Poison"))
                return 0;
            if (ContainsAny(
                    clean,
                    "煉丹", "炼丹", "靈丹", "灵丹",
                    "Alchemy", "Pill", "Medicine", "Medi"))
                return 1;

            return -1;
        }

        private static bool ContainsAny(string text, params string[] needles)
        {
            for (int i = 0; i < needles.Length; i++)
            {
                string needle = AccessibleText.Clean(needles[i]);
                // Matching ignores case, so "pill" matches "Pill".
                if (needle.Length > 0 &&
                    text.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }

            return false;
        }
    }
}

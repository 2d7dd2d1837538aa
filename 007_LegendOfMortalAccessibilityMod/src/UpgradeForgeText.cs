/*
 * Builds the spoken lines for an upgrade or forge screen. Each public method cleans its inputs
 * with AccessibleText.Clean and wraps values in their labels. The pieces are then merged through
 * JoinWithComma into one line separated by full-width commas. Blank inputs drop out entirely, so
 * no empty label or stray comma is left behind, and a whole result can come back empty.
 */
using System;

namespace LegendOfMortalAccessibilityMod
{
    internal static class UpgradeForgeText
    {
        public static string Summary(
            string name,
            string level,
            string points,
            string money,
            string maxCount,
            string combat,
            string battle,
            string description,
            bool canForge,
            bool canDevelop)
        {
            // Any field whose value is blank disappears from the line. The description is also
            // dropped if its text already appears in the line built so far.
            return JoinWithComma(
                AccessibleText.Clean(name),
                Labeled("等级", level),
                Labeled("点数", points),
                Labeled("花费银两", money),
                Labeled("最大次数", maxCount),
                Labeled("决斗", combat),
                Labeled("战役", battle),
                AccessibleText.Clean(description));
        }

        public static string Action(string label, bool available)
        {
            return JoinWithComma(label, available ? "可用" : "不可用");
        }

        public static string Type(string label)
        {
            string value = AccessibleText.Clean(label);
            // A blank label gives an empty string rather than the type prefix on its own.
            return value.Length > 0 ? "类型，" + value : string.Empty;
        }

        public static string Item(string name, string level)
        {
            return JoinWithComma(AccessibleText.Clean(name), Labeled("等级", level));
        }

        public static string OnlyOneItem(string item)
        {
            string value = AccessibleText.Clean(item);
            return value.Length > 0
                ? "只有一个可浏览项目，" + value
                : "只有一个可浏览项目";
        }

        public static string Result(string summary)
        {
            return Result(summary, "锻造");
        }

        /// <summary>
        /// An empty summary gives an empty string instead of a bare prefix. A blank action label
        /// falls back to the default forge label, so Result(s) and Result(s, "") give the same
        /// text.
        /// </summary>
        public static string Result(string summary, string actionLabel)
        {
            string value = AccessibleText.Clean(summary);
            if (value.Length == 0)
            {
                return string.Empty;
            }

            string label = AccessibleText.Clean(actionLabel);
            if (label.Length == 0)
            {
                label = "锻造";
            }

            return label + "结果，" + value;
        }

        private static string Labeled(string label, string value)
        {
            // When the value cleans to empty, this returns an empty string instead of a label with
            // nothing after it, and JoinWithComma then skips it.
            string cleanValue = AccessibleText.Clean(value);
            return cleanValue.Length > 0
                ? AccessibleText.Clean(label) + " " + cleanValue
                : string.Empty;
        }

        private static string JoinWithComma(params string[] parts)
        {
            if (parts == null || parts.Length == 0)
            {
                return string.Empty;
            }

            string line = string.Empty;
            for (int i = 0; i < parts.Length; i++)
            {
                string part = AccessibleText.Clean(parts[i]);
                if (part.Length == 0)
                {
                    continue;
                }

                // This skips any part that already occurs as a substring of the line, not just
                // exact repeats. For example, with the line "Sword，level 3", a later part "Sword"
                // or "level 3" is dropped.
                if (line.IndexOf(part, StringComparison.Ordinal) >= 0)
                {
                    continue;
                }

                // The separator goes only between non-empty parts, so the line never starts or
                // ends with a comma.
                if (line.Length > 0)
                {
                    line += "，";
                }

                line += part;
            }

            return line;
        }
    }
}

/*
 * Formats the strings spoken on the forge/development screen: an item summary, action
 * availability, a type, an item with its level, a single-item notice and an action result. Each
 * value goes through AccessibleText.Clean, and a labeled field whose value is empty disappears
 * entirely. JoinWithComma puts the surviving pieces together with a full-width comma and drops any
 * piece whose text already appears in what has been built.
 */
using System;

namespace LegendOfMortalAccessibilityMod
{
    internal static class UpgradeForgeText
    {
        public static string Summary(string name, string level, string points, string money, string maxCount, string combat, string battle, string description, bool canForge, bool canDevelop)
        {
            // The fields are spoken in this fixed order; the name and description have no label
            // prefix.
            return JoinWithComma(
                AccessibleText.Clean(name),
                Labeled("等级", level),
                Labeled("点数", points),
                Labeled("花费银两", money),
                Labeled("最大次数", maxCount),
                Labeled("决斗", combat),
                Labeled("战役", battle),
                AccessibleText.Clean(description)
            );
        }

        public static string Action(string label, bool available)
        {
            // The label is not cleaned here, but JoinWithComma cleans every part it receives.
            return JoinWithComma(label, available ? "可用" : "不可用");
        }

        public static string Type(string label)
        {
            string value = AccessibleText.Clean(label);
            // An empty label gives an empty string, not a bare prefix.
            return value.Length == 0 ? string.Empty : "类型，" + value;
        }

        public static string Item(string name, string level)
        {
            return JoinWithComma(
                AccessibleText.Clean(name),
                Labeled("等级", level)
            );
        }

        public static string OnlyOneItem(string item)
        {
            string value = AccessibleText.Clean(item);
            return value.Length == 0 ? "只有一个可浏览项目" : "只有一个可浏览项目，" + value;
        }

        public static string Result(string summary)
        {
            return Result(summary, "锻造");
        }

        public static string Result(string summary, string actionLabel)
        {
            // An empty summary gives an empty string, so nothing is announced even when an action
            // label is present.
            string value = AccessibleText.Clean(summary);
            if (value.Length == 0)
            {
                return string.Empty;
            }

            string action = AccessibleText.Clean(actionLabel);
            // A missing or blank action label falls back to the same default used by the
            // one-argument overload.
            if (action.Length == 0)
            {
                action = "锻造";
            }

            return action + "结果，" + value;
        }

        private static string Labeled(string label, string value)
        {
            string cleaned = AccessibleText.Clean(value);
            // The label is attached only when the value is non-empty after cleaning.
            return cleaned.Length == 0 ? string.Empty : AccessibleText.Clean(label) + " " + cleaned;
        }

        private static string JoinWithComma(params string[] parts)
        {
            if (parts == null || parts.Length == 0)
            {
                return string.Empty;
            }

            string result = string.Empty;
            for (int i = 0; i < parts.Length; i++)
            {
                string value = AccessibleText.Clean(parts[i]);
                // The check is an ordinal substring test against the whole result so far, not just
                // equality with earlier parts. For example, a description "剑" after the name "铁剑"
                // is skipped.
                if (value.Length == 0 || result.IndexOf(value, StringComparison.Ordinal) >= 0)
                {
                    continue;
                }

                if (result.Length > 0)
                {
                    result += "，";
                }

                // A new separator goes in only after the first kept part, so the output has no
                // leading or trailing comma.
                result += value;
            }

            return result;
        }
    }
}

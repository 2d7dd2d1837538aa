/*
 * Builds the Chinese speech strings for the martial training screen: category headings, list
 * items, empty-list notices, the train action, a full detail readout and the training result.
 * Every input goes through AccessibleText.Clean. Optional fields drop out because Labeled returns
 * an empty string for an empty value, and JoinWithComma skips empty and repeated parts.
 */
namespace LegendOfMortalAccessibilityMod
{
    internal static class MartialTrainingText
    {
        public static string Category(string label)
        {
            string name = AccessibleText.Clean(label);
            // An empty label still announces the bare category word rather than nothing.
            return name.Length > 0 ? "分类，" + name : "分类";
        }

        public static string Item(string name, string level)
        {
            // Example: name 剑法 with level 3 gives 剑法，等级 3, while an empty level leaves just 剑法.
            return JoinWithComma(
                AccessibleText.Clean(name),
                Labeled("等级", level));
        }

        public static string EmptyList(string category)
        {
            string name = AccessibleText.Clean(category);
            return name.Length > 0 ? name + "，没有任何秘籍" : "没有任何秘籍";
        }

        public static string Action(string label, bool available)
        {
            string name = AccessibleText.Clean(label);
            if (name.Length == 0)
            {
                // Falls back to the generic train word so the availability state always has a
                // subject.
                name = "修炼";
            }

            return name + "，" + (available ? "可用" : "不可用");
        }

        public static string Detail(
            string name,
            string level,
            string points,
            string currentPoints,
            string maxCount,
            string nextLevel,
            string conditions,
            string description,
            bool canLearn)
        {
            string header = AccessibleText.Clean(name);

            // The final availability phrase is never empty, so the joined detail always contains
            // it.
            return JoinWithComma(
                header,
                Labeled("等级", level),
                Labeled("点数", points),
                AccessibleText.Clean(currentPoints),
                AccessibleText.Clean(maxCount),
                Labeled("下一级", nextLevel),
                AccessibleText.Clean(conditions),
                AccessibleText.Clean(description),
                canLearn ? "修炼可用" : "修炼不可用");
        }

        public static string Result(string detail)
        {
            string text = AccessibleText.Clean(detail);
            // Unlike Category, an empty detail yields an empty string, so nothing gets announced.
            return text.Length > 0 ? "修炼结果，" + text : string.Empty;
        }

        private static string Labeled(string label, string value)
        {
            string text = AccessibleText.Clean(value);
            // Only the value decides whether the labeled pair appears at all.
            return text.Length > 0 ? AccessibleText.Clean(label) + " " + text : string.Empty;
        }

        private static string JoinWithComma(params string[] parts)
        {
            string result = string.Empty;
            if (parts == null)
            {
                return result;
            }

            for (int i = 0; i < parts.Length; i++)
            {
                string part = AccessibleText.Clean(parts[i]);
                // Skips empty parts and any part that already appears as a whole part in the result,
                // so a field repeated later is spoken once.
                if (part.Length == 0 || ("，" + result + "，").IndexOf("，" + part + "，", System.StringComparison.Ordinal) >= 0)
                {
                    continue;
                }

                // The full-width comma goes only between kept parts, so there is never a leading
                // or trailing separator.
                if (result.Length > 0)
                {
                    result += "，";
                }

                result += part;
            }

            return result;
        }
    }
}

/*
 * Formats one break option as a single line: the type, the title, then the action and contribution
 * costs, joined by full-width commas. Each cost gets its spoken label only when the cost is
 * present.
 */
namespace LegendOfMortalAccessibilityMod
{
    internal static class BreakOptionText
    {
        public static string Build(
            string type,
            string title,
            string actionCost,
            string contributionCost)
        {
            string cleanType = AccessibleText.Clean(type);
            string cleanTitle = AccessibleText.Clean(title);
            string cleanActionCost = AccessibleText.Clean(actionCost);
            string cleanContributionCost = AccessibleText.Clean(contributionCost);

            string action = cleanActionCost.Length > 0 ? "行动消耗 " + cleanActionCost : string.Empty;
            string contribution = cleanContributionCost.Length > 0 ? "贡献消耗 " + cleanContributionCost : string.Empty;
            return JoinWithComma(cleanType, cleanTitle, action, contribution);
        }

        /// <summary>
        /// Skips empty pieces so no doubled or trailing comma appears; for example ("A", "", "行动消耗
        /// 3", "") gives "A，行动消耗 3". Unlike AnnouncementText.JoinDistinct, repeated pieces are
        /// kept.
        /// </summary>
        private static string JoinWithComma(params string[] parts)
        {
            string result = string.Empty;
            for (int i = 0; i < parts.Length; i++)
            {
                string text = AccessibleText.Clean(parts[i]);
                if (text.Length == 0) continue;
                if (result.Length > 0) result += "，";
                result += text;
            }
            return result;
        }
    }
}

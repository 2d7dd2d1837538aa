/*
 * Builds spoken text for a dice choice. The initial summary is the cleaned title, or the cleaned
 * fallback when the title is empty. The full summary joins the title, the dice info and each
 * outcome with full-width commas.
 */
using System.Collections.Generic;

namespace LegendOfMortalAccessibilityMod
{
    internal static class DiceChoiceAnnouncement
    {
        public static string BuildInitialSummary(string title, string fallback)
        {
            string cleanTitle = AccessibleText.Clean(title);
            return cleanTitle.Length > 0 ? cleanTitle : AccessibleText.Clean(fallback);
        }

        public static string BuildSummary(string title, string diceInfo, IEnumerable<string> outcomes, string action)
        {
            var parts = new List<string>();
            AddPart(parts, title);
            AddPart(parts, diceInfo);
            if (outcomes != null)
            {
                foreach (string outcome in outcomes)
                {
                    AddPart(parts, outcome);
                }
            }

            return string.Join("，", parts.ToArray());
        }

        /// <summary>
        /// Skips parts that clean to empty and any part already added, so an outcome repeating the
        /// title is spoken once.
        /// </summary>
        private static void AddPart(List<string> parts, string text)
        {
            string clean = AccessibleText.Clean(text);
            if (clean.Length == 0)
            {
                return;
            }

            if (!parts.Contains(clean))
            {
                parts.Add(clean);
            }
        }
    }
}

/*
 * Decides whether text found under the combat ready-text object reads as a fight intro, and joins
 * it into one line.
 */
using System;
using System.Collections.Generic;

namespace LegendOfMortalAccessibilityMod
{
    internal static class CombatIntroText
    {
        /// <summary>
        /// Cleans each part and skips empties, HUD labels and repeats; for example ["回合数", "第一战",
        /// "第一战"] becomes "第一战". An empty result, or a join that fails LooksLikeIntroText, gives an
        /// empty string.
        /// </summary>
        public static string BuildReadyText(IEnumerable<string> parts, string separator)
        {
            List<string> result = new List<string>();
            if (parts != null)
            {
                foreach (string part in parts)
                {
                    string cleaned = AccessibleText.Clean(part);
                    if (cleaned.Length == 0 || IsChromeText(cleaned) || result.Contains(cleaned)) continue;
                    result.Add(cleaned);
                }
            }
            if (result.Count == 0) return string.Empty;
            string combined = string.Join(separator ?? string.Empty, result.ToArray());
            return LooksLikeIntroText(combined) ? combined : string.Empty;
        }

        private static bool IsChromeText(string text)
        {
            return text == "回合数" ||
                text == "玩家狀態效果" || text == "玩家状态效果" ||
                text == "敵人狀態效果" || text == "敌人状态效果" ||
                text == "状态" || text == "狀態";
        }

        /// <summary>
        /// Text is accepted when it holds a battle or duel character in either script, or when it
        /// is 3 to 16 characters long regardless of content.
        /// </summary>
        private static bool LooksLikeIntroText(string text)
        {
            return text.IndexOf("战", StringComparison.Ordinal) >= 0 ||
                text.IndexOf("戰", StringComparison.Ordinal) >= 0 ||
                text.IndexOf("决", StringComparison.Ordinal) >= 0 ||
                text.IndexOf("決", StringComparison.Ordinal) >= 0 ||
                (text.Length >= 3 && text.Length <= 16);
        }
    }
}

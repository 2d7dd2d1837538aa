/*
 * Builds the Chinese speech strings for combat status effects, skill details and navigation items.
 * Every input goes through AccessibleText.Clean before use. Empty pieces are dropped through Add,
 * so joined results never hold blank segments or doubled separators. Pieces are joined with a
 * full-width comma, or with a full-width colon for skill names.
 */
using System;
using System.Collections.Generic;

namespace LegendOfMortalAccessibilityMod
{
    internal static class CombatStatusText
    {
        /// <summary>
        /// The type "常駐" takes precedence and ignores remaining. The three counted types only add
        /// text when remaining has a value, and a negative value picks their unlimited or ended
        /// wording. Any other type adds nothing for remaining. Example: type "次數", remaining 3,
        /// displayCount 0, disabled false gives name + "，剩余次数 3，计数 0".
        /// </summary>
        public static string Effect(string name, string type, int? remaining, int? displayCount, bool disabled)
        {
            List<string> parts = new List<string>();
            Add(parts, name);
            if (type == "常駐")
            {
                Add(parts, "常驻");
            }
            else if (remaining.HasValue)
            {
                if (type == "次數")
                    Add(parts, remaining.Value < 0 ? "次数不限" : "剩余次数 " + remaining.Value);
                else if (type == "倒數觸發")
                    Add(parts, remaining.Value < 0 ? "倒计时已结束" : "倒计时 " + remaining.Value + " 回合");
                else if (type == "倒數效果")
                    Add(parts, remaining.Value < 0 ? "回合不限" : "剩余 " + remaining.Value + " 回合");
            }
            // Only negative counts are suppressed, so a count of zero is still spoken.
            if (displayCount.HasValue && displayCount.Value >= 0)
                Add(parts, "计数 " + displayCount.Value);
            if (disabled)
                Add(parts, "已停用");
            return string.Join("，", parts.ToArray());
        }

        /// <summary>
        /// Merges identical cleaned entries while keeping first-seen order, then appends a count to
        /// merged ones. Example: ["A", "A", "B"] becomes ["A，同类状态 2 个", "B"]. Null input yields an
        /// empty array.
        /// </summary>
        public static string[] GroupEffects(IEnumerable<string> effects)
        {
            List<string> groupedEffects = new List<string>();
            // Parallel to groupedEffects: the entry at each index counts occurrences of the text
            // at the same index.
            List<int> duplicateCounts = new List<int>();
            if (effects != null)
            {
                foreach (string source in effects)
                {
                    string value = AccessibleText.Clean(source);
                    if (value.Length == 0)
                        continue;
                    // The match is exact on the cleaned text, so only entries that clean to the
                    // same string merge.
                    int existingIndex = groupedEffects.IndexOf(value);
                    if (existingIndex >= 0)
                        duplicateCounts[existingIndex] += 1;
                    else
                    {
                        groupedEffects.Add(value);
                        duplicateCounts.Add(1);
                    }
                }
            }
            // Suffixes are added only after all input is counted, because adding them during the
            // loop would stop later duplicates from matching.
            for (int index = 0; index < groupedEffects.Count; index++)
            {
                if (duplicateCounts[index] > 1)
                    groupedEffects[index] = groupedEffects[index] + "，同类状态 " + duplicateCounts[index] + " 个";
            }
            return groupedEffects.ToArray();
        }

        /// <summary>
        /// If either part is empty after cleaning, the other is returned alone, and both empty
        /// gives an empty string.
        /// </summary>
        public static string Item(string label, string value)
        {
            string cleanLabel = AccessibleText.Clean(label);
            string cleanValue = AccessibleText.Clean(value);
            if (cleanLabel.Length == 0)
                return cleanValue;
            if (cleanValue.Length == 0)
                return cleanLabel;
            return cleanLabel + " " + cleanValue;
        }

        /// <summary>
        /// When there is no description, the "已选择" marker is spoken after the skill name instead.
        /// </summary>
        public static string SkillDetail(string skill, string description)
        {
            string cleanSkill = AccessibleText.Clean(skill);
            string cleanDescription = AccessibleText.Clean(description);
            if (cleanSkill.Length == 0)
                return cleanDescription;
            if (cleanDescription.Length == 0)
                return cleanSkill + "，已选择";
            return cleanSkill + "，" + cleanDescription;
        }

        public static string DetailItem(string label, string description)
        {
            string cleanLabel = AccessibleText.Clean(label);
            string cleanDescription = AccessibleText.Clean(description);
            if (cleanLabel.Length == 0)
                return cleanDescription;
            // A description identical to the label is dropped so the same text is not read twice.
            if (cleanDescription.Length == 0 || cleanDescription == cleanLabel)
                return cleanLabel;
            return cleanLabel + "：" + cleanDescription;
        }

        public static string StatusDetail(IEnumerable<string> detailItems)
        {
            List<string> parts = new List<string>();
            if (detailItems != null)
            {
                foreach (string detailItem in detailItems)
                    Add(parts, detailItem);
            }
            // Falls back to a fixed message when every item cleaned to empty or the sequence was
            // null.
            return parts.Count > 0 ? string.Join("，", parts.ToArray()) : "没有读到状态详情";
        }

        public static string NavigationItem(string pageName, string item)
        {
            // pageName is ignored here, and only the cleaned item text is returned.
            return AccessibleText.Clean(item);
        }

        /// <summary>
        /// Reads as side, page, item. Any part that is empty after translation and cleaning is
        /// skipped.
        /// </summary>
        public static string SideNavigationItem(string sideName, string pageName, string item)
        {
            List<string> parts = new List<string>();
            Add(parts, SideLabel(sideName));
            Add(parts, PageLabel(pageName));
            Add(parts, item);
            return string.Join("，", parts.ToArray());
        }

        public static string JoinSkillName(string name, string level)
        {
            List<string> parts = new List<string>();
            Add(parts, name);
            Add(parts, level);
            // With an empty level, only the name is returned, with no trailing colon.
            return string.Join("：", parts.ToArray());
        }

        private static string SideLabel(string sideName)
        {
            // Matching is case-insensitive. Unrecognized names are returned cleaned and
            // lower-cased rather than dropped.
            string clean = AccessibleText.Clean(sideName).ToLowerInvariant();
            if (clean == "enemy")
                return "敌方";
            if (clean == "player" || clean == "ally")
                return "己方";
            return clean;
        }

        private static string PageLabel(string pageName)
        {
            string clean = AccessibleText.Clean(pageName).ToLowerInvariant();
            if (clean == "attribute")
                return "属性";
            if (clean == "skill")
                return "技能";
            return clean;
        }

        /// <summary>
        /// Central filter for every joined list in this class: only non-empty cleaned text is kept.
        /// </summary>
        private static void Add(List<string> parts, string text)
        {
            string cleanText = AccessibleText.Clean(text);
            if (cleanText.Length > 0)
                parts.Add(cleanText);
        }
    }
}

/*
 * Classifies and rewrites the text labels of a dice-choice screen so they can be read aloud. It
 * hides internal source keys, rewrites comparison markers into one bracketed threshold form, and
 * recognises action labels, roll numbers and dice info. Outcome rows are built by pairing sorted
 * thresholds with outcome texts. Nearly every entry point first passes its input through
 * AccessibleText.Clean, so callers can hand in raw label text.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LegendOfMortalAccessibilityMod
{
    internal static class DiceChoiceText
    {
        /// <summary>
        /// Matches keys such as "A_1_2|…": one letter, an underscore, digit groups joined by
        /// underscores, then a pipe.
        /// </summary>
        private static readonly Regex SourceKeyPattern = new Regex("^[A-Za-z]_\\d+(?:_\\d+)*\\|", RegexOptions.Compiled);
        /// <summary>
        /// A comparison operator, optional spaces and digits, found at the start or just after a
        /// pipe; group 1 is the operator and group 2 is the number.
        /// </summary>
        private static readonly Regex ThresholdPattern = new Regex("(?:^|\\|)([<>=≤≥]+)\\s*(\\d+)", RegexOptions.Compiled);

        /// <summary>
        /// Source keys become empty so they are not spoken, and recognised thresholds come back in
        /// canonical form, for example "≥ 12" becomes "【&gt;=12】"; any other text is returned
        /// cleaned.
        /// </summary>
        public static string NormalizeVisibleText(string text)
        {
            string cleaned = AccessibleText.Clean(text);
            if (cleaned.Length == 0)
                return string.Empty;
            if (IsSourceText(cleaned))
                return string.Empty;

            string threshold = ExtractThreshold(cleaned);
            if (threshold.Length > 0)
                return threshold;
            return cleaned;
        }

        public static bool IsAction(string text)
        {
            string cleaned = AccessibleText.Clean(text);
            return IsStartAction(cleaned) || IsContinueAction(cleaned) || IsRestartAction(cleaned) || cleaned == "天命";
        }

        /// <summary>
        /// Returns the name of the button field for an action label, or empty for any other text.
        /// "天命" maps to the restart button while restart is visible and to the start button
        /// otherwise.
        /// </summary>
        public static string GetDiceMenuButtonFieldName(string text, bool restartVisible)
        {
            string cleaned = AccessibleText.Clean(text);
            if (IsContinueAction(cleaned))
                return "_continueButton";
            if (IsRestartAction(cleaned))
                return "_restartButton";
            if (cleaned == "天命")
                return restartVisible ? "_restartButton" : "_startButton";
            if (IsStartAction(cleaned))
                return "_startButton";
            return string.Empty;
        }

        public static bool IsDiceInfo(string text)
        {
            text = AccessibleText.Clean(text);
            // True if the text contains "骰", or contains both "下限" and "上限".
            return text.IndexOf("骰", StringComparison.Ordinal) >= 0
                || (text.IndexOf("下限", StringComparison.Ordinal) >= 0 && text.IndexOf("上限", StringComparison.Ordinal) >= 0);
        }

        /// <summary>
        /// Wider than ExtractThreshold: any comparison symbol or the words "小于" or "大于" anywhere in
        /// the text counts, even with no number after it.
        /// </summary>
        public static bool LooksLikeOutcomeMarker(string text)
        {
            text = AccessibleText.Clean(text);
            if (ExtractThreshold(text).Length > 0)
                return true;

            return text.IndexOf("<", StringComparison.Ordinal) >= 0
                || text.IndexOf(">", StringComparison.Ordinal) >= 0
                || text.IndexOf("≤", StringComparison.Ordinal) >= 0
                || text.IndexOf("≥", StringComparison.Ordinal) >= 0
                || text.IndexOf("小于", StringComparison.Ordinal) >= 0
                || text.IndexOf("大于", StringComparison.Ordinal) >= 0;
        }

        /// <summary>
        /// Only plain ASCII digits qualify, so "12" gives "骰子结果：12", while "-3" or " 12a" give
        /// empty.
        /// </summary>
        public static string BuildRollResult(string text)
        {
            string cleaned = AccessibleText.Clean(text);
            if (!IsInteger(cleaned))
                return string.Empty;
            return "骰子结果：" + cleaned;
        }

        public static bool IsRollNumber(string text)
        {
            return IsInteger(AccessibleText.Clean(text));
        }

        /// <summary>
        /// A candidate with no target never wins. A candidate with a target replaces an existing
        /// binding that has no target, or replaces a non-button target only if the candidate is a
        /// button. An existing button target is never replaced.
        /// </summary>
        public static bool ShouldReplaceActionBinding(bool existingHasTarget, bool existingIsButton, bool candidateHasTarget, bool candidateIsButton)
        {
            if (!candidateHasTarget)
                return false;
            if (!existingHasTarget)
                return true;
            if (!existingIsButton)
                return candidateIsButton;
            return false;
        }

        public static bool ShouldInvokeActionButton(string text, bool hasButtonTarget)
        {
            return hasButtonTarget && IsAction(text);
        }

        public static bool ShouldInvokeActionTarget(string text, bool hasTarget)
        {
            return hasTarget && IsAction(text);
        }

        public static bool ShouldBlockDiceSubmit(string text)
        {
            return IsAction(text);
        }

        /// <summary>
        /// Both bounds are inclusive: (180, 70) passes and (181, 0) does not.
        /// </summary>
        public static bool ShouldUseNearbyActionTarget(float xDistance, float yDistance)
        {
            return xDistance <= 180f && yDistance <= 70f;
        }

        public static string ExtractThreshold(string text)
        {
            string cleaned = AccessibleText.Clean(text);
            if (cleaned.Length == 0)
                return string.Empty;

            // Strips one pair of outer 【】 so that text already in canonical form is parsed again
            // to the same result.
            if (cleaned.Length >= 3 && cleaned[0] == '【' && cleaned[cleaned.Length - 1] == '】')
                cleaned = AccessibleText.Clean(cleaned.Substring(1, cleaned.Length - 2));

            // Only the first match is used, so "<=5|>=15" yields "【<=5】".
            Match match = ThresholdPattern.Match(cleaned);
            if (!match.Success)
                return string.Empty;

            string op = NormalizeOperator(match.Groups[1].Value);
            string number = match.Groups[2].Value;
            if (op.Length == 0 || number.Length == 0)
                return string.Empty;

            return "【" + op + number + "】";
        }

        public static List<string> BuildOutcomeRows(IEnumerable<string> thresholds, IEnumerable<string> outcomes)
        {
            // Thresholds are deduplicated after being canonicalised and then sorted by value.
            // Outcomes are deduplicated but keep their input order, and the i-th threshold is
            // paired with the i-th outcome. For example, thresholds "≥15", "【<=5】", "≥15" and
            // outcomes "A", "B" give "【<=5】 A" and "【>=15】 B". Items beyond the shorter list are
            // dropped.
            List<string> thresholdList = new List<string>();
            if (thresholds != null)
            {
                foreach (string threshold in thresholds)
                    AddDistinct(thresholdList, ExtractThreshold(threshold));
            }
            SortThresholds(thresholdList);

            List<string> outcomeList = new List<string>();
            if (outcomes != null)
            {
                foreach (string outcome in outcomes)
                {
                    string cleaned = AccessibleText.Clean(outcome);
                    if (cleaned.Length != 0)
                        AddDistinct(outcomeList, cleaned);
                }
            }

            List<string> rows = new List<string>();
            int count = Math.Min(thresholdList.Count, outcomeList.Count);
            for (int i = 0; i < count; i++)
                rows.Add(thresholdList[i] + " " + outcomeList[i]);
            return rows;
        }

        public static void SortOutcomeRows(List<string> rows)
        {
            if (rows == null)
                return;

            // Orders rows by the number in their first space-separated token. Rows whose first
            // token is not a threshold get int.MaxValue and sort last. Equal numbers fall back to
            // an ordinal comparison of the canonical threshold.
            rows.Sort((left, right) =>
            {
                string leftThreshold = ExtractThreshold(left.Split(' ')[0]);
                string rightThreshold = ExtractThreshold(right.Split(' ')[0]);
                int leftValue = GetThresholdValue(leftThreshold);
                int rightValue = GetThresholdValue(rightThreshold);
                if (leftValue != rightValue)
                    return leftValue.CompareTo(rightValue);
                return string.Compare(leftThreshold, rightThreshold, StringComparison.Ordinal);
            });
        }

        private static string NormalizeOperator(string op)
        {
            // Maps the symbol forms to ASCII. Any operator that starts with '=' (such as "=" or
            // "=<") is treated as ">=". Mixtures such as "<>" give empty, so ExtractThreshold
            // rejects them.
            op = AccessibleText.Clean(op).Replace("≤", "<=").Replace("≥", ">=");
            if (op.Length == 0)
                return string.Empty;
            if (op[0] == '=')
                return ">=";
            if (op == ">" || op == ">=" || op == "<" || op == "<=")
                return op;
            return string.Empty;
        }

        private static bool IsStartAction(string cleaned)
        {
            return cleaned == "启动" || cleaned == "啟動" || cleaned == "开始" || cleaned == "開始"
                || cleaned.Equals("Start", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsContinueAction(string cleaned)
        {
            return cleaned == "继续" || cleaned == "繼續"
                || cleaned.Equals("Continue", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsRestartAction(string cleaned)
        {
            return cleaned == "逆天";
        }

        private static bool IsSourceText(string text)
        {
            // Text that contains both a pipe and "O_" anywhere also counts as a source key, even
            // without the anchored pattern.
            if (SourceKeyPattern.IsMatch(text))
                return true;
            return text.IndexOf('|') >= 0 && text.IndexOf("O_", StringComparison.Ordinal) >= 0;
        }

        private static void SortThresholds(List<string> thresholds)
        {
            thresholds.Sort((left, right) =>
            {
                int leftValue = GetThresholdValue(left);
                int rightValue = GetThresholdValue(right);
                if (leftValue != rightValue)
                    return leftValue.CompareTo(rightValue);
                return string.Compare(left, right, StringComparison.Ordinal);
            });
        }

        /// <summary>
        /// Unparseable thresholds, including digit runs too long for int, return int.MaxValue so
        /// they sort after every valid value.
        /// </summary>
        private static int GetThresholdValue(string threshold)
        {
            Match match = ThresholdPattern.Match(threshold.Trim('【', '】'));
            if (!match.Success)
                return int.MaxValue;

            int value;
            if (!int.TryParse(match.Groups[2].Value, out value))
                return int.MaxValue;
            return value;
        }

        private static void AddDistinct(List<string> items, string text)
        {
            string cleaned = AccessibleText.Clean(text);
            if (cleaned.Length == 0 || items.Contains(cleaned))
                return;
            items.Add(cleaned);
        }

        /// <summary>
        /// Empty text is not an integer, and there is no length cap, because callers only test the
        /// text and never parse it.
        /// </summary>
        private static bool IsInteger(string text)
        {
            if (text.Length == 0)
                return false;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] < '0' || text[i] > '9')
                    return false;
            }
            return true;
        }
    }
}

/*
 * Turns labels read from a dice-roll screen into short text for speech and maps dice menu labels
 * to the button fields they stand for; it also does cursor arithmetic for a panel with three
 * regions. Every string entry point first passes its input through AccessibleText.Clean.
 * Source-key strings are then dropped, and comparison markers are rewritten into one bracketed
 * form. BuildOutcomeRows pairs the sorted thresholds with outcomes by position. Both classes are
 * static, and their only fields are read-only regexes and constants.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

#pragma warning disable CA1050
#pragma warning disable CA1416
#pragma warning disable IDE0060

namespace LegendOfMortalAccessibilityMod
{
    internal static class DiceChoiceText
    {
        /// <summary>
        /// Matches text that opens with one letter, an underscore, digit groups joined by
        /// underscores, then a pipe, e.g. "A_12_3|rest".
        /// </summary>
        private static readonly Regex SourceKeyPattern = new Regex(
            "^[A-Za-z]_\\d+(?:_\\d+)*\\|",
            RegexOptions.Compiled);

        /// <summary>
        /// Looks at the start of the text or just after a pipe. Group 1 takes the run of comparison
        /// symbols and group 2 the digits, so "≥ 15" gives "≥" and "15".
        /// </summary>
        private static readonly Regex ThresholdPattern = new Regex(
            "(?:^|\\|)([<>=≤≥]+)\\s*(\\d+)",
            RegexOptions.Compiled);

        /// <summary>
        /// Returns empty for blank or source-key text so the caller can skip it. Text holding a
        /// threshold collapses to the bracket form, e.g. "&gt;=12 tail" becomes "【&gt;=12】". Any
        /// other text comes back cleaned.
        /// </summary>
        public static string NormalizeVisibleText(string text)
        {
            string cleaned = AccessibleText.Clean(text);
            if (cleaned.Length == 0)
            {
                return string.Empty;
            }

            if (IsSourceText(cleaned))
            {
                return string.Empty;
            }

            string threshold = ExtractThreshold(cleaned);
            return threshold.Length > 0 ? threshold : cleaned;
        }

        /// <summary>
        /// After cleaning, labels are compared exactly. Only the two English words ignore case.
        /// </summary>
        public static bool IsAction(string text)
        {
            string cleaned = AccessibleText.Clean(text);
            return IsStartAction(cleaned) ||
                   IsContinueAction(cleaned) ||
                   IsRestartAction(cleaned) ||
                   cleaned == "收束" ||
                   cleaned == "天命";
        }

        /// <summary>
        /// Order matters: continue and restart are tested before "天命", and "天命" goes to the restart
        /// field only when restartVisible is set. An unrecognized label gives an empty name.
        /// </summary>
        public static string GetDiceMenuButtonFieldName(string text, bool restartVisible)
        {
            string cleaned = AccessibleText.Clean(text);
            if (IsContinueAction(cleaned))
            {
                return "_continueButton";
            }

            if (IsRestartAction(cleaned))
            {
                return "_restartButton";
            }

            if (cleaned == "收束")
            {
                return "_rangeButton";
            }

            if (cleaned == "天命")
            {
                return restartVisible ? "_restartButton" : "_startButton";
            }

            return IsStartAction(cleaned) ? "_startButton" : string.Empty;
        }

        /// <summary>
        /// True when the text contains "骰", or when it contains both "下限" and "上限".
        /// </summary>
        public static bool IsDiceInfo(string text)
        {
            text = AccessibleText.Clean(text);
            return text.IndexOf("骰", StringComparison.Ordinal) >= 0 ||
                   (text.IndexOf("下限", StringComparison.Ordinal) >= 0 &&
                    text.IndexOf("上限", StringComparison.Ordinal) >= 0);
        }

        /// <summary>
        /// Wider than ExtractThreshold: any angle bracket, ≤, ≥, "小于" or "大于" counts, even when no
        /// number follows.
        /// </summary>
        public static bool LooksLikeOutcomeMarker(string text)
        {
            text = AccessibleText.Clean(text);
            return ExtractThreshold(text).Length > 0 ||
                   text.IndexOf("<", StringComparison.Ordinal) >= 0 ||
                   text.IndexOf(">", StringComparison.Ordinal) >= 0 ||
                   text.IndexOf("≤", StringComparison.Ordinal) >= 0 ||
                   text.IndexOf("≥", StringComparison.Ordinal) >= 0 ||
                   text.IndexOf("小于", StringComparison.Ordinal) >= 0 ||
                   text.IndexOf("大于", StringComparison.Ordinal) >= 0;
        }

        public static string BuildRollResult(string text)
        {
            return BuildRollResult(text, string.Empty);
        }

        /// <summary>
        /// Only text that parses as an int gives a result. For example "7" with outcome "成功"
        /// becomes "骰子结果：7，成功". An empty outcome leaves out the separator as well.
        /// </summary>
        public static string BuildRollResult(string text, string outcome)
        {
            string cleaned = AccessibleText.Clean(text);
            int ignored;
            if (!int.TryParse(cleaned, out ignored))
            {
                return string.Empty;
            }

            string cleanedOutcome = AccessibleText.Clean(outcome);
            return "骰子结果：" + cleaned +
                   (cleanedOutcome.Length > 0 ? "，" + cleanedOutcome : string.Empty);
        }

        public static bool IsRollNumber(string text)
        {
            int ignored;
            return int.TryParse(
                AccessibleText.Clean(text),
                out ignored);
        }

        /// <summary>
        /// A candidate with no target never wins. A targeted candidate replaces an untargeted
        /// existing binding. When both have targets, only a button candidate replaces a non-button,
        /// so a tie keeps the existing binding.
        /// </summary>
        public static bool ShouldReplaceActionBinding(
            bool existingHasTarget,
            bool existingIsButton,
            bool candidateHasTarget,
            bool candidateIsButton)
        {
            if (!candidateHasTarget)
            {
                return false;
            }

            if (!existingHasTarget)
            {
                return true;
            }

            return !existingIsButton && candidateIsButton;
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
        /// Both limits are inclusive: distances of 180 and 70 pass, while 180.1 fails.
        /// </summary>
        public static bool ShouldUseNearbyActionTarget(float xDistance, float yDistance)
        {
            return xDistance <= 180f && yDistance <= 70f;
        }

        /// <summary>
        /// Returns "【op value】" or empty. Only text after the first match is ignored, and a marker
        /// must sit at the start or follow a pipe, so "x&gt;5" gives nothing.
        /// </summary>
        public static string ExtractThreshold(string text)
        {
            string cleaned = AccessibleText.Clean(text);
            if (cleaned.Length == 0)
            {
                return string.Empty;
            }

            // Strips one outer pair of full-width brackets so that output can be parsed again.
            // "【≥15】" reads as "≥15" and returns "【>=15】".
            if (cleaned.Length >= 3 && cleaned[0] == '【' && cleaned[cleaned.Length - 1] == '】')
            {
                cleaned = AccessibleText.Clean(cleaned.Substring(1, cleaned.Length - 2));
            }

            Match match = ThresholdPattern.Match(cleaned);
            if (!match.Success)
            {
                return string.Empty;
            }

            string op = NormalizeOperator(match.Groups[1].Value);
            string value = match.Groups[2].Value;
            // NormalizeOperator returns empty for runs such as "<>", and the whole result is then
            // empty.
            return op.Length > 0 && value.Length > 0 ? "【" + op + value + "】" : string.Empty;
        }

        /// <summary>
        /// Thresholds are normalized, deduplicated and sorted by number, while outcomes are
        /// deduplicated and kept in input order. Rows pair them by index, so "&gt;10", "&lt;5" with
        /// "失败", "成功" give "【&lt;5】 失败" and "【&gt;10】 成功". A null sequence counts as empty.
        /// </summary>
        public static List<string> BuildOutcomeRows(
            IEnumerable<string> thresholds,
            IEnumerable<string> outcomes)
        {
            List<string> sortedThresholds = new List<string>();
            if (thresholds != null)
            {
                foreach (string threshold in thresholds)
                {
                    AddDistinct(sortedThresholds, ExtractThreshold(threshold));
                }
            }

            SortThresholds(sortedThresholds);

            List<string> cleanedOutcomes = new List<string>();
            if (outcomes != null)
            {
                foreach (string outcome in outcomes)
                {
                    string cleanedOutcome = AccessibleText.Clean(outcome);
                    if (cleanedOutcome.Length > 0)
                    {
                        AddDistinct(cleanedOutcomes, cleanedOutcome);
                    }
                }
            }

            List<string> rows = new List<string>();
            // Extra thresholds or outcomes beyond the shorter list are dropped.
            int rowCount = Math.Min(sortedThresholds.Count, cleanedOutcomes.Count);
            for (int index = 0; index < rowCount; index++)
            {
                rows.Add(sortedThresholds[index] + " " + cleanedOutcomes[index]);
            }

            return rows;
        }

        /// <summary>
        /// Sorts on the threshold in each row's first space-separated token. A row with no readable
        /// threshold gets int.MaxValue and goes last. Equal numbers fall back to ordinal order of
        /// the threshold text.
        /// </summary>
        public static void SortOutcomeRows(List<string> rows)
        {
            if (rows == null)
            {
                return;
            }

            rows.Sort(delegate(string left, string right)
            {
                string leftThreshold = ExtractThreshold(left.Split(' ')[0]);
                string rightThreshold = ExtractThreshold(right.Split(' ')[0]);
                int leftValue = GetThresholdValue(leftThreshold);
                int rightValue = GetThresholdValue(rightThreshold);
                if (leftValue != rightValue)
                {
                    return leftValue.CompareTo(rightValue);
                }

                return string.Compare(leftThreshold, rightThreshold, StringComparison.Ordinal);
            });
        }

        /// <summary>
        /// Rewrites ≤ and ≥ as ASCII before checking. Any run starting with '=' becomes "&gt;="
        /// (e.g. "==" or "=&lt;"). Other runs are kept only if they are exactly one of the four
        /// operators.
        /// </summary>
        private static string NormalizeOperator(string op)
        {
            op = AccessibleText.Clean(op)
                .Replace("≤", "<=")
                .Replace("≥", ">=");
            if (op.Length == 0)
            {
                return string.Empty;
            }

            if (op[0] == '=')
            {
                return ">=";
            }

            return op == ">" || op == ">=" || op == "<" || op == "<=" ? op : string.Empty;
        }

        /// <summary>
        /// Accepts simplified and traditional forms, plus "Start" in any case.
        /// </summary>
        private static bool IsStartAction(string cleaned)
        {
            return cleaned == "启动" ||
                   cleaned == "啟動" ||
                   cleaned == "开始" ||
                   cleaned == "開始" ||
                   cleaned.Equals("Start", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsContinueAction(string cleaned)
        {
            return cleaned == "继续" ||
                   cleaned == "繼續" ||
                   cleaned.Equals("Continue", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsRestartAction(string cleaned)
        {
            return cleaned == "逆天";
        }

        /// <summary>
        /// Also treats as source text any string that has a pipe anywhere together with "O_"
        /// anywhere.
        /// </summary>
        private static bool IsSourceText(string text)
        {
            return SourceKeyPattern.IsMatch(text) ||
                   (text.IndexOf('|') >= 0 &&
                    text.IndexOf("O_", StringComparison.Ordinal) >= 0);
        }

        /// <summary>
        /// Sorts ascending by number. Ties go by ordinal order, so "【&lt;10】" comes before
        /// "【&gt;=10】" because '&lt;' sorts below '&gt;'.
        /// </summary>
        private static void SortThresholds(List<string> thresholds)
        {
            thresholds.Sort(delegate(string left, string right)
            {
                int leftValue = GetThresholdValue(left);
                int rightValue = GetThresholdValue(right);
                if (leftValue != rightValue)
                {
                    return leftValue.CompareTo(rightValue);
                }

                return string.Compare(left, right, StringComparison.Ordinal);
            });
        }

        /// <summary>
        /// Trims any outer brackets and reads the digits. It gives int.MaxValue when nothing
        /// matches or the digits overflow an int, e.g. "99999999999", which sends such entries to
        /// the end.
        /// </summary>
        private static int GetThresholdValue(string threshold)
        {
            Match match = ThresholdPattern.Match(threshold.Trim('【', '】'));
            int value;
            return match.Success &&
                   int.TryParse(
                       match.Groups[2].Value,
                       out value)
                ? value
                : int.MaxValue;
        }

        /// <summary>
        /// Cleans the text, then skips it if empty or already present. Contains uses ordinal,
        /// case-sensitive string equality.
        /// </summary>
        private static void AddDistinct(List<string> items, string text)
        {
            string cleaned = AccessibleText.Clean(text);
            if (cleaned.Length > 0 && !items.Contains(cleaned))
            {
                items.Add(cleaned);
            }
        }
    }

    /// <summary>
    /// The three region constants 0 to 2 match the count of 3 that MoveRegion passes to MoveIndex.
    /// </summary>
    internal static class FateBonusCursor
    {
        public const int RegionTypes = 0;
        public const int RegionItems = 1;
        public const int RegionActions = 2;

        /// <summary>
        /// Index 0 and index 1 name a method. Any other index gives an empty string, meaning the
        /// slot has no action.
        /// </summary>
        public static string ActionMethod(int index)
        {
            switch (index)
            {
                case 0:
                    return "OpenStartConfirm";
                case 1:
                    return "ResetAll";
                default:
                    return string.Empty;
            }
        }

        public static int MoveRegion(int current, int direction)
        {
            return MoveIndex(current, direction, 3);
        }

        /// <summary>
        /// Clamps instead of wrapping: with count 3, moving +1 from 2 stays at 2, and moving -1
        /// from 0 stays at 0. A count of zero or less gives -1, so there is no valid slot.
        /// </summary>
        public static int MoveIndex(int current, int direction, int count)
        {
            if (count <= 0)
            {
                return -1;
            }

            int next = current + direction;
            if (next < 0)
            {
                return 0;
            }

            return next >= count ? count - 1 : next;
        }
    }
}

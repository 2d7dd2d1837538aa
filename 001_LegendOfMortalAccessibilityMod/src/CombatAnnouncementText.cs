/*
 * Formats combat speech: character summaries, command entries, dialogue, game-over and
 * value-change lines. It also splits the combat log into readable entries. Builders clean their
 * inputs, drop empty pieces and join the rest with full-width commas. GetNewLogEntries and
 * CountLogEntries share one splitting and filtering rule, so a count taken earlier picks out only
 * the entries added since.
 */
using System;
using System.Collections.Generic;

namespace LegendOfMortalAccessibilityMod
{
    internal static class CombatAnnouncementText
    {
        public static string Character(
            string name,
            string health,
            string stamina,
            IEnumerable<string> statuses)
        {
            return Character(name, health, stamina, string.Empty, statuses);
        }

        public static string Character(
            string name,
            string health,
            string stamina,
            string currentAction,
            IEnumerable<string> statuses)
        {
            return Character(name, health, stamina, string.Empty, currentAction, statuses);
        }

        /// <summary>
        /// Overloads without a stamina level label the stamina value "内力". Only the overload that
        /// also takes a stamina level labels it "气力".
        /// </summary>
        public static string Character(
            string name,
            string health,
            string stamina,
            string disposition,
            string currentAction,
            IEnumerable<string> statuses)
        {
            return CharacterCore(name, health, "内力", stamina, string.Empty, disposition, currentAction, statuses);
        }

        public static string Character(
            string name,
            string health,
            string stamina,
            string staminaLevel,
            string disposition,
            string currentAction,
            IEnumerable<string> statuses)
        {
            return CharacterCore(name, health, "气力", stamina, staminaLevel, disposition, currentAction, statuses);
        }

        /// <summary>
        /// Levels 0 to 5 become Chinese numerals and higher levels fall back to digits. Negative
        /// levels give an empty string, so the labelled part is dropped.
        /// </summary>
        public static string StaminaLevel(int level)
        {
            switch (level)
            {
                case 0: return "零";
                case 1: return "一";
                case 2: return "二";
                case 3: return "三";
                case 4: return "四";
                case 5: return "五";
                default:
                    return level > 0 ? level.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// The order is name, health, stamina, stamina level, disposition, statuses, then action,
        /// and a label is spoken only with a non-empty value. For example, name "A", health "10",
        /// stamina "5" and statuses {"x", "y"}, with the rest empty, give "A，生命 10，内力 5，状态 x，y"
        /// through the disposition overload.
        /// </summary>
        private static string CharacterCore(
            string name,
            string health,
            string staminaLabel,
            string stamina,
            string staminaLevel,
            string disposition,
            string currentAction,
            IEnumerable<string> statuses)
        {
            List<string> parts = new List<string>();
            Add(parts, name);
            Add(parts, WithLabel("生命", health));
            Add(parts, WithLabel(staminaLabel, stamina));
            Add(parts, WithLabel("气力等级", staminaLevel));
            Add(parts, WithLabel("性情", disposition));

            List<string> statusParts = new List<string>();
            if (statuses != null)
            {
                foreach (string status in statuses)
                {
                    Add(statusParts, status);
                }
            }
            if (statusParts.Count > 0)
            {
                Add(parts, "状态 " + string.Join("，", statusParts.ToArray()));
            }

            Add(parts, WithLabel("动作", currentAction));
            return string.Join("，", parts.ToArray());
        }

        /// <summary>
        /// Locked commands end with the "已锁定" suffix after name, cost and info.
        /// </summary>
        public static string Command(
            string name,
            string cost,
            string info,
            bool locked)
        {
            List<string> parts = new List<string>();
            Add(parts, name);
            Add(parts, cost);
            Add(parts, info);
            if (locked) Add(parts, "已锁定");
            return string.Join("，", parts.ToArray());
        }

        /// <summary>
        /// previousLineCount must come from CountLogEntries, because dropped blank, dash and header
        /// lines are not counted. With 3 previous entries and 5 now, entries 4 and 5 are returned.
        /// A count below 0 or above the current total, as when the log shrinks, restarts at 0 and
        /// returns every entry.
        /// </summary>
        public static string[] GetNewLogEntries(string logText, int previousLineCount)
        {
            List<string> all = SplitLogEntries(logText);
            int first = previousLineCount;
            if (first < 0 || first > all.Count) first = 0;
            List<string> added = new List<string>();
            for (int i = first; i < all.Count; i++) added.Add(all[i]);
            return added.ToArray();
        }

        public static int CountLogEntries(string logText)
        {
            return SplitLogEntries(logText).Count;
        }

        private static List<string> SplitLogEntries(string logText)
        {
            List<string> lines = new List<string>();
            if (string.IsNullOrEmpty(logText)) return lines;

            // CRLF and lone carriage returns are both turned into line feeds so a single split
            // handles every line-ending style.
            string normalized = logText
                .Replace("\r\n", "\n")
                .Replace('\r', '\n');
            foreach (string line in normalized.Split('\n'))
            {
                string cleaned = AccessibleText.Clean(line);
                if (ShouldReadLogEntry(cleaned)) lines.Add(cleaned);
            }
            return lines;
        }

        /// <summary>
        /// Drops empty lines, lines made only of dashes, and the player and enemy status-effect
        /// headers in both traditional and simplified script.
        /// </summary>
        private static bool ShouldReadLogEntry(string text)
        {
            if (text.Length == 0) return false;
            string withoutDashes = text.Replace("-", string.Empty).Trim();
            if (withoutDashes.Length == 0) return false;
            return text != "玩家狀態效果" &&
                text != "玩家状态效果" &&
                text != "敵人狀態效果" &&
                text != "敌人状态效果";
        }

        public static string Dialogue(string speaker, string text)
        {
            string cleanText = AccessibleText.Clean(text);
            if (cleanText.Length == 0) return string.Empty;

            string cleanSpeaker = AccessibleText.Clean(speaker);
            // A speaker still holding the unresolved "CombatCharacter/Name" key is left out, and
            // only the line is spoken.
            if (cleanSpeaker.Length == 0 ||
                cleanSpeaker.IndexOf("CombatCharacter/Name", StringComparison.Ordinal) >= 0)
            {
                return cleanText;
            }
            return cleanSpeaker + "：" + cleanText;
        }

        public static string Surrender()
        {
            return "回合制战斗，已认输";
        }

        public static string GameOver(bool win)
        {
            return win ? "决斗结束，你赢了" : "决斗结束，你死了";
        }

        /// <summary>
        /// Accepts traditional or simplified script and ignores commas and spaces. For example,
        /// "決鬥結束，你贏了" normalizes to "决斗结束你赢了" and sets win to true. Text without "决斗结束", or with
        /// neither outcome phrase, returns false; the win phrase is checked first.
        /// </summary>
        public static bool TryGetGameOverResult(string text, out bool win)
        {
            win = false;
            string normalized = NormalizeGameOverText(text);
            if (normalized.Length == 0 || normalized.IndexOf("决斗结束", StringComparison.Ordinal) < 0) return false;
            if (normalized.IndexOf("你赢了", StringComparison.Ordinal) >= 0) { win = true; return true; }
            if (normalized.IndexOf("你死了", StringComparison.Ordinal) >= 0) { win = false; return true; }
            return false;
        }

        private static string NormalizeGameOverText(string text)
        {
            return AccessibleText.Clean(text)
                .Replace("決", "决")
                .Replace("鬥", "斗")
                .Replace("結", "结")
                .Replace("贏", "赢")
                .Replace("，", string.Empty)
                .Replace(",", string.Empty)
                .Replace(" ", string.Empty);
        }

        public static string Assist(string kind, string name)
        {
            List<string> parts = new List<string>();
            Add(parts, kind);
            Add(parts, name);
            return string.Join("，", parts.ToArray());
        }

        public static string TargetMessage(string target, string message)
        {
            string cleanMessage = AccessibleText.Clean(message);
            string cleanTarget = AccessibleText.Clean(target);
            // An empty message gives an empty string even when a target is named.
            if (cleanMessage.Length == 0) return string.Empty;
            return cleanTarget.Length == 0 ? cleanMessage : cleanTarget + "：" + cleanMessage;
        }

        public static string ValueChange(string target, string valueKind, int value)
        {
            string cleanTarget = AccessibleText.Clean(target);
            // The kind is compared lowercased, so "Health" and "health" both match. Any other kind
            // returns an empty string, target included.
            string cleanKind = AccessibleText.Clean(valueKind).ToLowerInvariant();
            List<string> parts = new List<string>();
            Add(parts, cleanTarget);

            // Widened to long because Math.Abs of int.MinValue would overflow. For example, ("A",
            // "health", -12) gives "A，生命减少 12", and a value of 0 gives the no-damage or no-change
            // phrase instead of a number.
            long magnitude = Math.Abs((long)value);
            if (cleanKind == "health")
            {
                Add(parts, value == 0
                    ? "未受到伤害"
                    : ("生命" + (value < 0 ? "减少 " : "增加 ") + magnitude));
            }
            else if (cleanKind == "stamina")
            {
                Add(parts, value == 0
                    ? "气力未变"
                    : ("气力" + (value < 0 ? "减少 " : "增加 ") + magnitude));
            }
            else
            {
                return string.Empty;
            }
            return string.Join("，", parts.ToArray());
        }

        private static string WithLabel(string label, string value)
        {
            string cleaned = AccessibleText.Clean(value);
            return cleaned.Length > 0 ? label + " " + cleaned : string.Empty;
        }

        private static void Add(List<string> parts, string text)
        {
            string cleaned = AccessibleText.Clean(text);
            if (cleaned.Length > 0) parts.Add(cleaned);
        }
    }
}

/*
 * Builds the Chinese speech strings for real-time battle: position, target, skill, cooldown,
 * summaries and key-binding text. Most builders collect parts through Add and join them with "，".
 * Add cleans each part and drops empty ones, so a missing field disappears without leaving a
 * doubled separator. WithLabel returns empty for an empty value, which makes a labelled field
 * vanish entirely. Numbers are formatted with the invariant culture, so output does not depend on
 * the system locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LegendOfMortalAccessibilityMod
{
    internal static class RealtimeBattleText
    {
        /// <summary>
        /// Coordinates get one decimal place each. For example, (3.5, -1) gives "当前位置，X 3.5，Y
        /// -1.0".
        /// </summary>
        public static string Position(float x, float y)
        {
            return "当前位置，X " + FormatNumber(x) + "，Y " + FormatNumber(y);
        }

        /// <summary>
        /// Parts are name, then relative direction, then distance. The distance part is always
        /// present because its label is never empty.
        /// </summary>
        public static string Target(string name, float dx, float dy, float distance)
        {
            List<string> parts = new List<string>();
            Add(parts, name);
            Add(parts, Direction(dx, dy));
            Add(parts, "距离 " + FormatNumber(distance));
            return string.Join("，", parts.ToArray());
        }

        public static string TargetDetails(string name, string health, string mana, IEnumerable<string> statuses)
        {
            List<string> parts = new List<string>();
            Add(parts, name);
            Add(parts, WithLabel("生命", health));
            Add(parts, WithLabel("内力", mana));
            // All statuses are joined into a single "状态" part. Null or empty statuses are skipped,
            // and the part is omitted when none remain.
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
            return string.Join("，", parts.ToArray());
        }

        public static string Player(string name, string health, string mana, IEnumerable<string> statuses)
        {
            return TargetDetails(name, health, mana, statuses);
        }

        /// <summary>
        /// Passing an empty name relies on Add dropping it, so only the health, mana and status
        /// parts are spoken.
        /// </summary>
        public static string PlayerInfo(string health, string mana, IEnumerable<string> statuses)
        {
            return TargetDetails(string.Empty, health, mana, statuses);
        }

        public static string Summary(int friendCount, int enemyCount, int neutralCount, int itemCount)
        {
            // The counts are concatenated directly, not through Add, so zero counts are still
            // spoken.
            return "战场摘要，友军 " + friendCount +
                "，敌人 " + enemyCount +
                "，中立 " + neutralCount +
                "，其他物品 " + itemCount;
        }

        public static string DetailedSummary(
            int remainingFriends,
            int remainingEnemies,
            int remainingNeutrals,
            int itemCount,
            int activeFriends,
            int activeEnemies,
            int activeNeutrals)
        {
            return "战场摘要，" +
                "剩余兵力，友军 " + remainingFriends +
                "，敌人 " + remainingEnemies +
                "，中立 " + remainingNeutrals +
                "，当前在场，友军 " + activeFriends +
                "，敌人 " + activeEnemies +
                "，中立 " + activeNeutrals +
                "，其他物品 " + itemCount;
        }

        /// <summary>
        /// The slot part is always present. An empty skill name is spoken as "空", and cooldown and
        /// description are then skipped.
        /// </summary>
        public static string Skill(string key, string name, string cooldown, string description)
        {
            List<string> parts = new List<string>();
            Add(parts, "技能槽 " + CleanKeyLabel(key));
            string clean = AccessibleText.Clean(name);
            if (clean.Length == 0)
            {
                Add(parts, "空");
            }
            else
            {
                Add(parts, clean);
                Add(parts, WithLabel("冷却", cooldown));
                Add(parts, description);
            }
            return string.Join("，", parts.ToArray());
        }

        /// <summary>
        /// Inactive skills produce an empty string, which WithLabel in Skill then drops. While
        /// cooling down, the remaining time is sanitised: NaN, infinity and negative values become
        /// 0, and it is capped at cooldownTime when that is positive. It is then rounded up to
        /// whole seconds. For example, 2.1 gives "3秒", and 12 with a cooldown of 10 gives "10秒".
        /// </summary>
        public static string SkillCooldown(bool active, bool isCoolingDown, float cooldownTime, float remainingCooldown)
        {
            if (!active)
            {
                return string.Empty;
            }
            if (!isCoolingDown)
            {
                return "就绪";
            }

            float remaining = remainingCooldown;
            if (float.IsNaN(remaining) || float.IsInfinity(remaining))
            {
                remaining = 0f;
            }
            if (remaining < 0f)
            {
                remaining = 0f;
            }
            if (cooldownTime > 0f && remaining > cooldownTime)
            {
                remaining = cooldownTime;
            }
            return Math.Ceiling(remaining).ToString("0", CultureInfo.InvariantCulture) + "秒";
        }

        public static string DamageToggle(bool enabled)
        {
            return enabled ? "伤害朗读已开启" : "伤害朗读已关闭";
        }

        public static string DamageValue(int damage)
        {
            // Zero or negative damage gives an empty string, so nothing is spoken.
            return damage > 0 ? damage.ToString(CultureInfo.InvariantCulture) : string.Empty;
        }

        public static string Surrender()
        {
            return "横版战斗，已投降";
        }

        public static string ReadyBrowse(string regionName, string itemText, bool includeRegion)
        {
            List<string> parts = new List<string>();
            if (includeRegion)
            {
                Add(parts, regionName);
            }
            Add(parts, itemText);
            return string.Join("，", parts.ToArray());
        }

        public static string ReadySetSkillPrompt(string slotText)
        {
            // Falls back to the generic slot label when no slot text is available.
            string clean = AccessibleText.Clean(slotText);
            if (clean.Length == 0)
            {
                clean = "技能槽";
            }
            return "已选择" + clean + "，请在技能列表选择技能";
        }

        public static string ReadySkillListItem(string name, string description, bool used)
        {
            List<string> parts = new List<string>();
            Add(parts, name);
            if (used)
            {
                Add(parts, "已装备");
            }
            Add(parts, description);
            return string.Join("，", parts.ToArray());
        }

        public static string KeyboardBinding(string actionName, string keyName)
        {
            List<string> parts = new List<string>();
            Add(parts, actionName);
            // The key part is added only when something remains after the keyboard tags are
            // removed.
            string key = CleanKeyLabel(keyName);
            if (key.Length > 0)
            {
                Add(parts, "当前按键 " + key);
            }
            return string.Join("，", parts.ToArray());
        }

        /// <summary>
        /// The removal order matters. The bracketed and parenthesised tags go before the bare word;
        /// otherwise removing "Keyboard" first would leave "()" behind, which is never stripped.
        /// Removing "[]" catches brackets left empty. The final Clean tidies up what the removals
        /// leave, for example "Q [Keyboard]".
        /// </summary>
        public static string CleanKeyLabel(string text)
        {
            string clean = AccessibleText.Clean(text);
            if (clean.Length == 0)
            {
                return string.Empty;
            }
            clean = clean.Replace("[Keyboard]", string.Empty);
            clean = clean.Replace("(Keyboard)", string.Empty);
            clean = clean.Replace("Keyboard", string.Empty);
            clean = clean.Replace("[]", string.Empty);
            clean = AccessibleText.Clean(clean);
            return clean;
        }

        /// <summary>
        /// Primary and alternate inputs are merged per direction. Opposite directions cancel to 0,
        /// for example left on one input and right on the other.
        /// </summary>
        public static int MoveAxis(bool negativePrimary, bool positivePrimary, bool negativeAlternate, bool positiveAlternate)
        {
            int axis = 0;
            if (negativePrimary || negativeAlternate)
            {
                axis--;
            }
            if (positivePrimary || positiveAlternate)
            {
                axis++;
            }
            if (axis < 0)
            {
                return -1;
            }
            if (axis > 0)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// The raw-move fallback is cleared only once it is active and neither an action move nor a
        /// raw move remains.
        /// </summary>
        public static bool ShouldClearRawMoveFallback(bool fallbackActive, bool hasActionMove, bool hasRawMove)
        {
            return fallbackActive && !hasActionMove && !hasRawMove;
        }

        public static string ReadySummary(
            string battleName,
            string victoryCondition,
            int friendCount,
            int enemyCount,
            IEnumerable<string> skills)
        {
            List<string> parts = new List<string>();
            Add(parts, battleName);
            Add(parts, WithLabel("胜利条件", victoryCondition));
            // The friend and enemy counts are always included, even when zero, while each skill
            // line goes through Add.
            Add(parts, "己方 " + friendCount);
            Add(parts, "敌方 " + enemyCount);
            if (skills != null)
            {
                foreach (string skill in skills)
                {
                    Add(parts, skill);
                }
            }
            return string.Join("，", parts.ToArray());
        }

        /// <summary>
        /// Each axis has a dead zone of 0.05. Positive dx means "右" and positive dy means "上". An
        /// axis inside the dead zone adds nothing: dx 2 with dy 0.01 gives "右方". When both axes are
        /// inside, the result is "当前位置".
        /// </summary>
        private static string Direction(float dx, float dy)
        {
            if (Math.Abs(dx) < 0.05f && Math.Abs(dy) < 0.05f)
            {
                return "当前位置";
            }

            string horizontal = string.Empty;
            string vertical = string.Empty;
            if (dx > 0.05f)
            {
                horizontal = "右";
            }
            else if (dx < -0.05f)
            {
                horizontal = "左";
            }

            if (dy > 0.05f)
            {
                vertical = "上";
            }
            else if (dy < -0.05f)
            {
                vertical = "下";
            }

            return horizontal + vertical + "方";
        }

        /// <summary>
        /// A 0-to-1 rate spoken as a whole percentage, so 0.25 gives "闪避率 25%". Empty when the
        /// value could not be read.
        /// </summary>
        public static string Rate(string label, float? value)
        {
            if (!value.HasValue || float.IsNaN(value.Value) || float.IsInfinity(value.Value))
            {
                return string.Empty;
            }
            // Math.Round uses round-half-to-even by default, so 0.125 gives 12.5 and then "12%".
            return WithLabel(label, Math.Round(value.Value * 100f).ToString("0", CultureInfo.InvariantCulture) + "%");
        }

        /// <summary>
        /// One 积极度 bar: its points and, when known, its level, e.g. "正向积极度 250，等级 2". Empty
        /// when the points could not be read.
        /// </summary>
        public static string Progress(string label, int? data, int? level)
        {
            if (!data.HasValue)
            {
                return string.Empty;
            }
            string text = WithLabel(label, data.Value.ToString(CultureInfo.InvariantCulture));
            return level.HasValue ? text + "，等级 " + level.Value.ToString(CultureInfo.InvariantCulture) : text;
        }

        private static string WithLabel(string label, string value)
        {
            string clean = AccessibleText.Clean(value);
            return clean.Length > 0 ? label + " " + clean : string.Empty;
        }

        private static string FormatNumber(float value)
        {
            return value.ToString("0.0", CultureInfo.InvariantCulture);
        }

        private static void Add(List<string> parts, string text)
        {
            string clean = AccessibleText.Clean(text);
            if (clean.Length > 0)
            {
                parts.Add(clean);
            }
        }
    }
}

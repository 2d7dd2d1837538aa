/*
 * Turns before/after snapshots of level, points and money from an upgrade action into one
 * announcement, joined with a full-width comma. A null value means that reading could not be
 * taken: a pair with either side null is left out, and a note is appended when level or points are
 * missing. Notes for max level, for points spent without a level gain, and for no change at all
 * are chosen from those values.
 */
using System.Collections.Generic;

namespace LegendOfMortalAccessibilityMod
{
    internal static class UpgradeActionText
    {
        public static string Result(
            string action,
            string item,
            int? levelBefore,
            int? levelAfter,
            int? pointsBefore,
            int? pointsAfter,
            int? moneyBefore,
            int? moneyAfter,
            bool nextLevel,
            bool maxLevel)
        {
            var parts = new List<string>();
            // This first part is always present, even if the action text cleans to empty.
            parts.Add(AccessibleText.Clean(action) + "结果");

            string itemText = AccessibleText.Clean(item);
            if (itemText.Length > 0)
            {
                parts.Add(itemText);
            }

            if (levelBefore.HasValue && levelAfter.HasValue)
            {
                parts.Add("等级 " + levelBefore.Value + " 到 " + levelAfter.Value);
            }

            AddChange(parts, "点数", pointsBefore, pointsAfter);
            AddChange(parts, "银两", moneyBefore, moneyAfter);

            // maxLevel takes precedence. The not-yet-next-level note needs the level unchanged and
            // the points lower, e.g. level 3→3 with points 100→60.
            if (maxLevel)
            {
                parts.Add("已满级");
            }
            else if (nextLevel && levelBefore.HasValue && levelBefore.Value == levelAfter &&
                     pointsBefore.HasValue && pointsAfter.HasValue && pointsAfter.Value < pointsBefore.Value)
            {
                parts.Add("尚未升到下一级");
            }

            // Money is not part of the missing-value check. In the no-change test, money that is
            // null on both sides counts as equal.
            if (!levelBefore.HasValue || !levelAfter.HasValue || !pointsBefore.HasValue || !pointsAfter.HasValue)
            {
                parts.Add("部分结果数值无法读取");
            }
            else if (levelBefore == levelAfter && pointsBefore == pointsAfter && moneyBefore == moneyAfter)
            {
                parts.Add("未检测到数值变化");
            }

            return string.Join("，", parts.ToArray());
        }

        private static void AddChange(List<string> parts, string label, int? before, int? after)
        {
            if (!before.HasValue || !after.HasValue)
            {
                return;
            }

            // The subtraction is done in long so that extremes such as int.MinValue to
            // int.MaxValue cannot overflow.
            long delta = (long)after.Value - (long)before.Value;
            // A drop is reported as a positive spent amount: money 500→350 gives a delta of -150,
            // so the text reads spent 150, remaining 350.
            string change = delta < 0 ? "消耗 " + (-delta) : delta > 0 ? "增加 " + delta : "未变";
            parts.Add(label + change + "，剩余 " + after.Value);
        }
    }
}

/*
 * Builds speech for a value change from the cleaned name, a rise or fall word and the absolute
 * amount, so 力量 with -3 gives 力量 下降 3. Relationship changes reuse this with the affection label,
 * prefixed by the source when present.
 */
using System;

namespace LegendOfMortalAccessibilityMod
{
    internal static class ModificationAnnouncement
    {
        public static string Build(string label, int addValue)
        {
            string name = AccessibleText.Clean(label);
            // A zero change or an empty name yields an empty string, meaning there is nothing to
            // announce.
            if (name.Length == 0 || addValue == 0)
            {
                return string.Empty;
            }

            string direction = addValue > 0 ? "上升" : "下降";
            return name + " " + direction + " " + Math.Abs(addValue);
        }

        public static string BuildRelationship(string source, int addValue)
        {
            string cleanSource = AccessibleText.Clean(source);
            string label = cleanSource.Length > 0 ? cleanSource + " 好感度" : "好感度";
            return Build(label, addValue);
        }
    }
}

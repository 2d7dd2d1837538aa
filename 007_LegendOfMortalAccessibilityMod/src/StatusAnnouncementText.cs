/*
 * Formats status-screen announcements: section names, items with their section prefix removed,
 * "title：value" pairs, and level, total and progress readouts. LevelValue builds its value text
 * and passes it through Pair, which Destiny also uses.
 */
using System;

namespace LegendOfMortalAccessibilityMod;

internal static class StatusAnnouncementText
{
    /// <summary>
    /// Sections whose "状态 &lt;name&gt; " prefix Item strips; only these five are recognised.
    /// </summary>
    private static readonly string[] SectionOrder = new[] { "门派", "属性", "行囊", "传奇", "人际" };

    public static string Section(string section)
    {
        return AccessibleText.Clean(section);
    }

    public static string Item(string item)
    {
        var cleaned = AccessibleText.Clean(item);
        for (var index = 0; index < SectionOrder.Length; index++)
        {
            var prefix = "状态 " + SectionOrder[index] + " ";
            if (cleaned.StartsWith(prefix, StringComparison.Ordinal))
            {
                return cleaned.Substring(prefix.Length);
            }
        }

        // Text without a recognised prefix is returned cleaned but otherwise unchanged.
        return cleaned;
    }

    public static string Pair(string title, string value)
    {
        title = AccessibleText.Clean(title);
        value = AccessibleText.Clean(value);
        if (title.Length == 0)
        {
            return value;
        }

        if (value.Length == 0)
        {
            return title;
        }

        return title + "：" + value;
    }

    public static string LevelValue(string title, string level, string rawValue, string maxValue)
    {
        level = AccessibleText.Clean(level);
        rawValue = AccessibleText.Clean(rawValue);
        maxValue = AccessibleText.Clean(maxValue);

        var value = String.Empty;
        if (level.Length > 0)
        {
            value = "等级 " + level;
        }

        if (rawValue.Length > 0)
        {
            value = value.Length == 0 ? "总值 " + rawValue : value + "，总值 " + rawValue;
        }

        // Progress needs both the total and the maximum, e.g. level "3", total "25" and max "50"
        // give "等级 3，总值 25，进度 25/50".
        if (rawValue.Length > 0 && maxValue.Length > 0)
        {
            value = value.Length == 0 ? "进度 " + rawValue + "/" + maxValue : value + "，进度 " + rawValue + "/" + maxValue;
        }

        return Pair(title, value);
    }

    public static string Destiny(string value)
    {
        return Pair("命运", value);
    }
}

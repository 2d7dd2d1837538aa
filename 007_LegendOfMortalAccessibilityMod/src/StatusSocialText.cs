/*
 * Composes the relationship page readout: biography heading, title and name, affinity and
 * introduction. Info gathers each part through helpers that add their own Chinese prefixes.
 * JoinDistinct joins the parts with full-width commas and skips any part that already appears as a
 * whole comma-separated segment. Affinity works out a level and in-level progress from a raw
 * number when no level is given.
 */
using System;

namespace LegendOfMortalAccessibilityMod;

internal static class StatusSocialText
{
    public static string CharacterName(string title, string name)
    {
        return JoinDistinct(AccessibleText.Clean(title), AccessibleText.Clean(name));
    }

    public static string Info(
        string biographyLabel,
        int biographyIndex,
        string title,
        string name,
        string affinity,
        string intro)
    {
        var biographyText = BuildBiographyLabel(biographyLabel, biographyIndex);
        var identity = CharacterName(title, name);
        var affinityText = BuildAffinity(affinity);
        intro = AccessibleText.Clean(intro);

        return JoinDistinct(
            biographyText,
            identity.Length > 0 ? "人物关系，" + identity : String.Empty,
            affinityText,
            intro.Length > 0 ? "人物介绍，" + intro : String.Empty);
    }

    public static string Affinity(string level, string rawValue)
    {
        level = AccessibleText.Clean(level);
        rawValue = AccessibleText.Clean(rawValue);

        int parsedValue;
        var hasRawValue = Int32.TryParse(rawValue, out parsedValue);
        // A missing level is computed from the raw value by integer division, e.g. "57" gives
        // level 5.
        if (level.Length == 0 && hasRawValue)
        {
            level = (parsedValue / 10).ToString();
        }

        var progress = String.Empty;
        if (hasRawValue)
        {
            // Progress is the value within its ten-point band, so "57" reads 7/10; exactly 100
            // reads 10/10 instead of 0/10.
            var remainder = parsedValue == 100 ? 10 : parsedValue % 10;
            progress = remainder + "/10";
        }

        return JoinDistinct(
            level.Length > 0 ? "好感度 等级 " + level : String.Empty,
            hasRawValue ? "总值 " + rawValue : String.Empty,
            progress.Length > 0 ? "进度 " + progress : String.Empty);
    }

    private static string BuildBiographyLabel(string label, int index)
    {
        label = AccessibleText.Clean(label);
        if (label.Length == 0)
        {
            label = "列传";
        }

        // Zero or negative indices give the bare label; 1 to 4 use Chinese numerals and larger
        // indices plain digits, e.g. 2 gives "列传二" and 5 gives "列传5".
        if (index <= 0)
        {
            return label;
        }

        return label + ChineseNumber(index);
    }

    private static string BuildAffinity(string affinity)
    {
        affinity = AccessibleText.Clean(affinity);
        // Text that already starts with "好感度" is kept as is, so the prefix is not doubled.
        if (affinity.StartsWith("好感度", StringComparison.Ordinal))
        {
            return affinity;
        }

        return affinity.Length > 0 ? "好感度 " + affinity : String.Empty;
    }

    private static string ChineseNumber(int value)
    {
        switch (value)
        {
            case 1:
                return "一";
            case 2:
                return "二";
            case 3:
                return "三";
            case 4:
                return "四";
            default:
                return value.ToString();
        }
    }

    private static string JoinDistinct(params string[] parts)
    {
        var result = String.Empty;
        for (var index = 0; index < parts.Length; index++)
        {
            var value = AccessibleText.Clean(parts[index]);
            if (value.Length == 0 || ContainsPart(result, value))
            {
                continue;
            }

            result = result.Length == 0 ? value : result + "，" + value;
        }

        return result;
    }

    private static bool ContainsPart(string joined, string part)
    {
        if (joined.Length == 0 || part.Length == 0)
        {
            return false;
        }

        // Matches only whole segments: the entire text, a leading or trailing segment, or one
        // between commas. So "等级 5" is not treated as present in "好感度 等级 5", though a substring
        // search would find it.
        return String.Equals(joined, part, StringComparison.Ordinal) ||
               joined.StartsWith(part + "，", StringComparison.Ordinal) ||
               joined.EndsWith("，" + part, StringComparison.Ordinal) ||
               joined.IndexOf("，" + part + "，", StringComparison.Ordinal) >= 0;
    }
}

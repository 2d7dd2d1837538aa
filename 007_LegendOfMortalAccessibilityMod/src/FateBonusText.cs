/*
 * Builds the spoken strings for the fate-point screen. Each part is cleaned with
 * AccessibleText.Clean and the non-empty parts are joined with a full-width comma. A fixed
 * fallback text stands in when a title or point value comes out empty.
 */
namespace LegendOfMortalAccessibilityMod;

internal static class FateBonusText
{
    public static string Page(string title, string fatePoints)
    {
        var cleanTitle = AccessibleText.Clean(title);
        // An empty cleaned title falls back to a fixed heading, so the page never starts with a
        // blank first part.
        if (cleanTitle.Length == 0) cleanTitle = "二周目属性继承";
        return Join(cleanTitle, FatePoints(fatePoints));
    }

    public static string FatePoints(string value)
    {
        var clean = AccessibleText.Clean(value);
        // An empty value gives a fixed "not read" message instead of a bare prefix with nothing
        // after it.
        return clean.Length == 0 ? "未读取到剩余命运点" : "剩余命运点 " + clean;
    }

    public static string Type(string label, bool active)
    {
        return Join(AccessibleText.Clean(label), active ? "已选择" : string.Empty);
    }

    public static string Item(string label, string value)
    {
        var cleanLabel = AccessibleText.Clean(label);
        var cleanValue = AccessibleText.Clean(value);
        // If either side is empty the other is returned alone, so there is no stray space.
        if (cleanLabel.Length == 0) return cleanValue;
        if (cleanValue.Length == 0) return cleanLabel;
        return cleanLabel + " " + cleanValue;
    }

    public static string Action(string label, bool available)
    {
        return Join(AccessibleText.Clean(label), available ? "可用" : "不可用");
    }

    public static string Adjustment(string itemText, string fatePoints, bool changed, int direction)
    {
        // A successful change adds no note. Otherwise the sign of direction picks the message, and
        // a direction of 0 counts as an increase.
        var blocked = changed ? string.Empty : direction < 0 ? "不可减少" : "不可增加";
        return Join(AccessibleText.Clean(itemText), blocked, FatePoints(fatePoints));
    }

    /// <summary>
    /// Empty parts are skipped, so separators never double or trail; ("A", "", "B") gives "A，B".
    /// </summary>
    private static string Join(params string[] parts)
    {
        var result = string.Empty;
        for (var index = 0; index < parts.Length; index++)
        {
            var part = AccessibleText.Clean(parts[index]);
            if (part.Length == 0) continue;
            if (result.Length > 0) result += "，";
            result += part;
        }

        return result;
    }
}

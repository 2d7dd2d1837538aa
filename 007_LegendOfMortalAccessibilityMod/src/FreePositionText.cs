/*
 * Builds free-position speech. Option text is passed on to PositionOptionText, and the single-item
 * notice gets the item appended only when the item is non-empty.
 */
namespace LegendOfMortalAccessibilityMod;

internal static class FreePositionText
{
    public static string Build(string title, string actionCost, string description)
    {
        return PositionOptionText.Build(title, actionCost, description);
    }

    public static string OnlyOneItem(string item)
    {
        var clean = AccessibleText.Clean(item);
        return clean.Length > 0 ? "只有一个可浏览项目，" + clean : "只有一个可浏览项目";
    }
}

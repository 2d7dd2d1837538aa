/*
 * Builds the spoken strings for shop screens: mode tabs, item rows, item details, the purchase
 * action, quantity prompts and the empty-list message. Each public method cleans its inputs with
 * AccessibleText.Clean and turns number fields into "label value" pairs through Labeled. It then
 * hands the pieces to JoinWithComma, which drops empty or repeated pieces and joins the rest with
 * a full-width comma.
 */
using System;

namespace LegendOfMortalAccessibilityMod;

internal static class ShopText
{
    public static string Mode(string label, bool active)
    {
        // An inactive mode passes an empty second part, which the join skips, so only the cleaned
        // label is spoken.
        return JoinWithComma(AccessibleText.Clean(label), active ? "已选择" : String.Empty);
    }

    public static string Item(string name, string price, string count, string remain, bool soldOut)
    {
        return JoinWithComma(
            AccessibleText.Clean(name),
            Labeled("单价", price),
            Labeled("已选数量", count),
            soldOut ? "售罄" : Labeled("库存", remain));
    }

    public static string Detail(string itemText, string title, string description)
    {
        var item = AccessibleText.Clean(itemText);
        var heading = AccessibleText.Clean(title);
        var body = AccessibleText.Clean(description);
        // The title is added only when the item text does not already contain it, so a row that
        // already names the item is not read twice.
        if (heading.Length > 0 && item.IndexOf(heading, StringComparison.Ordinal) < 0)
        {
            item = JoinWithComma(item, heading);
        }

        return JoinWithComma(item, body);
    }

    public static string Action(string label, string total, bool available)
    {
        return JoinWithComma(
            AccessibleText.Clean(label),
            Labeled("合计", total),
            available ? "可用" : "不可用");
    }

    public static string Quantity(string name, string count, string total)
    {
        return JoinWithComma(
            AccessibleText.Clean(name),
            Labeled("已选数量", count),
            Labeled("合计", total));
    }

    public static string EmptyList(string mode)
    {
        var label = AccessibleText.Clean(mode);
        return label.Length > 0 ? label + "列表为空" : "商店列表为空";
    }

    private static string Labeled(string label, string value)
    {
        value = AccessibleText.Clean(value);
        // An empty value gives an empty string rather than a bare label, so the join drops the
        // whole field, e.g. Labeled("单价", "") adds nothing.
        return value.Length > 0 ? AccessibleText.Clean(label) + " " + value : String.Empty;
    }

    private static string JoinWithComma(params string[] parts)
    {
        if (parts == null || parts.Length == 0)
        {
            return String.Empty;
        }

        var result = String.Empty;
        for (var index = 0; index < parts.Length; index++)
        {
            var value = AccessibleText.Clean(parts[index]);
            // A part is skipped when it is empty or already occurs anywhere in the text joined so
            // far, found by an ordinal substring search.
            if (value.Length == 0 || result.IndexOf(value, StringComparison.Ordinal) >= 0)
            {
                continue;
            }

            if (result.Length > 0)
            {
                result += "，";
            }

            result += value;
        }

        return result;
    }
}

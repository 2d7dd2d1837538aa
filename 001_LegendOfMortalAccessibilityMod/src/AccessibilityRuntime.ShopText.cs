/*
 * Builds the spoken strings for the shop screen. Each method cleans its inputs, puts Chinese
 * labels such as "单价" or "库存" in front of values, and joins the parts with full-width commas; a
 * value that cleans to empty drops out together with its label.
 */
using System;

namespace LegendOfMortalAccessibilityMod
{
    internal static class ShopText
    {
        public static string Mode(string label, bool active)
        {
            return JoinWithComma(AccessibleText.Clean(label), active ? "已选择" : string.Empty);
        }

        /// <summary>
        /// When sold out, "售罄" replaces the stock part. For example, name "刀", price "10", count ""
        /// and stock "3" give "刀，单价 10，库存 3".
        /// </summary>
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
            string effectiveItem = AccessibleText.Clean(itemText);
            string cleanTitle = AccessibleText.Clean(title);
            // The title is appended only when the item text does not already contain it, which
            // avoids speaking the name twice.
            if (cleanTitle.Length > 0 && effectiveItem.IndexOf(cleanTitle, StringComparison.Ordinal) < 0)
                effectiveItem = JoinWithComma(effectiveItem, cleanTitle);

            return JoinWithComma(effectiveItem, AccessibleText.Clean(description));
        }

        public static string Action(string label, string total, bool available)
        {
            return JoinWithComma(AccessibleText.Clean(label), Labeled("合计", total), available ? "可用" : "不可用");
        }

        public static string Quantity(string name, string count, string total)
        {
            return JoinWithComma(AccessibleText.Clean(name), Labeled("已选数量", count), Labeled("合计", total));
        }

        public static string EmptyList(string mode)
        {
            string cleanMode = AccessibleText.Clean(mode);
            return cleanMode.Length > 0 ? cleanMode + "列表为空" : "商店列表为空";
        }

        private static string Labeled(string label, string value)
        {
            string cleanValue = AccessibleText.Clean(value);
            return cleanValue.Length > 0 ? AccessibleText.Clean(label) + " " + cleanValue : string.Empty;
        }

        /// <summary>
        /// A part is skipped when it appears anywhere in the text built so far, not only as an
        /// exact repeat. For example, "A" after "AB" is dropped.
        /// </summary>
        private static string JoinWithComma(params string[] parts)
        {
            if (parts == null || parts.Length == 0) return string.Empty;

            string text = string.Empty;
            foreach (string part in parts)
            {
                string clean = AccessibleText.Clean(part);
                if (clean.Length == 0 || text.IndexOf(clean, StringComparison.Ordinal) >= 0) continue;
                if (text.Length > 0) text += "，";
                text += clean;
            }

            return text;
        }
    }
}

/*
 * Builds the strings read out for the ending screen and the record slots. Each builder passes its
 * pieces through AddPart, which cleans them and drops empty or repeated ones, and then joins them
 * with a full-width comma. ShouldBlockRecordSubmitAfterConfirm is separate from the text code: it
 * decides whether a record submit comes too soon after the last confirm.
 */
namespace LegendOfMortalAccessibilityMod
{
    internal static class NormalEndingText
    {
        /// <summary>
        /// The order is the fixed heading, then the title, then the description. A description
        /// identical to the title after cleaning is dropped, so it is read only once.
        /// </summary>
        public static string EndingSummary(string title, string description)
        {
            var parts = new System.Collections.Generic.List<string>();
            AddPart(parts, "结局");
            AddPart(parts, title);
            AddPart(parts, description);
            return Join(parts);
        }

        public static string RecordPage(
            string prompt,
            string currentSlot,
            int currentIndex,
            int total)
        {
            var parts = new System.Collections.Generic.List<string>();
            AddPart(parts, prompt);
            // The position is shown as given, so 3 and 10 give "3 / 10". If either value is zero
            // or negative, the position is left out.
            if (currentIndex > 0 && total > 0)
            {
                AddPart(parts, currentIndex + " / " + total);
            }
            AddPart(parts, currentSlot);
            return Join(parts);
        }

        public static string RecordSlot(
            string slot,
            bool hasData,
            string title,
            string time)
        {
            var parts = new System.Collections.Generic.List<string>();
            // The slot must be cleaned before it is wrapped, because an empty slot wrapped in the
            // surrounding words would no longer look empty to AddPart.
            string safeSlot = AccessibleText.Clean(slot);
            if (safeSlot.Length > 0)
            {
                AddPart(parts, "第 " + safeSlot + " 格");
            }

            AddPart(parts, hasData ? "已记载" : "无记载");
            // Title and time are only read for a slot that holds data.
            if (hasData)
            {
                AddPart(parts, title);
                AddPart(parts, time);
            }
            return Join(parts);
        }

        public static bool ShouldBlockRecordSubmitAfterConfirm(
            long nowTicks,
            long lastConfirmTicks,
            int cooldownMilliseconds)
        {
            // With no earlier confirm recorded, or no cooldown set, nothing is blocked.
            if (lastConfirmTicks <= 0L || cooldownMilliseconds <= 0)
            {
                return false;
            }

            // Milliseconds become 100-nanosecond ticks at 10,000 per millisecond. A 300 ms
            // cooldown gives 3,000,000 ticks, and a submit 2,000,000 ticks after the confirm is
            // blocked.
            return nowTicks - lastConfirmTicks < cooldownMilliseconds * 10000L;
        }

        private static void AddPart(
            System.Collections.Generic.List<string> parts,
            string value)
        {
            string safeValue = AccessibleText.Clean(value);
            // Duplicates are found by an exact match on the cleaned string, so later repeats of an
            // earlier part are skipped.
            if (safeValue.Length == 0 || parts.Contains(safeValue))
            {
                return;
            }
            parts.Add(safeValue);
        }

        private static string Join(System.Collections.Generic.List<string> parts)
        {
            string text = string.Empty;
            for (int i = 0; i < parts.Count; i++)
            {
                if (text.Length > 0)
                {
                    text += "，";
                }
                text += parts[i];
            }
            return text;
        }
    }
}

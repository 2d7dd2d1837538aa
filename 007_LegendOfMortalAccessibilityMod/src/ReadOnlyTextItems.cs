/*
 * Splits a block of text into cleaned, distinct lines appended to a caller's list, and prefixes an
 * item with a panel name. The navigator builds its list of spoken items through these two calls.
 */
using System.Collections.Generic;

namespace LegendOfMortalAccessibilityMod
{
    internal static class ReadOnlyTextItems
    {
        public static void AddLines(IList<string> items, string text)
        {
            if (items == null)
            {
                return;
            }

            // The whole text is cleaned first so that text which cleans to nothing adds no lines
            // at all.
            string cleanText = AccessibleText.Clean(text);
            if (cleanText.Length == 0)
            {
                return;
            }

            // Turning every carriage return into a newline means "a\r\nb" splits into "a", "",
            // "b", and RemoveEmptyEntries then drops the empty piece.
            string normalized = text.Replace("\r", "\n");
            string[] lines = normalized.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = AccessibleText.Clean(lines[i]);
                // A line that is already in the list, including one added by an earlier call, is
                // skipped, so repeated labels are read only once.
                if (line.Length > 0 && !items.Contains(line))
                {
                    items.Add(line);
                }
            }
        }

        public static string WithPanelName(string panelName, string item)
        {
            return AnnouncementText.JoinDistinct(panelName, item);
        }
    }
}

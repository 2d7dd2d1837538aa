/*
 * Builds the spoken strings for the library screens and holds a small amount of section state.
 * LibraryLegendText and LibraryPanelText clean each part, drop empty and repeated parts, and join
 * the rest with a full-width comma. LibraryNavigationSync tells whether focus has already moved in
 * the pressed direction. LibrarySectionState tracks a focused section separately from an active
 * one.
 */
using System.Collections.Generic;

namespace LegendOfMortalAccessibilityMod
{
    internal static class LibraryLegendText
    {
        /// <summary>
        /// Puts a fixed heading before the title and the time. If the title is empty and the time
        /// is "3", the result is the heading, a full-width comma, and "3"; a title equal to the
        /// heading is dropped as a repeat.
        /// </summary>
        public static string Detail(string title, string time)
        {
            List<string> parts = new List<string>();
            Add(parts, "活侠传");
            Add(parts, title);
            Add(parts, time);
            return Join(parts);
        }

        public static string ExportResult(string text)
        {
            return AccessibleText.Clean(text);
        }

        private static void Add(List<string> parts, string value)
        {
            string text = AccessibleText.Clean(value);
            if (text.Length == 0 || parts.Contains(text))
            {
                return;
            }
            parts.Add(text);
        }

        private static string Join(List<string> parts)
        {
            string result = string.Empty;
            for (int i = 0; i < parts.Count; i++)
            {
                if (result.Length > 0)
                {
                    result += "，";
                }
                result += parts[i];
            }
            return result;
        }
    }

    internal static class LibraryNavigationSync
    {
        public static bool FocusAlreadyMoved(
            int previousIndex,
            int focusedIndex,
            int direction)
        {
            // Any negative index or a zero direction means "not moved". Otherwise the sign of the
            // change must match the direction: previous 2, focused 3 and direction 1 give true.
            if (previousIndex < 0 || focusedIndex < 0 || direction == 0)
            {
                return false;
            }

            int delta = focusedIndex - previousIndex;
            return direction > 0 ? delta > 0 : delta < 0;
        }
    }

    internal static class LibraryPanelText
    {
        public static string Progress(string section, string rawProgress)
        {
            string sectionName = SectionName(section);
            string progress = NormalizeProgress(rawProgress);
            // The achievement section uses a different completion word from all the other
            // sections.
            string unitLabel = section == "achievement" ? "已达成" : "已解锁";
            if (progress.Length == 0)
            {
                return Join(new string[] { sectionName, "未读取到进度" });
            }

            return Join(new string[] { sectionName, unitLabel + " " + progress });
        }

        public static string ItemState(
            string section,
            string label,
            bool completed)
        {
            string item = AccessibleText.Clean(label);
            if (!completed)
            {
                return item;
            }

            string stateLabel = section == "achievement" ? "已达成" : "已解锁";
            return Join(new string[] { item, stateLabel });
        }

        public static string Entry(string progress, string item)
        {
            return Join(new string[] { progress, item });
        }

        public static string FatePoints(string value)
        {
            string points = AccessibleText.Clean(value);
            return points.Length == 0 ?
                "未读取到已获得命运点" :
                "已获得命运点 " + points;
        }

        private static string SectionName(string section)
        {
            if (section == "dead")
            {
                return "生死簿";
            }
            if (section == "achievement")
            {
                return "风云史";
            }
            if (section == "legend")
            {
                return "活侠传";
            }
            // Any unrecognised section, including null, falls back to the fourth heading.
            return "汗青书";
        }

        private static string NormalizeProgress(string value)
        {
            string text = AccessibleText.Clean(value);
            if (text.Length == 0)
            {
                return string.Empty;
            }

            // Adds spaces around a single slash, so "3/10" becomes "3 / 10". Text without a slash,
            // or with an empty side such as "/5", is returned as cleaned.
            int separator = text.IndexOf('/');
            if (separator < 0)
            {
                return text;
            }

            string current = AccessibleText.Clean(text.Substring(0, separator));
            string total = AccessibleText.Clean(text.Substring(separator + 1));
            if (current.Length == 0 || total.Length == 0)
            {
                return text;
            }

            return current + " / " + total;
        }

        private static string Join(params string[] values)
        {
            List<string> parts = new List<string>();
            for (int i = 0; i < values.Length; i++)
            {
                string text = AccessibleText.Clean(values[i]);
                if (text.Length != 0 && !parts.Contains(text))
                {
                    parts.Add(text);
                }
            }

            string result = string.Empty;
            for (int i = 0; i < parts.Count; i++)
            {
                if (result.Length > 0)
                {
                    result += "，";
                }
                result += parts[i];
            }

            return result;
        }
    }

    internal sealed class LibrarySectionState
    {
        public string FocusedSection { get; private set; }
        public string ActiveSection { get; private set; }

        public LibrarySectionState(string initialSection)
        {
            FocusedSection = initialSection;
            ActiveSection = initialSection;
        }

        /// <summary>
        /// Null or empty names are ignored, so focus stays on the last valid section.
        /// </summary>
        public void Focus(string section)
        {
            if (!string.IsNullOrEmpty(section))
            {
                FocusedSection = section;
            }
        }

        /// <summary>
        /// Separates moving focus from committing it: ActiveSection changes only here or in Reset.
        /// </summary>
        public void ActivateFocused()
        {
            ActiveSection = FocusedSection;
        }

        public void Reset(string section)
        {
            FocusedSection = section;
            ActiveSection = section;
        }
    }
}

using System.Text.RegularExpressions;

namespace LegendOfMortalAccessibilityMod
{
    internal static class StoryHudAnnouncement
    {
        /// <summary>
        /// "speaker：line". Empty text gives empty, and an empty speaker gives the line alone.
        /// </summary>
        public static string Dialogue(string speaker, string text)
        {
            string cleanText = AccessibleText.Clean(text);
            string cleanSpeaker = AccessibleText.Clean(speaker);
            if (cleanText.Length == 0)
            {
                return string.Empty;
            }

            return cleanSpeaker.Length == 0 ? cleanText : cleanSpeaker + "：" + cleanText;
        }

        /// <summary>
        /// F1 help for the story HUD keys, in the order TickStoryHudKeys checks them.
        /// </summary>
        public static string KeyHelp()
        {
            return "剧情快捷键，T 朗读日期，H 朗读状态，Y 重复上一句，F1 朗读帮助，J 打开状态面板";
        }
    }

    internal static class StoryNoiseFilter
    {
        /// <summary>
        /// Text that must not be spoken: nothing but punctuation or symbols (such as "……"), or an
        /// unresolved localization key such as "CombatInfo/miss".
        /// </summary>
        public static bool ShouldSuppress(string cleanText)
        {
            string clean = AccessibleText.Clean(cleanText);
            if (clean.Length == 0)
            {
                return true;
            }

            bool hasLetterOrDigit = false;
            foreach (char c in clean)
            {
                hasLetterOrDigit |= char.IsLetterOrDigit(c);
            }

            return !hasLetterOrDigit || Regex.IsMatch(clean, "^[A-Za-z][A-Za-z0-9_]*(/[A-Za-z0-9_{}-]+)+$");
        }
    }

    internal static class StoryChoiceText
    {
        /// <summary>
        /// The structured label wins when there is one; an unusable choice is read from its visible
        /// text when that is present and is marked unusable.
        /// </summary>
        public static string ChooseLabel(string structuredLabel, string visibleLabel, bool interactable)
        {
            string structured = AccessibleText.Clean(structuredLabel);
            string visible = AccessibleText.Clean(visibleLabel);
            string label = structured.Length > 0 && (interactable || visible.Length == 0) ? structured : visible;
            if (label.Length == 0)
            {
                return string.Empty;
            }

            return interactable ? label : label + "，不可用";
        }

        /// <summary>
        /// Only a usable choice may be submitted.
        /// </summary>
        public static bool ShouldSubmit(bool interactable)
        {
            return interactable;
        }
    }
}

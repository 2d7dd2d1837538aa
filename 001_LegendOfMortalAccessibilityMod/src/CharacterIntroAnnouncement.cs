/*
 * Builds the character-intro announcement and resolves the "{title}" placeholder that stands in
 * for the player's own title.
 */
using System.Collections.Generic;

namespace LegendOfMortalAccessibilityMod
{
    internal static class CharacterIntroAnnouncement
    {
        /// <summary>
        /// Always leads with the "人物介绍" header and drops empty parts. The title is resolved against
        /// an empty player title, so a bare "{title}" placeholder is left out here.
        /// </summary>
        public static string Build(string title, string name, string intro)
        {
            List<string> parts = new List<string>();
            parts.Add("人物介绍");
            AddPart(parts, ResolveTitle(title, string.Empty));
            AddPart(parts, name);
            AddPart(parts, intro);
            return string.Join("，", parts.ToArray());
        }

        public static string ResolveTitle(string title, string currentPlayerTitle)
        {
            if ((title ?? string.Empty).Trim() == "{title}")
            {
                return AccessibleText.Clean(currentPlayerTitle);
            }

            return AccessibleText.Clean(title);
        }

        public static string LocalizedValue(string key, string value)
        {
            if ((value ?? string.Empty).Trim() == "{title}")
            {
                return "{title}";
            }

            string cleaned = AccessibleText.Clean(value);
            // A lookup that returns its own key counts as no text, so an echoed key is not spoken.
            // The "{title}" placeholder is passed through unchanged for ResolveTitle.
            return cleaned == key ? string.Empty : cleaned;
        }

        private static void AddPart(List<string> parts, string text)
        {
            string cleaned = AccessibleText.Clean(text);
            if (cleaned.Length > 0)
            {
                parts.Add(cleaned);
            }
        }
    }
}

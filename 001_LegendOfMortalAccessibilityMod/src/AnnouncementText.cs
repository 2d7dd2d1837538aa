/*
 * Turns label, value, state and save-slot pieces into one spoken line. Every public method funnels
 * into JoinDistinct, which cleans each piece, drops empty ones and exact repeats, and joins the
 * rest with single spaces.
 */
using System;
using System.Collections.Generic;

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// Builds result announcements without repeating labels, status words or paths
    /// that a screen-reader user has already heard from the adjacent focused item.
    /// </summary>
    internal static class AnnouncementText
    {
        /// <summary>
        /// Keeps first-occurrence order and compares pieces only after cleaning, so ("Music",
        /// "Music", "On") gives "Music On". A null or empty array gives an empty string.
        /// </summary>
        public static string JoinDistinct(params string[] parts)
        {
            if (parts == null || parts.Length == 0) return string.Empty;

            List<string> result = new List<string>();
            HashSet<string> seen = new HashSet<string>();
            for (int i = 0; i < parts.Length; i++)
            {
                string cleaned = AccessibleText.Clean(parts[i]);
                if (cleaned.Length == 0 || seen.Contains(cleaned)) continue;
                result.Add(cleaned);
                seen.Add(cleaned);
            }
            return string.Join(" ", result.ToArray());
        }

        public static string WithValue(string label, string value)
        {
            return JoinDistinct(label, value);
        }

        public static string Setting(string label, string value)
        {
            return JoinDistinct(label, value);
        }

        public static string WithOptionalState(string label, string state, bool includeState)
        {
            return includeState ? JoinDistinct(label, state) : JoinDistinct(label);
        }

        /// <summary>
        /// An empty slot speaks the fixed "无资料" word in place of its title, and the time is still
        /// joined when it is non-empty.
        /// </summary>
        public static string SaveSlot(string slot, string title, string time, bool isEmpty)
        {
            return JoinDistinct(slot, isEmpty ? "无资料" : title, time);
        }

        public static string SaveSlot(string group, string slot, string title, string time, bool isEmpty)
        {
            return JoinDistinct(group, slot, isEmpty ? "无资料" : title, time);
        }
    }
}

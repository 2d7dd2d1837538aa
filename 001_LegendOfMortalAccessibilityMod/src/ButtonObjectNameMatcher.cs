/*
 * Answers whether a cleaned object name contains any of the given fragments, ignoring case.
 */
using System;

namespace LegendOfMortalAccessibilityMod
{
    internal static class ButtonObjectNameMatcher
    {
        public static bool ContainsAny(string value, params string[] parts)
        {
            value = AccessibleText.Clean(value);
            if (value.Length == 0 || parts == null) return false;

            for (int i = 0; i < parts.Length; i++)
            {
                string part = AccessibleText.Clean(parts[i]);
                // Empty fragments are skipped because IndexOf with an empty string returns 0 and
                // would match every name.
                if (part.Length > 0 &&
                    value.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

/*
 * Builds and compares the short option text for position choices, with every piece passed through
 * AccessibleText.Clean before it is joined or compared.
 */
namespace LegendOfMortalAccessibilityMod
{
    internal static class PositionOptionText
    {
        public static string Build(string title, string type, string description)
        {
            // Blank parts are dropped, so ("Title", "", "Desc") gives "Title，Desc" with no doubled
            // separator.
            return JoinWithComma(title, type, description);
        }

        /// <summary>
        /// Returns true only when both cleaned texts are equal and non-empty, so two blank inputs
        /// never count as a match.
        /// </summary>
        public static bool MatchesDescription(string optionDescription, string storyText)
        {
            string option = AccessibleText.Clean(optionDescription);
            string story = AccessibleText.Clean(storyText);
            return option.Length > 0 && option == story;
        }

        private static string JoinWithComma(params string[] parts)
        {
            string result = string.Empty;
            for (int i = 0; i < parts.Length; i++)
            {
                string part = AccessibleText.Clean(parts[i]);
                if (part.Length == 0)
                {
                    continue;
                }

                if (result.Length > 0)
                {
                    // The separator is a full-width comma, and it is written only between two
                    // non-empty cleaned parts.
                    result += "，";
                }

                result += part;
            }

            return result;
        }
    }
}

/*
 * Turns a menu button label into speech text with a locked marker appended, or into an empty
 * string when the cleaned label is empty.
 */
namespace LegendOfMortalAccessibilityMod
{
    internal static class MenuButtonAnnouncement
    {
        public static string Build(string label, bool locked)
        {
            string text = AccessibleText.Clean(label);
            if (text.Length == 0)
            {
                return string.Empty;
            }

            return locked ? text + "（已锁定）" : text;
        }
    }
}

/*
 * Combines a dialog prompt and the selected button label into one spoken line, joined by a
 * full-width comma.
 */
namespace LegendOfMortalAccessibilityMod
{
    internal static class ConfirmDialogText
    {
        public static string Build(string prompt, string selectedAction)
        {
            string cleanPrompt = AccessibleText.Clean(prompt);
            string cleanAction = AccessibleText.Clean(selectedAction);
            // A prompt equal to the action is spoken once, so prompt "A" with action "A" gives
            // "A".
            if (cleanPrompt.Length == 0 || cleanPrompt == cleanAction)
            {
                return cleanAction;
            }

            if (cleanAction.Length == 0)
            {
                return cleanPrompt;
            }

            return cleanPrompt + "，" + cleanAction;
        }
    }
}

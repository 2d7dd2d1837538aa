/*
 * Sorts speech events into kinds; only the selection kind interrupts speech already playing, and
 * story and queued events do not.
 */
namespace LegendOfMortalAccessibilityMod
{
    internal static class RuntimeEventSpeech
    {
        public const string SelectionKind = "selection";
        public const string StoryKind = "story";
        public const string QueuedKind = "queued";

        public static bool ShouldInterrupt(string kind)
        {
            // Matching is exact after cleaning, so any unknown kind does not interrupt.
            kind = AccessibleText.Clean(kind);
            return kind == SelectionKind;
        }
    }
}

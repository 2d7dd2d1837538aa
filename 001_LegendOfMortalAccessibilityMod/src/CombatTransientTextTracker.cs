using System.Collections.Generic;

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// Tracks world-space combat labels by Unity object identity. A label may be
    /// announced as it appears, but recomputed text for that same visible object
    /// must not interrupt the player's normal click and command navigation.
    /// </summary>
    internal sealed class CombatTransientTextTracker
    {
        private readonly Dictionary<int, string> _visibleSignatures =
            new Dictionary<int, string>();

        public bool ShouldAnnounce(int id, string text, bool visible)
        {
            // Id 0 is never tracked or announced.
            if (id == 0) return false;
            if (!visible)
            {
                // Hiding forgets the label, so the same text is announced again when it reappears.
                _visibleSignatures.Remove(id);
                return false;
            }

            string cleaned = AccessibleText.Clean(text);
            if (cleaned.Length == 0) return false;

            string last;
            // For an object that stays visible, only changed text is announced again.
            if (_visibleSignatures.TryGetValue(id, out last) && last == cleaned)
                return false;

            _visibleSignatures[id] = cleaned;
            return true;
        }

        public void Reset()
        {
            _visibleSignatures.Clear();
        }
    }
}

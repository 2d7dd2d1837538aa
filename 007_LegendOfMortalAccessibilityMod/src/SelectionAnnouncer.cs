/*
 * Suppresses repeated announcements of the same selection. A call succeeds only when the pair of
 * selection key and cleaned label differs from the last one announced. On success it stores that
 * pair and exposes the label as LastAnnouncement. A null or empty key, or an empty label, is
 * rejected without changing the stored state. Reset clears everything, so the next valid selection
 * is always announced.
 */
namespace LegendOfMortalAccessibilityMod
{
    internal sealed class SelectionAnnouncer
    {
        private string _lastSelectionKey;
        private string _lastLabel;

        public string LastAnnouncement { get; private set; }

        public bool TryGetAnnouncement(string selectionKey, string label)
        {
            label = AccessibleText.Clean(label);
            if (string.IsNullOrEmpty(selectionKey) || label.Length == 0)
            {
                return false;
            }

            if (_lastSelectionKey == selectionKey && _lastLabel == label)
            {
                return false;
            }

            _lastSelectionKey = selectionKey;
            _lastLabel = label;
            LastAnnouncement = label;
            return true;
        }

        public void Reset()
        {
            _lastSelectionKey = null;
            _lastLabel = null;
            LastAnnouncement = null;
        }
    }
}

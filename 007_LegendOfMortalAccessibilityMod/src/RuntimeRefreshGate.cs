/*
 * Decides when a view needs to be rebuilt. It refreshes when the view is marked dirty, or when the
 * root id or the cleaned signature differs from the last refresh. Dirty starts true, so the first
 * call always refreshes. Each refresh records the new root and signature and clears the dirty
 * flag.
 */
namespace LegendOfMortalAccessibilityMod
{
    internal sealed class RuntimeRefreshGate
    {
        private string _signature = string.Empty;
        private int _rootId;
        private bool _dirty = true;

        public void MarkDirty()
        {
            _dirty = true;
        }

        public bool ShouldRefresh(int rootId, string signature)
        {
            signature = AccessibleText.Clean(signature);
            if (_dirty || rootId != _rootId || signature != _signature)
            {
                _dirty = false;
                _rootId = rootId;
                _signature = signature;
                return true;
            }

            return false;
        }

        public void Reset()
        {
            _rootId = 0;
            _signature = string.Empty;
            _dirty = true;
        }
    }
}

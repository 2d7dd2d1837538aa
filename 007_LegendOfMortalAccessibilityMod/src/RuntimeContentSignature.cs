/*
 * Detects whether a view's root, summary and item text changed since the last call. Update
 * compares the three cleaned strings with the stored ones and, on any difference, stores the new
 * strings and returns true. It starts out holding empty strings, so a first Update whose inputs
 * all clean to empty returns false. Reset returns it to that state.
 */
namespace LegendOfMortalAccessibilityMod
{
    internal sealed class RuntimeContentSignature
    {
        private string _root = string.Empty;
        private string _summary = string.Empty;
        private string _items = string.Empty;

        public bool Update(string root, string summary, string items)
        {
            root = AccessibleText.Clean(root);
            summary = AccessibleText.Clean(summary);
            items = AccessibleText.Clean(items);
            if (root == _root && summary == _summary && items == _items)
            {
                return false;
            }

            _root = root;
            _summary = summary;
            _items = items;
            return true;
        }

        public void Reset()
        {
            _root = string.Empty;
            _summary = string.Empty;
            _items = string.Empty;
        }
    }
}

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// Holds a cleaned key and text, and counts as empty only by its text, so a description with a
    /// key but no text is still empty.
    /// </summary>
    internal sealed class SelectionDescription
    {
        public SelectionDescription(string key, string text)
        {
            Key = AccessibleText.Clean(key);
            Text = AccessibleText.Clean(text);
        }

        public string Key { get; private set; }
        public string Text { get; private set; }
        public bool IsEmpty { get { return Text.Length == 0; } }
    }
}

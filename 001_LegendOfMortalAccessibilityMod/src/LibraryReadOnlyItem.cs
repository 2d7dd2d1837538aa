using UnityEngine;

namespace LegendOfMortalAccessibilityMod
{
    /// <summary>Immutable reusable menu item preserving Unity identity while Library owns the payload.</summary>
    internal struct LibraryReadOnlyItem
    {
        /// <summary>
        /// The struct copies by value, but GameObject is a reference, so every copy points at the
        /// same Unity object.
        /// </summary>
        public readonly GameObject GameObject;
        public readonly string Label;

        public LibraryReadOnlyItem(GameObject gameObject, string label)
        {
            GameObject = gameObject;
            Label = label;
        }
    }
}

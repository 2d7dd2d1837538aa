/*
 * Pairs a Unity GameObject with a text label in an immutable value, both set once by the
 * constructor.
 */
using UnityEngine;

namespace LegendOfMortalAccessibilityMod
{
    internal struct LibraryReadOnlyItem
    {
        public readonly GameObject GameObject;
        public readonly string Label;

        /// <summary>
        /// Stores both arguments as given, with no null checks.
        /// </summary>
        public LibraryReadOnlyItem(GameObject gameObject, string label)
        {
            GameObject = gameObject;
            Label = label;
        }
    }
}

/*
 * An inspector-edited asset holding an ordered list of StoryMappingItem assets, which other code
 * reads through Items.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OBB.Framework.Data
{
    /// <summary>
    /// A list of story mapping items.
    /// </summary>
    [CreateAssetMenu(menuName = "OBB/Data/Story Mapping Config")]
    public class StoryMappingConfigItem : ScriptableObject
    {
        [SerializeField] private List<StoryMappingItem> _items = new List<StoryMappingItem>();

        /// <summary>
        /// Returns the stored list itself, not a copy, so edits made through Items change the
        /// asset's list.
        /// </summary>
        public List<StoryMappingItem> Items => _items;
    }
}

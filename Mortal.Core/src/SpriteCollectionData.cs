/*
 * Keeps an inspector-edited array of SpriteData assets and returns a sprite for a string key.
 */
namespace Mortal.Core
{
    using System.Linq;

    using NaughtyAttributes;

    using UnityEngine;

    [CreateAssetMenu(menuName = "Mortal/Sprite/Collection", fileName = "SpriteCollection")]
    public class SpriteCollectionData : ScriptableObject
    {
        [SerializeField]
        [ReorderableList]
        private SpriteData[] _data;

        [Button("排序")]
        private void Resort()
        {
            // Sorting is by asset name, not by Key, so it affects only the display order and not
            // lookup results.
            _data = _data.OrderBy(x => x.name).ToArray();
        }

        public Sprite GetByKey(string key)
        {
            // The first entry whose Key matches wins, and a key that is not found gives null.
            var data = _data.FirstOrDefault(x => x.Key == key);
            if (data != null)
            {
                return data.Sprite;
            }

            return null;
        }
    }
}

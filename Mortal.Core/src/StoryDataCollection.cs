/*
 * A collection of StoryData assets that is looked up by asset name.
 */
namespace Mortal.Core
{
    using System.Linq;

    using NaughtyAttributes;
    using UnityEngine;

    [CreateAssetMenu(menuName = "Mortal/Story/StoryDataCollection", fileName = "StoryDataCollection")]
    public class StoryDataCollection : CollectionData<StoryData>
    {
        [Button("排序")]
        private void Sort() => Resort();

        public StoryData Get(string key)
        {
            // The match is on the Unity asset name. The first match wins, and null is returned
            // when no asset has that name.
            return _list.FirstOrDefault(x => x.name == key);
        }
    }
}

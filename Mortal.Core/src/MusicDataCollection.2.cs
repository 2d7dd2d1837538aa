/*
 * A collection of MusicData assets that maps an asset name to that asset's Key, with an inspector
 * button that calls the base Resort.
 */
using System.Linq;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/Sound/MusicDataCollection", fileName = "MusicDataCollection")]
    public class MusicDataCollection : CollectionData<MusicData>
    {
        [Button("排序")]
        private void Sort()
        {
            Resort();
        }

        public string GetKey(string name)
        {
            // Matching is by Unity asset name, not by Key. An unknown name returns an empty string
            // rather than null.
            var item = _list.FirstOrDefault(x => x.name == name);
            if (item != null) return item.Key;
            return string.Empty;
        }
    }
}

/*
 * A collection of SoundData assets that turns an asset name into that asset's sound key.
 */
namespace Mortal.Core
{
    using System.Linq;

    using NaughtyAttributes;

    using UnityEngine;

    [CreateAssetMenu(menuName = "Mortal/Sound/Sound Data Collection", fileName = "SoundDataCollection")]
    public class SoundDataCollection : CollectionData<SoundData>
    {
        [Button("排序")]
        private void Sort() => Resort();

        public string GetKey(string name)
        {
            // The match is on the Unity asset name, not on the Key field. The first match wins,
            // and a missing name gives an empty string rather than null.
            var data = _list.FirstOrDefault(x => x.name == name);
            if (data != null)
            {
                return data.Key;
            }

            return string.Empty;
        }
    }
}

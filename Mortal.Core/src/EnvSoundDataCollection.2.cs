/*
 * Collects EnvSoundData assets and maps an asset name to its sound key.
 */
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/Sound/EnvSoundDataCollection", fileName = "EnvSoundDataCollection")]
    public class EnvSoundDataCollection : CollectionData<EnvSoundData>
    {
        [Button("排序")]
        private void Sort()
        {
            Resort();
        }

        public string GetKey(string name)
        {
            // Matches on the Unity asset name rather than on Key. The first match wins, and no
            // match gives string.Empty rather than null.
            var match = _list.FirstOrDefault(x => x.name == name);
            if (match != null)
            {
                return match.Key;
            }

            return string.Empty;
        }
    }
}

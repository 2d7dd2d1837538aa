/*
 * Collection of environment sound assets that translates an asset name into its configured Key.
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
        void Sort()
        {
            Resort();
        }
        
        public string GetKey(string name)
        {
            // Matches the Unity asset name, not Key; with no match the method returns an empty
            // string rather than null.
            var data = _list.FirstOrDefault(x => x.name == name);
            if (data != null)
            {
                return data.Key;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}

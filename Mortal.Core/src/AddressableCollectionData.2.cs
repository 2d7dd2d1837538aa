/*
 * Holds an inspector-edited array of AddressableData assets and maps a lookup key to its address
 * key. An inspector button reorders the array by asset name, not by Key.
 */
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/AddressableCollectionData", fileName = "AddressableCollectionData")]
    public class AddressableCollectionData : ScriptableObject
    {
        [SerializeField] private AddressableData[] _data;

        public AddressableData[] Data => _data;

        [Button("排序")]
        private void Resort()
        {
            _data = _data.OrderBy(x => x.name).ToArray();
        }

        public string GetByKey(string key)
        {
            // The first match in array order wins, so with duplicate keys the result depends on
            // the current sort. No match returns null.
            var match = _data.FirstOrDefault(x => x.Key == key);
            if (match != null)
            {
                return match.AddressKey;
            }

            return null;
        }
    }
}

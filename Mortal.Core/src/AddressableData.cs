/*
 * Pairs a lookup key with an address key in an asset. AddressableCollectionData searches these by
 * Key and returns AddressKey.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/AddressableData", fileName = "AddressableData")]
    public class AddressableData : ScriptableObject
    {
        [SerializeField] [Label("Key")] private string _key = "";

        [SerializeField] private string _addressKey;

        public string Key => _key;

        public string AddressKey => _addressKey;
    }
}

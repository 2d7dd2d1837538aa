/*
 * An asset holding one sound key string, filled in the inspector and read through Key.
 */
namespace Mortal.Core
{
    using NaughtyAttributes;

    using UnityEngine;

    [CreateAssetMenu(menuName = "Mortal/Sound/Sound Data", fileName = "SoundData")]
    public class SoundData : ScriptableObject
    {
        public string Key => _key;

        [Label("Key")]
        [SerializeField]
        private string _key = "";
    }
}

/*
 * Asset carrying a single environment sound Key string, which EnvSoundDataCollection looks up by
 * asset name.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/Sound/EnvSoundData", fileName = "EnvSoundData")]
    public class EnvSoundData : ScriptableObject
    {
        [SerializeField, Label("Key")] private string _key = "";
        public string Key => _key;
    }
}

/*
 * Names one environment sound by a key string. EnvSoundDataCollection finds it by asset name and
 * returns this key.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/Sound/EnvSoundData", fileName = "EnvSoundData")]
    public class EnvSoundData : ScriptableObject
    {
        [SerializeField] [Label("Key")] private string _key = "";

        public string Key => _key;
    }
}

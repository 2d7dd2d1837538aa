/*
 * An asset that holds one string key, exposed read-only through Key.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/Sound/Music Data", fileName = "MusicData")]
    public class MusicData : ScriptableObject
    {
        [SerializeField, Label("Key")] private string _key = "";

        public string Key => _key;
    }
}

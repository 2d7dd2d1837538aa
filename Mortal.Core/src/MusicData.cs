/*
 * A sound asset that carries one string Key, read by MusicDataCollection.GetKey.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core {
    [CreateAssetMenu(menuName = "Mortal/Sound/Music Data", fileName = "MusicData")]
    public class MusicData : ScriptableObject {

        [SerializeField, Label("Key")] private string _key = "";
        public string Key => _key;
    }
}

/*
 * A single integer flag asset. ResetData puts State back to a serialized default, and GetNameKey
 * builds a text key from the asset name.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 單一旗標
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/任務/旗標")]
    public class FlagData : ScriptableObject
    {
        [SerializeField, Label("開發備註"), TextArea] private string _devNote = "";
        [SerializeField] private int _default;
        public int State;

        public string DevNote => _devNote;

        public void ResetData()
        {
            State = _default;
        }

        /// <summary>
        /// An asset named S9001 gives "Flag/Name/S9001".
        /// </summary>
        public string GetNameKey() => "Flag/Name/" + name;
    }
}

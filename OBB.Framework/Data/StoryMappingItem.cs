using UnityEngine;

namespace OBB.Framework.Data
{
    /// <summary>
    /// A story character key kept as an asset, so scenes and configs share one spelling of it.
    /// </summary>
    [CreateAssetMenu(menuName = "OBB/Data/Story Mapping Item")]
    public class StoryMappingItem : ScriptableObject
    {
        [SerializeField] private string _value;

        public string Value => _value;
    }
}

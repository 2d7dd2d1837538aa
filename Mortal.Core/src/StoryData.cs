/*
 * An asset holding a long text body, with a localisation key derived from the asset's name.
 */
namespace Mortal.Core
{
    using NaughtyAttributes;

    using UnityEngine;

    [CreateAssetMenu(menuName = "Mortal/Story/StoryData", fileName = "StoryData")]
    public class StoryData : ScriptableObject
    {
        public string Text => _text;

        [Label("內容")]
        [SerializeField]
        [TextArea(30, 50)]
        private string _text;

        public string GetKeyName()
        {
            // The key uses the asset name, so renaming the asset changes the key it resolves to.
            return "LegendInfo/" + name;
        }
    }
}

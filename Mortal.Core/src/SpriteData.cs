/*
 * An asset that pairs a string key with a sprite, with a 64×64 preview in the inspector.
 * SpriteCollectionData.GetByKey looks entries up by this key.
 */
namespace Mortal.Core
{
    using NaughtyAttributes;

    using UnityEngine;

    [CreateAssetMenu(menuName = "Mortal/Sprite/Data", fileName = "SpriteData")]
    public class SpriteData : ScriptableObject
    {
        public string Key => _key;
        public Sprite Sprite => _sprite;

        [SerializeField]
        [Label("Key")]
        private string _key = "";

        [SerializeField]
        [ShowAssetPreview(64, 64)]
        private Sprite _sprite;
    }
}

/*
 * Story character definitions. StoryCharacterConfig is a collection that finds a
 * StoryCharacterData by id and logs an error when none matches. Each StoryCharacterData takes its
 * id from a mapping item and derives its name and title localisation keys from that id. It also
 * carries a mood position and a list of portrait resources.
 */
namespace Mortal.Core
{
    using Fungus;

    using NaughtyAttributes;

    using OBB.Framework.Data;

    using UnityEngine;

    using UnityEngine.UI;

    [CreateAssetMenu(menuName = "Mortal/劇情/角色組態", fileName = "StoryCharacterConfig")]
    public class StoryCharacterConfig : CollectionData<StoryCharacterData>
    {
        [Button("排序")]
        private void Sort() => Resort();

        public StoryCharacterData Get(string id)
        {
            // List.Find returns the first match. When nothing matches, the error is logged and
            // null is still returned, so callers must handle null.
            var result = _list.Find(x => x.Id == id);
            if (result == null)
            {
                Debug.LogError($"劇本角色設定 {id} 未定義");
            }

            return result;
        }
    }

    [CreateAssetMenu(menuName = "Mortal/劇情/角色", fileName = "StoryCharacterData")]
    public class StoryCharacterData : ScriptableObject
    {
        [SerializeField]
        [Label("Mapping")]
        private StoryMappingItem _mapping;

        [SerializeField]
        [Label("表情位置(面向左)")]
        private Vector2 _moodPosition = Vector2.zero;

        [SerializeField]
        [Label("立繪設定")]
        private StoryCharaterImageItem[] _portraitResourceList;

        public StoryCharaterImageItem[] PortraitResourceList => _portraitResourceList;

        /// <summary>
        /// The id is not stored in this asset; it is read from _mapping each time, so changing the
        /// mapping changes every derived key.
        /// </summary>
        public string Id => _mapping.Value;

        public Vector2 MoodPosition => _moodPosition;

        /// <summary>
        /// Both keys add a fixed prefix to Id, so Id "A" gives "Character/A" and
        /// "CharacterTitle/A".
        /// </summary>
        public string NameKey => "Character/" + Id;

        public string TitleKey => "CharacterTitle/" + Id;

        [Button(null)]
        public void FixNullSprite()
        {
        }

        [Button(null)]
        private void ClearPortrait()
        {
        }

        private void OnValidate()
        {
        }
    }
}

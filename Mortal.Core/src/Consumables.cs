/*
 * Defines a consumable item that carries a list of item effects and builds its localization keys
 * from its Id.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 消耗品
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/道具/消耗品", fileName = "Consumables")]
    public class Consumables : ItemData, IEffectItem
    {
        [SerializeField]
        [LabelAttribute("物品效果")]
        [NaughtyAttributes.ReorderableList]
        private ItemEffect[] _effects;

        public ItemEffect[] Effects => _effects;

        /// <summary>
        /// Lets ItemDatabase route this item to the consumable collection.
        /// </summary>
        public override GameItemType ItemType => GameItemType.消耗品;

        /// <summary>
        /// Each key is the prefix "Consume/Title/", "Consume/Name/" or "Consume/Desc/" followed by
        /// the Id.
        /// </summary>
        public override string GetTitleKey()
        {
            return "Consume/Title/" + Id;
        }

        public override string GetNameKey()
        {
            return "Consume/Name/" + Id;
        }

        public override string GetDescKey()
        {
            return "Consume/Desc/" + Id;
        }
    }
}

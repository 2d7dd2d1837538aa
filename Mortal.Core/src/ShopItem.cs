/*
 * One shop entry: an ItemData with a stock count that starts at DefaultCount and can be reset to
 * it.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [Serializable]
    public class ShopItem
    {
        [SerializeField]
        [Label("物品編號")]
        [AllowNesting]
        private ItemData _data;
        
        public ItemData Data => _data;

        public string Id => _data.Id;
        
        [SerializeField]
        [Label("預設數量")]
        [MinValue(0)]
        [MaxValue(99)]
        [AllowNesting]
        private int _defaultCount;
        
        public int DefaultCount => _defaultCount;
        
        /// <summary>
        /// An auto-property, so Unity does not serialize it; an entry loaded from the Inspector
        /// keeps 0 until Reset or SetCount runs.
        /// </summary>
        public int Count { get; private set; }
        
        public ShopItem(ItemData item, int count)
        {
            _data = item;
            _defaultCount = count;
            Count = count;
        }
        
        public void Reset()
        {
            Count = _defaultCount;
        }
        
        public void SetCount(int count)
        {
            Count = count;
        }
        
        /// <summary>
        /// Nothing here clamps to 0–99; MinValue and MaxValue bound only the Inspector field.
        /// </summary>
        public void AddCount(int count)
        {
            Count += count;
        }
    }
}

/*
 * Keeps a list of ItemData assets, resets their counts, and finds or sets an item by Id.
 */
using System.Linq;
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 道具資料集合
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/道具/道具集合", fileName = "NewCollection")]
    public class ItemDataCollection : CollectionData<ItemData>
    {
        [NaughtyAttributes.Button("排序")]
        private void Sort()
        {
            Resort();
        }

        /// <summary>
        /// 重置資料
        /// </summary>
        public void Reset()
        {
            foreach (var item in _list)
            {
                item.Reset();
            }
        }

        public ItemData Get(string id)
        {
            // Matches on Id, not the asset name; returns null when no item matches.
            return _list.FirstOrDefault(x => x.Id == id);
        }

        public void Set(string id, int count)
        {
            // The Id must exist, because the result is used without a null check.
            var target = Get(id);
            target.SetCount(count);
        }
    }
}

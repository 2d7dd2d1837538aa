/*
 * Holds the asset list of books and counts how many have reached their max training level.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 書本集合
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/道具/書本集合", fileName = "BookDataCollection")]
    public class BookDataCollection : CollectionData<Book>, IGameStat
    {
        [Button("排序")]
        private void Sort()
        {
            Resort();
        }

        /// <summary>
        /// 取得達到最高修練度的數量
        /// </summary>
        public int GetMaxLevelCount()
        {
            // A book with an empty level list counts as maxed, since its level 0 equals its length
            // 0.
            int count = 0;
            foreach (var item in List)
            {
                if (item.IsMaxLevel)
                {
                    count++;
                }
            }
            return count;
        }
    }
}

/*
 * Holds the upgrade item assets and routes key-based operations to them. Get finds the first item
 * with a matching Key, Set forwards level, points and the develop flag to that item's Setup, and
 * Reset resets each item. GetTotalPoints adds up CurrentPoints across all items.
 */
namespace Mortal.Core
{
    using NaughtyAttributes;

    using System.Linq;

    using UnityEngine;

    [CreateAssetMenu(menuName = "Mortal/開發項目/項目集合", fileName = "UpgradeItemCollection")]
    public class UpgradeItemCollectionData : CollectionData<UpgradeItemData>
    {
        [Button("排序")]
        private void Sort() => Resort();

        public void Reset()
        {
            foreach (var item in _list)
            {
                item.Reset();
            }
        }

        public UpgradeItemData Get(string key)
        {
            // When keys are duplicated the first match wins, and an unknown key returns null.
            return _list.FirstOrDefault(x => x.Key == key);
        }

        public void Set(string key, int level, int point, bool alreadyDevelop)
        {
            var data = Get(key);
            // An unknown key leaves every item unchanged, and no error is reported.
            if (data != null)
            {
                data.Setup(level, point, alreadyDevelop);
            }
        }

        public int GetTotalPoints()
        {
            int result = 0;
            // A null list yields a total of 0. For example, items holding 3, 0 and 5 points give
            // 8.
            if (_list != null)
            {
                foreach (var item in _list)
                {
                    result += item.CurrentPoints;
                }
            }

            return result;
        }
    }
}

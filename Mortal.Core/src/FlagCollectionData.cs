/*
 * Holds a list of FlagData assets and finds them by Unity asset name to reset, set or shift their
 * State. Add and Set do nothing when no flag matches the name.
 */
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 旗標集合
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/任務/旗標集合")]
    public class FlagCollectionData : CollectionData<FlagData>
    {
        [Button("排序")]
        private void Sort()
        {
            Resort();
        }

        public void ResetData()
        {
            foreach (var item in _list)
            {
                item.ResetData();
            }
        }

        /// <summary>
        /// Matches on the asset's name, not on any key field, and returns the first match or null.
        /// </summary>
        public FlagData Get(string name)
        {
            return _list.FirstOrDefault(x => x.name == name);
        }

        /// <summary>
        /// 以指定量增減
        /// </summary>
        /// <param name="name">旗標名稱</param>
        /// <param name="state">增減的量</param>
        public void Add(string name, int state)
        {
            var flag = Get(name);
            if (flag != null)
            {
                // Relative change with no clamping: State 2 with state -3 ends at -1.
                flag.State += state;
            }
        }

        public void Set(string name, int state)
        {
            var flag = Get(name);
            if (flag != null)
            {
                flag.State = state;
            }
        }
    }
}

/*
 * Collection of CG video settings; GetByKey returns the first entry whose Key matches, or null
 * when none does.
 */
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/CG影片/影片設定清單")]
    public class CgVideoDataCollection : CollectionData<CgVideoData>
    {
        [Button("排序")]
        void Sort()
        {
            Resort();
        }

        public CgVideoData GetByKey(string key)
        {
            return _list.FirstOrDefault(x => x.Key == key);
        }
    }
}

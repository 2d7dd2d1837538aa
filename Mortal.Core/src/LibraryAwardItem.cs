/*
 * Bundles a count with an array of stat awards; Execute applies every award in array order through
 * each item's own Execute.
 */
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 收藏夾獎勵
    /// </summary>
    [System.Serializable]
    public class LibraryAwardItem
    {
        /// <summary>
        /// Only stored and exposed through Count; Execute never reads it.
        /// </summary>
        [SerializeField]
        private int _count;
        [SerializeField]
        private LibraryAwardStatItem[] _items;


        /// <summary>
        /// 數量
        /// </summary>
        public int Count => _count;
        /// <summary>
        /// 道具
        /// </summary>
        public LibraryAwardStatItem[] Items => _items;


        /// <summary>
        /// 執行獎勵
        /// </summary>
        public void Execute()
        {
            foreach (var data in _items)
                data.Execute();
        }
    }
}

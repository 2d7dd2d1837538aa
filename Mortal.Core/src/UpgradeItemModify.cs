/*
 * Pairs an item with a count that an upgrade adds to it.
 */
using NaughtyAttributes;
using OBB.Framework.ScriptableEvent;
using System;
using UnityEngine;

namespace Mortal.Core
{
    [Serializable]
    public class UpgradeItemModify
    {
        [SerializeField]
        [Label("道具")]
        private ItemData _item;

        /// <summary>
        /// 道具編號
        /// </summary>
        public string Id => _item.Id;

        [SerializeField]
        [Label("數量")]
        private int _count;

        /// <summary>
        /// 修改數值
        /// </summary>
        public void ModifyCount()
        {
            // Each call adds _count again; nothing records that it already ran.
            _item.AddCount(_count);
        }
    }
}

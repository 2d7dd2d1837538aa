/*
 * Serializable id and count pair for entries in ShopSave's item lists.
 */
using System;

namespace Mortal.Core
{
    [Serializable]
    public class ShopItemSave
    {
        public string Id;
        public int Count;
    }
}
